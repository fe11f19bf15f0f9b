/*
 * Links user accounts and shares scans through a remote sharing API, and keeps one persistent
 * instance that holds linked accounts and an upload queue in the shared JSON node data. Call is
 * the central dispatcher: it appends the install identifier to an event path and uses substrings
 * to choose a dialog, a login, a browser launch, a share completion, a status refresh, a message
 * bar or a logout. Sign-in runs either through a form posted by SketchFabLogin or through an
 * external browser process from OpenDialog, whose exit code decides what follows. ZipFile hands
 * meshView the name of QueueUploadFile, which starts PostUploadFile to fill data["queue"];
 * CompleteShare later posts that queue. GET replies reach SocialConnected or SocialLogout by
 * method name through SendMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using SimpleJSON;
using UnitySense;
using UnityEngine;
using System.Runtime.InteropServices;
using System.IO;
using Secure.Net;
using Debug = UnityEngine.Debug;

namespace Syrevex
{
  public class Social : MonoBehaviour
  {
    /// <summary>
    /// WinINet call that reports whether the machine has a connection; it ties this check to
    /// Windows.
    /// </summary>
    [DllImport("wininet.dll")]
	  private extern static bool InternetGetConnectedState(out int description, int reservedValue);
	
	  /// <summary>
	  /// Drawing phase of the immediate-mode browser window: Start shows the view on the first draw
	  /// and then moves to Login, which draws the page texture and forwards input.
	  /// </summary>
	  enum State { Start, Login, LoggedIn }

    /// <summary>
    /// Shared state for the whole class: "queue" holds status ("none", "uploading", "completing"),
    /// the parsed upload reply, "type" and "sketchfabonly", and "connected" holds the
    /// linked-account data from the last status reply.
    /// </summary>
    public JSONNode data;
    
    //Sketchfab Browser
    public GameObject browserWindow;
    public GameObject NetworkDialogBox;
    
    private bool bInitialized = false;

    static Social instance = null;
    public Secure.Net.WWW WWW = null;
   
    UWKWebView view;
    public MeshView meshView;
    /// <summary>
    /// Login mode read by the login, redirect and post-message handlers; the code sets or compares
    /// "NONE", "LOGIN" and "SKETCHFABONLY", and several handlers reset it to "NONE" once they
    /// finish.
    /// </summary>
    public string OAUTHACTION = "NONE";
    public GameObject LoginError;
    public GameObject BrowserBG;
    public UIInput SketchFabUsername;
    public UIInput SketchFabPassword;
    public GameObject SketchFabFBPrompt;
    public GameObject SketchFabLoginDialog;
    public GameObject SketchFabUploadPrompt;
    public GameObject SketchFabUpload;
    public GameObject SketchFabFacebookPost;
    public GameObject SketchFabFacebookConfirm;
    public GameObject SketchFabOnlyPrompt;
    public GameObject SketchFabOnlyLogin;
    public GameObject SketchFabOnlyUpload;
    public GameObject SketchFabOnlyConfirm;
    public GameObject SketchFabOnlyLoginError;
    public UIInput SketchFabOnlyUsername;
    public UIInput SketchFabOnlyPassword;
    public UIInput SketchFabOnlyTitle;
    public UIInput SketchFabOnlyDescription;
    public UIInput SketchFabOnlyTags;
    public UIInput SketchFabFBUploadFileNameText;
    public UIInput SketchFabFBUploadDescriptionText;
    public UIInput SketchFabFBFacebookMessageText;
    public UIInput FacebookPostMessageText;
    public UIInput SketchFabFBDescriptionText;
    public UIInput SketchFabFBTagsText;

    public GameObject SocialMessageBar;
    public UILabel SocialMessageText;
    public GameObject MessageBar;

    public UILabel CubifyUser;
    public UILabel SketchfabUser;
    public UILabel FacebookUser;
    public GameObject FacebookSignon;
    public GameObject FacebookLogout;
    public UILabel FacebookPostMessage;

    public GameObject CubifySignon;
    public GameObject CubifyLogout;
    public GameObject SketchfabSignon;
    public GameObject SketchfabLogout;
    public GameObject SketchFabAvatar;
    public GameObject SketchFabDialog;
    public GameObject AccountMenu;

    /// <summary>
    /// Starts at Start by default; windowFunction moves it to Login the first time the window draws
    /// while a view exists.
    /// </summary>
    private State state;

    public string ScanProductName = string.Empty;


    /// <summary>
    /// Tab toggles focus between the two login fields. When neither field is selected, nothing
    /// changes.
    /// </summary>
    private void Update() {
      if(Input.GetKeyDown(KeyCode.Tab)) {
        Debug.Log("Tab down");
        if(SketchFabUsername.isSelected) {
          SketchFabPassword.isSelected = true;
        }
        else if(SketchFabPassword.isSelected) {
          SketchFabUsername.isSelected = true;
        }
      }
    }
    
    /**
	  *Checks if the internet connection is available.
	  */
	  public bool IsInternetAvailable()
	  {
		  int avalFlag = 0;
		  // Only the returned bool is used; the connection flags written to avalFlag are ignored.
		  bool isAvailable = InternetGetConnectedState(out avalFlag, 0);
		  return isAvailable;
	  }
	
	  public void NetworkCloseDialog()
	  {
		  NetworkDialogBox.SetActive (false);
	  }
	
	  public void NetworkOpenDialog()
	  {
		  NetworkDialogBox.SetActive (true);
	  }
	
	  /// <summary>
	  /// Opens the network dialog only when offline and does nothing when a connection exists.
	  /// </summary>
	  public void NetworkCheck()
	  {
      if (!IsInternetAvailable())
      {
        NetworkDialogBox.SetActive(true);
        return;
      }
	  }

    public static Social Instance
    {
      get
      {
        return Social.instance;
      }
    }

    /// <summary>
    /// Keeps a single instance: a second component on another object destroys its own object, and
    /// the registered instance that runs Awake again returns early without resetting anything.
    /// </summary>
    private void Awake()
    {
      if (instance != null && instance != this)
      {
        DestroyObject(this.gameObject);
        return;
      }
      else if (instance != null)
      {
        return;
      }

      instance = this;
      DontDestroyOnLoad(this.gameObject);

      // Default share-dialog geometry is 800 by 600 centred at zero; OpenDialog uses it to place
      // the browser window until SaveShareDialogDimensions replaces it with the real dialog
      // collider.
      winUtil = new WindowUtils();
      shareDiagCenter = Vector3.zero;
      shareDiagSize = Vector3.zero;
      shareDiagSize.x = 800;
      shareDiagSize.y = 600;
    }

    /// <summary>
    /// One-time guard that only sets the flag; later calls return at once.
    /// </summary>
    public void initSettings()
    {
      if(bInitialized) {
        return;
      }

      bInitialized = true;
    }

    void Start()
    {
      // Starts from an empty object with queue status "none" so the upload code and status checks
      // always find the node, then requests the current linked accounts.
      data = JSON.Parse("{}");
      data["queue"]["status"] = "none";
      Call("social.connected");
      print("NetworkStatus: " + IsInternetAvailable());
      system = UnityEngine.EventSystems.EventSystem.current;
    }
   
    public void BrowserOpen(string url)
    {
      initSettings();
      // BrowserActive stays true for the whole life of the external browser process, so repeated
      // opens are ignored until OpenDialog sees the process exit.
      if(!BrowserActive) {
        print("browser status: " + BrowserActive);
          StartCoroutine(OpenDialog(url));
      }
    }

    /// <summary>
    /// Reacts to redirects to the sharing API. A "cancel" URL clears the queue status and closes
    /// the view. A "success" URL closes it and refreshes accounts, then either shows the next step
    /// for that service when OAUTHACTION is "NONE" or resets OAUTHACTION to "NONE".
    /// </summary>
    void BrowserURLChange(UWKWebView view, string url) {
      if(url.Contains("api.scanshare.example/"))
      {
        if(url.Contains("cancel")){
          data["queue"]["status"]="none";
          BrowserClose();
          return;
        }
        if(url.Contains("success"))
        {
         
          BrowserClose();
          Call("social.connected");
          if(url.Contains("facebook"))
          {
            if(this.OAUTHACTION =="NONE")
            {
              SketchFabFacebookPost.SetActive(true);
            }
            else
            {
              this.OAUTHACTION ="NONE";
            }

          }
          if(url.Contains("sketchfab"))
          {
            if(this.OAUTHACTION =="NONE")
            {
              SketchFabUploadPrompt.SetActive(true);
            }
            else
            {
              this.OAUTHACTION ="NONE";
            }
          }
        }
      }

    }
    /// <summary>
    /// Hides the keyboard, destroys the embedded view and deactivates the grandparent of
    /// browserWindow (the parent of its parent) as well as browserWindow itself.
    /// </summary>
    public void BrowserClose()
    {
      initSettings();
      OnScreenKeyboard.Hide();
      DestroyObject(this.view);
      GameObject confirmation = browserWindow.transform.parent.gameObject;  
      confirmation.transform.parent.gameObject.SetActive(false);
      browserWindow.SetActive(false);
    }
    
    /// <summary>
    /// Centres windowRect on screen, shifted 16 pixels up and left. Example: a 1920-wide screen and
    /// an 800-wide window give x = 960 - 400 - 16 = 544.
    /// </summary>
    void GetCenterPos(ref Vector2 pos)
    {
      pos.x = (Screen.width/2 - windowRect.width/2) - 16;
      pos.y = (Screen.height/2 - windowRect.height/2) - 16;
    }
    
    
    public void Center()
    {
      Vector2 pos;
      pos = new Vector2();
      GetCenterPos(ref pos);
      windowRect.x = pos.x;
      windowRect.y = pos.y;
    }

    /// <summary>
    /// Window body drawn by GUILayout.Window. In Login it records where the page texture landed in
    /// screen coordinates and how much to scale mouse positions to the page size; OnGUI uses both.
    /// </summary>
    void windowFunction(int windowID)
    {
      if (view == null)
        return;

      GUILayout.BeginVertical();
      if (state == State.Start)
      {
        view.Show();
        state = State.Login;
        
        GUILayout.Space(64);
        if (GUILayout.Button("Clear\nCookies",GUILayout.MaxWidth(100)))
          UWKCore.ClearCookies();
      }
      else if (state == State.Login)
      {
        // browserRect is in window-local space, so the window origin is added to make it
        // comparable with screen mouse positions.
        GUILayout.Box(view.WebTexture);
        browserRect = GUILayoutUtility.GetLastRect();
        browserRect.x += windowRect.x;
        browserRect.y += windowRect.y;
        // Example: scaledWidth 800 shown in a 400-pixel box gives scale.x = 2.
        scale.x = scaledWidth / browserRect.width;
        scale.y = scaledHeight / browserRect.height;
      }

      GUILayout.EndVertical();
    }
    
    /// <summary>
    /// Nothing is drawn or routed while no web view exists.
    /// </summary>
    void OnGUI()
    {
			if (view == null)
				return;
			
			GUI.skin = webBrowserSkin;
			windowRect = GUILayout.Window(unityWindowId, windowRect, windowFunction, string.Empty);
     
      if(state == State.Login)
      {
      	// Mouse handling runs once per frame, on the Layout event, so each position reaches the
      	// view only once.
      	if(Event.current.type == EventType.Layout)
      	{  
        	Vector3 mousePos = Input.mousePosition;
        	// Input.mousePosition counts y from the bottom, while GUI rectangles count from the
        	// top, so y is flipped first.
        	mousePos.y = Screen.height - mousePos.y;
	
				 	 if (browserRect.Contains (mousePos))
	        {	
				         // Converts to page coordinates. Example: browserRect.x 100, scale.x 2 and
				         // mouse x 300 give (300 - 100) * 2 = 400.
				         mousePos.x -= browserRect.x;
				         mousePos.y -= browserRect.y;
				         mousePos.x *= scale.x;
				         mousePos.y *= scale.y;
				         view.ProcessMouse(mousePos);
			            if (Input.touchCount > 0)
			              OnScreenKeyboard.Show();
		        }
				 		else if(Input.GetMouseButtonDown(0))
            {
              browserWindow.SetActive(false);
			 			  print ("clicked");
              OnScreenKeyboard.Hide();
              this.BrowserClose();
			 		  }
		  }

        if (Event.current.isKey)
        {
          view.ProcessKeyboard(Event.current);
          // Tab is sent to the page and then marked used, so Unity's own GUI does not also act on
          // it.
          if(Event.current.keyCode == KeyCode.Tab || Event.current.character =='\t')
          {
            Event.current.Use();
          }
        }
      }
    }

    /// <summary>
    /// Climbs parentCount directory levels by recursion. Example: "C:/App/App_Data" with 1 gives
    /// "C:/App". A null or empty path, or a count below 1, returns the input unchanged.
    /// </summary>
    public static string GetParentDirectory(string path, int parentCount)
    {
      if (String.IsNullOrEmpty(path)) return path;
      if (parentCount < 1) return path;

      string parentDirectory = System.IO.Path.GetDirectoryName(path);
      if (--parentCount > 0)
      {
        return Social.GetParentDirectory(parentDirectory, parentCount);
      }

      return parentDirectory;
    }

    private WindowUtils winUtil;
    private Vector2 scale;
    public GUISkin webBrowserSkin;
    private Rect windowRect;
    private Rect browserRect;
    public int X = 0;
    public int Y = 0;
    public int Width = 800;
    public int Height = 600;
    public int scaledWidth;
    public int scaledHeight;
    private int windowsBaseDPI = 192;
    private int unityWindowId = 1;

    private Vector3 shareDiagCenter;
    private Vector3 shareDiagSize;

    /// <summary>
    /// Runs the external browser for sign-in. It shows the background, launches the executable from
    /// the folder above the data path, keeps its window placed over the share dialog each frame,
    /// and kills it when BrowserKill is set. The exit code then drives webviewmessage and a status
    /// refresh.
    /// </summary>
    public IEnumerator OpenDialog(string url)
    {
       
      BrowserBG.SetActive(true);
      BrowserActive = true;
      BrowserKill = false;
      
      IntPtr appHandle = winUtil.GetAppWindowHandle();
      Debug.Log("OpenDialog:: appHandle from GetAppWindowHandle = " + appHandle);

      // One level above dataPath is the application folder, where the browser executable is
      // expected.
      string appPath = Social.GetParentDirectory(UnityEngine.Application.dataPath, 1);

      // Launch the browser wrapper
      Process prc = new Process();
      ProcessStartInfo si = new ProcessStartInfo();
      si.FileName = appPath + "/SenseBrowser.exe";

			//Provide the cancel button name to browser wrapper
			string cancelButtonText = Localization.Get("Cancel");
			if(String.IsNullOrEmpty(cancelButtonText))
			{
				cancelButtonText = "CANCEL";
			}

      DisplayMetrics wMetrics = DisplayMetricsFactory.GetDisplayMetrics();
      float adjustedDPI = wMetrics.GetPhyscialScreenDPI();
      int zoomFactor = 0;
      // Each threshold the DPI meets adds one zoom step. Example: 250 DPI passes 240, 216 and 192,
      // so zoomFactor is 3; anything below 192 gives 0.
      if(adjustedDPI >= 288)
      {
        zoomFactor++;
      }

      if(adjustedDPI >= 240)
      {
        zoomFactor++;
      }

      if(adjustedDPI >= 216)
      {
        zoomFactor++;
      }
      if(adjustedDPI >= 192)
      {
        zoomFactor++;
      }

      Debug.Log ("OpenDialog:: adjustedDPI=" + adjustedDPI + ", zoomFactor=" + zoomFactor);
      // Arguments are zoom, window position, cancel text and URL, separated by spaces; without an
      // app window handle the process starts with no arguments at all.
      if (appHandle != IntPtr.Zero)
      {
        string winPosition = winUtil.GetBrowserWindowPosition(appHandle, (int)shareDiagCenter.x, (int)shareDiagCenter.y, (int)shareDiagSize.x, (int)shareDiagSize.y);
        Debug.Log("OpenDialog:: GetBrowserWindowPosition = [" + winPosition + "]");
		si.Arguments = zoomFactor + " " + winPosition + " " + cancelButtonText + " " + url;
        }
      
      
      si.UseShellExecute = true;
      prc.StartInfo = si;
      prc.Start();
      prc.PriorityClass = ProcessPriorityClass.Normal;
      // Gives the process time to create its window before the first handle lookup; the loop below
      // retries if it is still missing.
      yield return new WaitForSeconds(0.5f);

      Debug.Log("OpenDialog:: process.Id = " + prc.Id);
      IntPtr browserHandle = winUtil.GetBrowserWindowHandle(prc.Id);
      Debug.Log("OpenDialog:: browserHandle from GetBrowserWindowHandle = " + browserHandle);
      if (browserHandle != IntPtr.Zero && appHandle != IntPtr.Zero)
      {
        // Position browser window relative to main dialo window
        winUtil.SetBrowserWindowPosition(appHandle, browserHandle, (int)shareDiagCenter.x, (int)shareDiagCenter.y, (int)shareDiagSize.x, (int)shareDiagSize.y);
        Debug.Log("OpenDialog:: SetBrowserWindowPosition called");
      }
      Debug.Log("OpenDialog:: process.MainWindowHandle = " + prc.MainWindowHandle);

      // Polls once per frame until the process exits, placing its window again on every pass so it
      // follows the app window.
      while (!prc.HasExited)
      {
        if (appHandle != IntPtr.Zero)
        {
         
          if (browserHandle == IntPtr.Zero)
          {
            //The process handle creating the window may not be ready at the start, so re-try if needed.
            browserHandle = winUtil.GetBrowserWindowHandle(prc.Id);
            Debug.Log("OpenDialog:: browserHandle from GetBrowserWindowHandle = " + browserHandle);
          }

          if (browserHandle != IntPtr.Zero)
          {
            // continue to position the browser window.
            winUtil.SetBrowserWindowPosition(appHandle, browserHandle, (int)shareDiagCenter.x, (int)shareDiagCenter.y, (int)shareDiagSize.x, (int)shareDiagSize.y);
          }
        }

        if ( BrowserKill)
        {
            prc.Kill();
            BrowserKill = false;
        }

        yield return 0;
      }

      int exitcode = prc.ExitCode;
      Debug.Log("exit code = " + exitcode.ToString() );
      // Exit code 1 counts as a successful sign-in; any other code is handled as "noauth". Both
      // paths clear the browser flags and hide the background before refreshing accounts.
      if (exitcode == 1) {
        BrowserActive = false;
        BrowserKill = false;
        BrowserBG.SetActive(false);
        webviewmessage("auth");
        Call("social.connected");
      }
      else
      {
        BrowserActive = false;
        BrowserKill = false;
        BrowserBG.SetActive(false);
        webviewmessage("noauth");
        Call("social.connected");
      }
    }

    
    /// <summary>
    /// "auth" opens the post dialog unless the mode is "LOGIN", fills a default message chosen by
    /// product name with a fixed fallback when the localization is empty, and then resets the mode
    /// to "NONE". Any other text is only logged.
    /// </summary>
    void webviewmessage (string text) {
		if (text == "auth")
		{
			 if(this.OAUTHACTION =="LOGIN")
			 {
		
             }
			 else
			 {
               	SketchFabFacebookPost.SetActive(true);
			   	string Message=string.Empty;
			    if(ScanProductName == "F250" || ScanProductName == "PRIMESENSE")
				{
					Message="Post_Default_User_Msg_Handheld";
				}
				else
				{
					Message="Post_Default_User_Msg";
				}
				FacebookPostMessageText.text = Localization.Get(Message);
				if (String.IsNullOrEmpty(FacebookPostMessageText.text))
				{
					FacebookPostMessageText.text = "Check out the 3D scan I just created using #ScanMaker #SenseForRealSense";
				}
			 }
			this.OAUTHACTION = "NONE";
		}
        print (text);
    }
	
	/// <summary>
	/// Entry point for a finished zip path; it runs the upload as a coroutine on this object.
	/// </summary>
	public void QueueUploadFile(string file) {
      StartCoroutine(PostUploadFile(file));
    }
    
    /// <summary>
    /// Reads the whole file into memory and posts it as one binary field. The queue status returns
    /// to "none" on both outcomes, and only a successful reply is parsed into queue.data for
    /// CompleteShare to send back.
    /// </summary>
    public IEnumerator PostUploadFile(string fileuri) {
      string URL = "https://api.scanshare.example/v1/sense/queue.upload/" + Analytics.Instance.installGUID;
      print(URL);
      byte[] file = File.ReadAllBytes(fileuri);
      data["queue"]["status"] = "uploading";

      Secure.Net.WWWForm post = new Secure.Net.WWWForm();

      post.AddBinaryData("file.zip", file);

      //Post along with the data
      Secure.Net.WWW www = new Secure.Net.WWW(URL, post);
      //Wait for the request to finish.
      while (QueuecontinueUpload(www))
      {
        yield return new WaitForSeconds(.1f);
      }

      if (!QueuewwwOkay(www))
      {
        print("WWW make post had an error:" + www.error);
        data["queue"]["status"] = "none";
      }
      else
      {
        data["queue"]["status"] = "none";
        data["queue"]["data"] = JSON.Parse(www.text);
        print (data);
      }

    }
    /// <summary>
    /// Sends the whole queue node, including the upload reply and any sketchfabonly flag, as one
    /// form field. Only a reply body of exactly "postings" counts as success; errors and any other
    /// body both show the error bar.
    /// </summary>
    public IEnumerator CompleteShare() {
      string URL = "https://api.scanshare.example/v1/sense/queue.post/" + Analytics.Instance.installGUID;
      print(URL);
      
      data["queue"]["status"] = "completing";
      if(OAUTHACTION == "SKETCHFABONLY")
      {
        data["queue"]["sketchfabonly"] = "1";
      }
      Secure.Net.WWWForm post = new Secure.Net.WWWForm();

      post.AddField("jsonData",data["queue"].ToString());
      
      //Post along with the data
      Secure.Net.WWW www = new Secure.Net.WWW(URL, post);
      //Wait for the request to finish.
      while (QueuecontinueUpload(www)) {
        yield return new WaitForSeconds(.1f);
      }
      
      if(!QueuewwwOkay(www)) {
        print ("WWW make post had an error:" + www.error);
        Call("message.bar.error");
      } else {
        print (www.text);
        if(www.text=="postings") {
          Call("message.bar.posted");
        } else {
          Call("message.bar.error");
        }
        
      }
    }
    /// <summary>
    /// After 10 seconds the social bar is swapped back for the normal message bar.
    /// </summary>
    IEnumerator CloseMessageBox() {
      yield return new WaitForSeconds(10f);
      SocialMessageBar.SetActive(false);
      MessageBar.SetActive(true);
    }
    /// <summary>
    /// Waits one second, then asks meshView to build the zip and passes the name QueueUploadFile
    /// together with this object.
    /// </summary>
    public IEnumerator ZipFile() {
      yield return new WaitForSeconds(1f);
      meshView.CreateZip("file","QueueUploadFile",this.gameObject);
      yield return null;
    }
    
    /// <summary>
    /// Every event path gets "/" plus the install identifier appended before matching, so
    /// "dialog.sketchfab.prompt/" matches only the exact prompt event. The order of checks matters
    /// because later patterns overlap earlier ones, for example "social.sketchfab.oauth2" also
    /// contains "oauth".
    /// </summary>
    public void Call(string url) {
      initSettings();
      url = url + "/" + Analytics.Instance.installGUID;
      System.Console.Write("asdadas");
      print ("Social Event: " + url);
      if(url.Contains("dialog")) {
        // Opening the share prompt also captures the dialog geometry for browser placement and
        // starts zipping the scan.
        if(url.Contains("dialog.sketchfab.prompt/")) {
          SketchFabFBPrompt.SetActive(true);
          SaveShareDialogDimensions();
          StartCoroutine(ZipFile());
          print("here");
        }
        if(url.Contains("dialog.sketchfab.prompt.share"))
        {
          Call("social.sketchfab.oauth2");
        }
      }
      else
      {
        if(url.Contains("social.sketchfab.oauth2")) {
          // The form login is skipped while offline, and the network dialog is shown instead.
          if(!(Instance.IsInternetAvailable()))
          {
            Instance.NetworkDialogBox.SetActive(true);
            return;
          }
          StartCoroutine(SketchFabLogin(url,"SketchLoginResponse"));
        } else if(url.Contains("oauth")) {
		// When the connected data already holds a facebook entry, the browser is skipped and the
		// post dialog opens directly.
		if (Instance.data["connected"]["facebook"] != null)
        	{
			  this.webviewmessage("auth");
			}
			else
			{
				this.BrowserOpen("https://api.scanshare.example/v1/sense/" + url);
			}
        } else if(url.Contains("queue.post")) {
          StartCoroutine(CompleteShare());
        } else if(url.Contains("connected")) {
          StartCoroutine(APIGet(url,"SocialConnected"));
          
        } else if(url.Contains("message.bar")) {
          if(url.Contains("posted")) {
            MessageBar.SetActive(false);
            SocialMessageBar.SetActive(true);
			string Message=string.Empty;
			// The success message depends on queue.type, which is then cleared so the next post
			// starts with no type.
			string Type = (string)data["queue"]["type"];
			if(Type != null && Type.Contains("SKETCHFABONLY"))
			{
				Message="Post_Success_Msg_SketchfabOnly";
			}
			else
			{
				Message="Post_Success_Msg";
			}
			data["queue"]["type"] = String.Empty;
            SocialMessageText.text = Localization.Get(Message);
			if (String.IsNullOrEmpty(SocialMessageText.text))
			{
				SocialMessageText.text = "Your Scan has been Posted to Facebook and Sketchfab!";
			}
            StartCoroutine(CloseMessageBox());
          }

          if(url.Contains("error")) {
            MessageBar.SetActive(false);
            SocialMessageBar.SetActive(true);
            string Message="Post_Fail_Msg";
			SocialMessageText.text = Localization.Get(Message);
			if (String.IsNullOrEmpty(SocialMessageText.text))
			{
				SocialMessageText.text = "An error occurred uploading your model.  Please try again.";
			}
            StartCoroutine(CloseMessageBox());
          }
          
        } else if(url.Contains("logout")) {
          print ("Social Logout: " + url);
          StartCoroutine(APIGet(url,"SocialLogout"));
        }
      }
    }
    
    /// <summary>
    /// Callback for the "connected" GET, reached by name through SendMessage. A code of "200"
    /// stores the account data; any other code stores an empty string, so DialogLogin shows every
    /// account as signed out.
    /// </summary>
    public void SocialConnected(string response) {
      print (response);
      JSONNode node = JSON.Parse(response);
      if(node["code"].Value == "200") {
        data["connected"] = node["data"];
        DialogLogin();
      } else {
        data["connected"] = string.Empty;
        DialogLogin();
        print ("Error: " + node["code"].Value);
      }
      
    }
    /// <summary>
    /// A successful logout triggers a fresh status request, so the account rows update from the
    /// server.
    /// </summary>
    public void SocialLogout(string response) {
      JSONNode node = JSON.Parse(response);
      if(node["code"].Value == "200") {
        Call("social.connected");
      } else {
        print ("Error: " + node["code"].Value);
      }
    }
    /// <summary>
    /// For each of the three account entries, it shows sign-on or logout and the username depending
    /// on whether the connected data has that entry.
    /// </summary>
    public void DialogLogin() {
      
      if(data["connected"]["cubify"] != null) {
        CubifySignon.SetActive(false);
        CubifyLogout.SetActive(true);
        CubifyUser.text = data["connected"]["cubify"]["username"].Value;
        
      } else {
        CubifySignon.SetActive(true);
        CubifyLogout.SetActive(false);
        CubifyUser.text = string.Empty;
      }
      
      if(data["connected"]["sketchfab"] != null) {
        SketchfabSignon.SetActive(false);
        SketchfabLogout.SetActive(true);
        SketchfabUser.text = data["connected"]["sketchfab"]["username"].Value;
        
      } else {
        SketchfabSignon.SetActive(true);
        SketchfabLogout.SetActive(false);
        SketchfabUser.text = string.Empty;
      }
      
      if(data["connected"]["facebook"] != null) {
        FacebookSignon.SetActive(false);
        FacebookLogout.SetActive(true);
        FacebookUser.text = data["connected"]["facebook"]["username"].Value;
        
      } else {
        FacebookSignon.SetActive(true);
        FacebookLogout.SetActive(false);
        FacebookUser.text = string.Empty;
      }
    }
    
    /// <summary>
    /// Waits for the download and then assigns the texture to the UITexture on the given object.
    /// </summary>
    IEnumerator ImageDownload(string url,GameObject image) {
      print ("Download Image: " + url);
      UnityEngine.WWW www = new UnityEngine.WWW(url);
      yield return www;
      
      image.gameObject.GetComponent<UITexture>().mainTexture = www.texture;
      
    }
    
    /// <summary>
    /// Posts the username and password from the form that matches OAUTHACTION. A reply body of
    /// "200" closes that form, clears its fields, shows the upload prompt in mode "NONE" and
    /// refreshes accounts; any other body shows the matching error object. A transport error is
    /// only logged.
    /// </summary>
    public System.Collections.IEnumerator SketchFabLogin(string url,string callback) {
      string URL = "https://sketchfab.com/oauth2/authorize/?response_type=token&client_id=YOUR_SKETCHFAB_CLIENT_ID&redirect_uri=https://api.scanshare.example/v1/sense/oauth.redirect/";
      Uri uriAddress = new Uri("https://sketchfab.com/oauth2/authorize/?response_type=token&client_id=YOUR_SKETCHFAB_CLIENT_ID&redirect_uri=https://api.scanshare.example/v1/sense/oauth.redirect/");
      print(URL);
      
      Secure.Net.WWWForm post = new Secure.Net.WWWForm();
      //Add our data to the POST
      //Check for the condition of logging in directly from the Sketchfab button in Cubify Settings
      if(this.OAUTHACTION == "SKETCHFABONLY")
      {
        post.AddField("username", SketchFabOnlyUsername.value);
        post.AddField("password", SketchFabOnlyPassword.value);
      }
      else
      {
        post.AddField("username", SketchFabUsername.value);
        post.AddField("password", SketchFabPassword.value);
      }
      
      //Post along with the data
      Secure.Net.WWW www = new Secure.Net.WWW(URL, post);
      //Wait for the request to finish.
      while(continueUpload(www)) {
        yield return new WaitForSeconds (.1f);
      }
      
      if(!wwwOkay (www)) {
        print ("WWW make post had an error:" + www.error);
      } else {
        print (www.text);
        if(www.text == "200") {
          if(this.OAUTHACTION=="SKETCHFABONLY")
          {
            SketchFabOnlyLogin.SetActive(false);
            SketchFabOnlyUpload.SetActive(true);
            LoginError.SetActive(false);
            SketchFabOnlyUsername.value = String.Empty;
            SketchFabOnlyPassword.value = String.Empty;

          }
          
          if(this.OAUTHACTION=="LOGIN")
          {
            SketchFabLoginDialog.SetActive(false);
            LoginError.SetActive(false);
            SketchFabUsername.value = String.Empty;
            SketchFabPassword.value = String.Empty;
          }
          
          if(this.OAUTHACTION=="NONE")
          {
            SketchFabLoginDialog.SetActive(false);
            SketchFabFBPrompt.SetActive(false);
            LoginError.SetActive(false);
            SketchFabUsername.value = String.Empty;
            SketchFabPassword.value = String.Empty;
            SketchFabUploadPrompt.SetActive(true);
            this.OAUTHACTION="NONE";
          }
		  
          Call("social.connected");
        } else {
          print ("error");
          if(this.OAUTHACTION=="SKETCHFABONLY")
          {
            SketchFabOnlyLoginError.SetActive(true);
          }
          else
          {
            LoginError.SetActive(true);
          }
        }
      }
    }

    /// <summary>
    /// GET against the API base plus the event path; a successful body goes to the callback method
    /// on this object through SendMessage, and errors are only logged.
    /// </summary>
    IEnumerator APIGet(string url,string callback) {
      string URL = "https://api.scanshare.example/v1/sense/" + url;
      print(URL);
      
      //Post along with the data
      Secure.Net.WWW www = new Secure.Net.WWW(URL);
      //Wait for the request to finish.
      while(continueUpload(www)) {
        yield return new WaitForSeconds (.1f);
      }
      
      if(!wwwOkay (www)) {
        print ("WWW make post had an error:" + www.error);
      } else {
        print (www.text);
        SendMessage(callback,www.text);
      }
    }
    /// <summary>
    /// Same as APIGet, but sends an empty form as a POST.
    /// </summary>
    IEnumerator APIPost(string url,string callback) {
      string URL = "https://api.scanshare.example/v1/sense/" + url;
      print(URL);
      
      Secure.Net.WWWForm post = new Secure.Net.WWWForm();
      
      //Post along with the data
      Secure.Net.WWW www = new Secure.Net.WWW(URL, post);
      //Wait for the request to finish.
      while(continueUpload(www)) {
        yield return new WaitForSeconds (.1f);
      }
      
      if(!wwwOkay (www)) {
        print ("WWW make post had an error:" + www.error);
      } else {
        print (www.text);
        SendMessage(callback,www.text);
      }
    }
    public bool QueuewwwOkay (Secure.Net.WWW www) {
      return (string.IsNullOrEmpty(www.error));
    }
    /// <summary>
    /// True only while the request has no error and is not done, so callers stop polling on the
    /// first error or on completion.
    /// </summary>
    public bool QueuecontinueUpload (Secure.Net.WWW www) {
      //See if the www request has an error
      if(!QueuewwwOkay(www)) {
        return false;
      }
      //Check if we are done
      if(www.isDone) {
        return false;
      }
      return true;
    }
    public bool wwwOkay (Secure.Net.WWW www) {
      return (string.IsNullOrEmpty(www.error));
    }
    public bool continueUpload (Secure.Net.WWW www) {
      //See if the www request has an error
      if(!wwwOkay(www)) {
        return false;
      }
      
      //Check if we are done
      if(www.isDone) {
        return false;
      }
      return true;
    }
    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, with the fraction dropped by the cast.
    /// </summary>
    public long UnixTimeNow()
    {
      var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
      return (long)timeSpan.TotalSeconds;
    }
    	
  	public bool BrowserActive = false;
    	
  	public  UnityEngine.EventSystems.EventSystem system;


    /// <summary>
    /// Set from outside to stop the browser; OpenDialog kills the process on its next frame and
    /// clears the flag.
    /// </summary>
    public bool BrowserKill = false;

    /// <summary>
    /// Copies the share dialog's BoxCollider centre and size for OpenDialog's window placement. If
    /// the object or the collider is missing, the earlier values stay.
    /// </summary>
    public void SaveShareDialogDimensions()
    {
      GameObject window_gameObj = GameObject.Find("ShareToFacebookPipelineV2/ShareModelBeginDialog/Window");
      if (window_gameObj != null)
      {
          UIWidget uiWidget = window_gameObj.GetComponent<UIWidget>();
          BoxCollider boxCollider = window_gameObj.GetComponent<BoxCollider>();
          if (boxCollider != null)
          {
              shareDiagCenter = boxCollider.center;
              shareDiagSize = boxCollider.size;
              Debug.Log("SaveShareDialogDimensions:: BoxCollider dimensions saved!");
          }
          else
          {
              Debug.Log("SaveShareDialogDimensions:: BoxCollider not found!");    
          }
      }
      else
      {
          Debug.Log("SaveShareDialogDimensions:: GameObject not found!");
      }
    }
  }
}

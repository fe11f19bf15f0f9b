/*
 * Collects a customer order through a login dialog and two form pages, saves it as a JSON file in
 * an offline queue folder, and later uploads queued entries to a remote folder API. Start loads a
 * saved API token, and only when that token file exists does it create the queue folder and show
 * the bell icon. FixedUpdate calls CheckQueue about every ten seconds. CheckQueue loads one queued
 * JSON file into QueueJSON and starts a coroutine chain: GetFolderID, then CreatFolderID if no
 * folder is found, then UploadQueue. QueueUploading is shared across that chain as a busy flag, so
 * only one entry is in flight; it is cleared when a request fails or after a successful upload.
 * Order is created by DialogForm1Save, extended by DialogForm2 and GallaVoDialog clicks, and
 * written to disk by DialogFormSubmit.
 */
using UnityEngine;
using UnitySense;
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using SimpleJSON;

namespace Syrevex
{
    public class GallaVo : MonoBehaviour
    {
		/// <summary>
		/// Set by initSettings so that its body runs only once per instance.
		/// </summary>
		private bool bInitialized;

        public string Email = string.Empty;
        public string Password = string.Empty;
        /// <summary>
        /// An empty value means not logged in, and DialogLogin then opens the login form. It is
        /// filled by Start from GallaVoFile or by TDSLogin after a successful authenticate call.
        /// </summary>
        public string APIToken = string.Empty;


        public bool GallaVoActive;
        public String GallaVoFile;
        /// <summary>
        /// Folder of pending orders. Each entry is a "&lt;unix seconds&gt;.json" file, and
        /// CheckQueue expects a matching ".obj" file with the same base name.
        /// </summary>
        public String GallaVoQueue;

        /// <summary>
        /// The order being filled in. It stays null until DialogForm1Save runs, and DialogForm2,
        /// DialogFormSubmit and GallaVoDialog all index into it, so they depend on that call coming
        /// first.
        /// </summary>
        public SimpleJSON.JSONNode Order;
		/// <summary>
		/// DialogFormSubmit passes the queue folder and the entry's base filename to this view.
		/// </summary>
		public MeshView meshView;

        public GameObject TDSprintError;
        public UIInput TDSprintEmail;
        public UIInput TDSprintPassword;


		public GameObject TDSForm;
		public GameObject Form01;
		public GameObject Form02;
		public GameObject FormFinnish;

        public UILabel Form1Error;

		public UIInput CustomerNumber;
		public UIInput FullName;
		public UIInput Address;
		public UIInput City;
		public UIInput State;
		public UIInput Zip;
		public UIInput Phone;
		public UIInput EmailAddress;
        public UIInput HelmetSize;
		public UIInput NameBadge;
		public UIInput CurrentBike;


        public GameObject ShareToolBar;
        public GameObject BellIcon;

        GameObject Group01;
        /// <summary>
        /// DialogForm2 and GallaVoDialog.ResetGroup set these buttons' sprites; the labels are not
        /// touched in the code shown.
        /// </summary>
        public UILabel Text01Street;
        public UIButton Button01Street;

        public UILabel Text01Cruiser;
        public UIButton Button01Cruiser;

        public UILabel Text01Track;
        public UIButton Button01Track;

        public UILabel Text01MX;
        public UIButton Button01MX;

        GameObject Group02;
        public UILabel Text02Track;
        public UIButton Button02Track;

        public UILabel Text02Street;
        public UIButton Button02Street;

        public UILabel Text02Touring;
        public UIButton Button02Touring;

        GameObject Group03;
        public UILabel Text03Loose;
        public UIButton Button03Loose;

        public UILabel Text03Snug;
        public UIButton Button03Snug;

        public UILabel Text03Tight;
        public UIButton Button03Tight;

        GameObject Group04;
        public UILabel Text04Track;
        public UIButton Button04Track;

        public UILabel Text04Trail;
        public UIButton Button04Trail;

        public UILabel Text04Adventure;
        public UIButton Button04Adventure;


        public void SelectGroup()
        {
            print(gameObject.name);
        }







        /// <summary>
        /// Assigned by the first Awake and returned by Instance; GallaVoDialog reaches the form
        /// through it.
        /// </summary>
        static GallaVo instance = null;

        public void Start()
	    {
            GallaVoFile = Application.persistentDataPath + "\\gallavo.dat";
            GallaVoQueue = Application.persistentDataPath + "\\gallavo_offline";

            print("GallaVo File: " + GallaVoFile);

            // The presence of the token file alone switches on active mode; its contents are not
            // checked here.
            if ( File.Exists(GallaVoFile) )
            {   
                GallaVoActive = true;

                print("##########################\nGallaVo Active\n##########################");
	            // The whole file text becomes the token, with no trimming, exactly as TDSLogin
	            // wrote it.
	            APIToken = File.ReadAllText( GallaVoFile );


                //Move ToolBar pos;
                ShareToolBar.GetComponent<UIWidget>().leftAnchor.Set(ShareToolBar.GetComponent<UIWidget>().leftAnchor.target, (float)1.0, -736);
                BellIcon.SetActive(true);

                // Without this folder CheckQueue returns at once, so nothing uploads when the
                // token file is absent.
                if ( ! Directory.Exists(GallaVoQueue) )
                {
                    Directory.CreateDirectory(GallaVoQueue);
                }
            }
        }


        /// <summary>
        /// Starts at 0, so the first FixedUpdate runs CheckQueue at once. Later checks fall at 10,
        /// 20, 30 seconds and so on, because the interval is added to the schedule rather than to
        /// the current time.
        /// </summary>
        float nextTime = 0f;
        public bool QueueUploading;
        public float QueueCount;
        /// <summary>
        /// The queue entry in flight. It holds the saved order plus the file_obj and file_json
        /// paths that CheckQueue adds.
        /// </summary>
        public SimpleJSON.JSONNode QueueJSON;
        /// <summary>
        /// A separate copy of QueueJSON taken once the folder id is known; UploadQueue strips its
        /// internal keys and sends it as the "meta" field.
        /// </summary>
        public SimpleJSON.JSONNode meta;
        int interval = 10;
        void FixedUpdate()
        {
            if (Time.time >= nextTime)
            {
                CheckQueue();
                nextTime += interval;
            }
        }







        public void DialogLoginCancel()
        {
            TDSForm.SetActive(false);
            TDSprintError.SetActive(false);
        }

        public void DialogForm1Cancel()
        {
            Form01.SetActive(false);
        }

        public void DialogForm2Cancel()
        {
            Form02.SetActive(false);
        }

        public void DialogFinnishClose()
        {
            FormFinnish.SetActive(false);
        }





        /// <summary>
        /// Entry point of the order flow. It hides the share toolbar, and with no network it shows
        /// the network dialog and stops.
        /// </summary>
        public void DialogLogin()
        {
            Social.Instance.meshView.HideShareToolbar();

            // Network Check
            if (!Social.Instance.IsInternetAvailable()) { Social.Instance.NetworkDialogBox.SetActive(true); return; }

            // Clears any error left by an earlier save attempt before the next form is shown.
            Form1Error.text = string.Empty;


            // Check if it's needed to login
            if (APIToken == string.Empty)
            {
                TDSForm.SetActive(true);
                TDSprintError.SetActive(false);
            }
            else
            {
                DialogForm1();
            }

        }




        public void DialogForm1()
        {
            Form1Error.text = string.Empty;
            Form01.SetActive(true);
        }

        /// <summary>
        /// Checks the eight required fields and builds a space-separated list of the empty ones.
        /// For example, with City and Zip empty the label reads "Required:  City Zip". Helmet size,
        /// name badge and current bike are optional.
        /// </summary>
        public void DialogForm1Save()
        {
            Form1Error.text = string.Empty;
            string MissingData = string.Empty;


            if ( CustomerNumber.value == string.Empty ) { MissingData += " Customer Number"; }
            if ( FullName.value == string.Empty ) { MissingData += " Full Name"; }
            if ( Address.value == string.Empty ) { MissingData += " Address"; }
            if ( City.value == string.Empty ) { MissingData += " City"; }
            if ( State.value == string.Empty) { MissingData += " State"; }
            if ( Zip.value == string.Empty ) { MissingData += " Zip"; }
            if ( Phone.value == string.Empty ) { MissingData += " Phone"; }
            if ( EmailAddress.value == string.Empty ) { MissingData += " Email"; }



            if ( MissingData == string.Empty )
            {
                print("####DialogForm1Save");

                // A fresh Order is created on every successful save, which drops any earlier
                // form-two choices and queue keys.
                Order = JSON.Parse("{}");
                Order["Customer Number"] = CustomerNumber.value;
                Order["Name"] = FullName.value;
                Order["Address"] = Address.value;
                Order["City"] = City.value;
                Order["State"] = State.value;
                Order["Zip"] = Zip.value;
                Order["Phone"] = Phone.value;
                Order["Email"] = EmailAddress.value;
                Order["Helmet Size"] = HelmetSize.value;
                Order["Current Bike"] = CurrentBike.value;
                Order["Name Badge"] = NameBadge.value;

                // The field values were already copied into Order, so showing form two before
                // clearing the inputs loses nothing.
                Form01.SetActive(false);
                DialogForm2();

                CustomerNumber.value = string.Empty;
                FullName.value = string.Empty;
                Address.value = string.Empty;
                City.value = string.Empty;
                State.value = string.Empty;
                Zip.value = string.Empty;
                Phone.value = string.Empty;
                EmailAddress.value = string.Empty;
                NameBadge.value = string.Empty;
                CurrentBike.value = string.Empty;
                HelmetSize.value = string.Empty;

            }
            else
            {
                Form1Error.text = "Required: " + MissingData;
            }

        }





        /// <summary>
        /// Resets all thirteen checkboxes to unchecked, opens form two, and seeds placeholder keys
        /// into Order.
        /// </summary>
        public void DialogForm2()
        {
            Button01Street.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button01Cruiser.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button01Track.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button01MX.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";

            Button02Track.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button02Street.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button02Touring.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            
            Button03Loose.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button03Snug.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button03Tight.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            
            Button04Track.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button04Trail.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";
            Button04Adventure.GetComponent<UISprite>().spriteName = "GallaVo-Checkbox";

            Form02.SetActive(true);

            print("####DialogForm2");

            // These placeholders keep the keys present even if no box is clicked; GallaVoDialog
            // later overwrites TypeOfRiding and TypeOfFit. "CurrentBike" is a separate key from
            // the "Current Bike" key set by DialogForm1Save. "Pavement" and "Dirt" exist only if a
            // box in those groups is clicked.
            Order["CurrentHelmet"] = "xxx";
            Order["CurrentBike"] = "xxx";
            Order["TypeOfRiding"] = "xxx";
            Order["TypeOfFit"] = "xxx";
        }







        /// <summary>
        /// Stamps the token and a Unix-seconds filename into Order, writes it to the queue, and
        /// shows the finish dialog. The upload happens later through CheckQueue.
        /// </summary>
        public void DialogFormSubmit()
        {
            // The token is stored inside the entry, so the upload uses the token that was current
            // at submit time.
            Order["APIToken"] = APIToken;
            
            string filename = @"" + UnixTimeNow() + @"";
            Order["filename"] = @"" + filename + @"";
           
            string RawJSON = Order.ToString();

            print("write it");

            // This is the file CheckQueue finds with its "*.json" search.
            File.WriteAllText(GallaVoQueue + "//" + filename + ".json", RawJSON);

            meshView.CreateBellHead( GallaVoQueue, filename, "CheckQueue1", gameObject);

            Form02.SetActive(false);

            DialogComplete();
        }

        public void DialogComplete()
        {
            FormFinnish.SetActive(true);
        }

        public void DialogQueueStart()
        {
        }

        public void CheckQueue1()
        {
        }

        // Login
        public void Login()
        {
            StartCoroutine( TDSLogin() );
        }


        /// <summary>
        /// Posts the email and password, then polls every 0.1 seconds until the request finishes or
        /// reports an error. On failure it shows the error object. On success it keeps api_token in
        /// memory and on disk, then moves on to form one.
        /// </summary>
        public IEnumerator TDSLogin()
        {
            string URL = @"https://api.3dsprint.com/api/v1/authenticate";

            print(URL);

            Secure.Net.WWWForm post = new Secure.Net.WWWForm();
			     post.AddField("email", TDSprintEmail.value);
			     post.AddField("password", TDSprintPassword.value);

            Secure.Net.WWW www = new Secure.Net.WWW(URL, post);

            while ( QueuecontinueUpload(www) )
			     {
				      yield return new WaitForSeconds(0.1f);
			     }
          
			if ( ! QueuewwwOkay(www) )
			{
				  print( "WWW make post had an error:" + www.error );
                  TDSprintError.SetActive(true);
			}
			else
			{
                  TDSprintError.SetActive(false);

                // Save Data
                JSONNode data = JSON.Parse(www.text);

                APIToken = data["api_token"].Value;
	            string filetext = data["api_token"].Value;
        	    // Persisting the token makes the next Start enter active mode.
        	    File.WriteAllText(GallaVoFile, filetext);


                TDSForm.SetActive(false);
                DialogForm1();

			}

        }







        /// <summary>
        /// Does nothing while an upload is in flight or when the queue folder is missing. Otherwise
        /// it takes only the first file that GetFiles lists and returns, so each call starts at
        /// most one upload.
        /// </summary>
        public void CheckQueue()
        {
            if ( QueueUploading == true || ! Directory.Exists(GallaVoQueue) ) { return; }
            DirectoryInfo dir = new DirectoryInfo(GallaVoQueue);
            FileInfo[] info = dir.GetFiles("*.json");

            foreach (FileInfo jsonFile in info)
            {
                // Set before the coroutine starts, so the next timed call returns early until the
                // chain clears it.
                QueueUploading = true;

                // Derives the model path from the JSON path, for example
                // ".../gallavo_offline/123.json" becomes ".../gallavo_offline/123.obj".
                string objfile = jsonFile.FullName.Replace(".json", string.Empty) + ".obj";          
                QueueJSON = JSON.Parse( File.ReadAllText(jsonFile.FullName) );
                QueueJSON["file_obj"] = objfile;
                QueueJSON["file_json"] = jsonFile.FullName;

				print(objfile);
				print(jsonFile.FullName);




                StartCoroutine( GetFolderID() );

                return;
            }
        }

 
        /// <summary>
        /// Whole seconds elapsed since 1970-01-01 UTC; the fraction is truncated by the cast.
        /// </summary>
        public long UnixTimeNow()
        {
            var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
            return (long)timeSpan.TotalSeconds;
        }


        /// <summary>
        /// Searches root folders for "/" plus the order's Name, using the token stored in the
        /// entry. If the first result has an id, the upload goes ahead into that folder; otherwise
        /// a folder is created first.
        /// </summary>
        public IEnumerator GetFolderID()
            {
            string URL = @"https://api.3dsprint.com/api/v1/folders?root=true&q=" + WWW.EscapeURL("/" + QueueJSON["Name"].Value) + "&api_token=" + QueueJSON["APIToken"].Value;

            Secure.Net.WWW www = new Secure.Net.WWW(URL);

			while ( QueuecontinueUpload(www) )
			{
				yield return new WaitForSeconds(0.1f);
			}

			if ( ! QueuewwwOkay(www) )
			{
				print( "WWW make post had an error:" + www.error );
                QueueUploading = false;
			}
			else
			{
                JSONNode response = JSON.Parse( www.text );
 


                // A folder exists
                if ( response["contents"][0]["id"] != null )
                {
                    print("# Folder ID: " + response["contents"][0]["id"].Value);

                    QueueJSON["3DSFolder"] = response["contents"][0]["id"];
                    // Re-parsing the text makes meta an independent copy, so the keys UploadQueue
                    // removes from meta stay in QueueJSON.
                    meta = JSON.Parse ( QueueJSON.ToString() );


                    StartCoroutine(UploadQueue());

                    print("# Folder Found: " + response["contents"][0]["id"].Value);

                }
                else
                {
                    print("# No Folder, Create It");
                    StartCoroutine(CreatFolderID());
                }

			}
            }

            // Create folder
            //https://api.3dsprint.com/api/v1/folders
            public IEnumerator CreatFolderID()
            {
			string URL = "https://api.3dsprint.com/api/v1/folders?api_token=" + QueueJSON["APIToken"].Value;
			Secure.Net.WWWForm post = new Secure.Net.WWWForm();
            post.AddField("name", QueueJSON["Name"].Value);
            Secure.Net.WWW www = new Secure.Net.WWW(URL, post);

			while ( QueuecontinueUpload(www) )
			{
				yield return new WaitForSeconds(0.1f);
			}

			if ( ! QueuewwwOkay(www) )
			{
				print( "WWW make post had an error:" + www.error );
                QueueUploading = false;
			}
			else
			{
                JSONNode response = JSON.Parse(www.text);

                QueueJSON["3DSFolder"] = response["id"];
                meta = JSON.Parse ( QueueJSON.ToString() );

                print("Post: " + www.text);

                StartCoroutine(UploadQueue());
			}
            }

        /// <summary>
        /// Uploads the queued model bytes into the chosen folder. The file name has the form
        /// "&lt;Customer Number&gt;-yyyyMMdd-HHmmss.obj", built from local time, and the order
        /// fields go in the "meta" form field.
        /// </summary>
        public IEnumerator UploadQueue()
        {
            print("Starting Upload: " + QueueJSON["filename"].Value);

            string APIToken = QueueJSON["APIToken"].Value;
            string F3DSFolder = QueueJSON["3DSFolder"].Value;
            string file_json = QueueJSON["file_json"].Value;
            string file_obj = QueueJSON["file_obj"].Value;

            string URL = "https://api.3dsprint.com/api/v1/folders?api_token=" + APIToken;

            byte[] file = File.ReadAllBytes(file_obj);
            var dates = System.DateTime.Now.ToString("yyyyMMdd-HHmmss");
            print(dates);

            Secure.Net.WWWForm post = new Secure.Net.WWWForm();
		    post.AddField("parent_id", F3DSFolder);
			post.AddField("name", QueueJSON["Customer Number"].Value + "-" + dates + ".obj");

            // Removes the token, folder id and local paths, so meta carries only the order fields
            // and filename.
            meta.Remove("APIToken");
            meta.Remove("3DSFolder");
            meta.Remove("file_json");
            meta.Remove("file_obj");

            post.AddField("meta", meta.ToString());

		    post.AddBinaryData("file", file);
            Secure.Net.WWW www = new Secure.Net.WWW(URL, post);

			while ( QueuecontinueUpload(www) )
			{
				yield return new WaitForSeconds(0.1f);
			}

			// On failure the queue files are kept, so a later CheckQueue picks the same entry up
			// again.
			if ( ! QueuewwwOkay(www) )
			{
				print( "WWW make post had an error:" + www.error );
                QueueUploading = false;
                MessageBAR(false);
			}
			else
			{
                print ("Model Uploaded");
                // Called before QueueJSON is reset, because the message reads Customer Number from
                // it.
                MessageBAR(true);

                // Remove json
                DirectoryInfo dir = new DirectoryInfo(GallaVoQueue);
                // The base-name prefix matches both the .json and .obj files of this entry, so
                // both are deleted.
                FileInfo[] info = dir.GetFiles( QueueJSON["filename"].Value + "*" );

	            foreach (FileInfo f in info)
                {
                    File.Delete( f.FullName );
                }
     
                QueueJSON = JSON.Parse("{}");
                meta = JSON.Parse("{}");

                QueueUploading = false;
			}
        }

        /// <summary>
        /// Swaps the normal message bar for the social bar and shows a success or retry message for
        /// the current entry. CloseMessageBox restores the bars after ten seconds.
        /// </summary>
        public void MessageBAR(bool status)
        {
			Social.Instance.MessageBar.SetActive(false);
			Social.Instance.SocialMessageBar.SetActive(true);

            string statustext = string.Empty;
            if ( status ) { statustext = QueueJSON["Customer Number"].Value + " scan has been uploaded"; }
            else { statustext = QueueJSON["Customer Number"].Value + " scan has failed upload.  Will try again"; }
            
			// With UILocalize disabled, the plain status text set next is not replaced by
			// localized text; CloseMessageBox turns it back on.
			Social.Instance.SocialMessageText.GetComponent<UILocalize>().enabled = false;
			Social.Instance.SocialMessageText.text = statustext;

			StartCoroutine( CloseMessageBox() );
        }

	    IEnumerator CloseMessageBox ()
	    {
		    yield return new WaitForSeconds(10);
		    Social.Instance.SocialMessageBar.SetActive(false);
            Social.Instance.MessageBar.SetActive(true);
			Social.Instance.SocialMessageText.GetComponent<UILocalize>().enabled = true;
	    }


        public void DisplayUploadStatus( string status )
        {
        }
        





















        /// <summary>
        /// Returns null until some GallaVo has run Awake.
        /// </summary>
        public static GallaVo Instance
        { 
            get { return instance; } 
        }

		// Singleton#####
		void Awake()
		{
			// A second GallaVo destroys its own GameObject, so the first one survives and is kept
			// across scene loads.
			if ( instance != null && instance != this )
			{
				DestroyObject( this.gameObject );
				return;
			}
			else if ( instance != null )
			{
				return;
			}
			
			instance = this;
			DontDestroyOnLoad( this.gameObject );
		}
		// Singleton#####


		public void initSettings()
		{
			if ( this.bInitialized == true) { return; }
			this.bInitialized  = true;

		}





        /// <summary>
        /// True whenever there is no error, including while the request is still running.
        /// </summary>
        public bool QueuewwwOkay ( Secure.Net.WWW www )
	    {
		    return string.IsNullOrEmpty ( www.error );
	    }

	    /// <summary>
	    /// Polling condition for the coroutines. It returns true only while the request is
	    /// unfinished and has no error, so the wait loops stop on either completion or failure.
	    /// </summary>
	    public bool QueuecontinueUpload ( Secure.Net.WWW www )
	    {
		    if ( ! QueuewwwOkay(www) )
		    {
			    return false;
		    }
		
		    if ( www.isDone )
		    {
			    return false;
		    }
		
		    return true;
	    }















        public bool wwwOkay ( Secure.Net.WWW www )
	    {
		    return string.IsNullOrEmpty ( www.error );
	    }

	    public bool continueUpload ( Secure.Net.WWW www )
	    {
		    if ( ! wwwOkay(www) )
		    {
			    return false;
		    }
		
		    if ( www.isDone )
		    {
			    return false;
		    }
		
		    return true;
	    }

    }
}

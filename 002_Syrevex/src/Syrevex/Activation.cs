using UnityEngine;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace Syrevex
{
	public class Activation : MonoBehaviour {
		private const string SKELETON_KEY = "<SKELETON_KEY>";
		private bool bInitialized = false;
		
	 	public GameObject ActivationDialog;
	 	public GameObject ActivationPrompt;
	 	public GameObject ActivationActivate;
	 	public GameObject SerialRequredError;
	 	public GameObject ActivationError;
	 	public GameObject ActivationOffline;
		
	 	public UILabel SerialNumberField;
	 	public UIInput ActivationField;
	
		public string ActivationFile;
	
		private char _sepToken = ',';
		private System.Collections.Hashtable _map = new System.Collections.Hashtable();
	
		//Scanner Serial Number
		public string SerialKey = string.Empty;
		public string SerialMD5 = string.Empty;
		
		private string productName = string.Empty;
		private static Activation instance = null;
	
		private ScanApplication scanApplication;
		
		public void SetApplication( ScanApplication app )
		{
			scanApplication = app;
		}

		// Use this for initialization
		void Start ()
		{
			ActivationFile = Application.persistentDataPath + "\\system\\SenseDeviceActivation.txt";
			StartCoroutine( PollforAppReady() ); 
		}
	
		IEnumerator PollforAppReady()
		{
			while( scanApplication == null || scanApplication.IsInstallComplete() == false ){
				yield return null;
			}
			
			yield return new WaitForSeconds(0.5f);
			
			productName = scanApplication.GetProductName();	
			//Update the Analytics environment with the loaded product name
			Social.Instance.ScanProductName = productName;
			
			if (productName == "F250" || productName == "PRIMESENSE")
			{
		      //Activation for these devices is handled in ActivationCheck.
			}
			else ////INTEL F200, F200, & TY - Branding Set Here only.
			{
				//For Swap Trailer devices we default to Intel unless we detect a previoulsy enabled activation.
				if (File.Exists(ActivationFile) ) {
					scanApplication.SetAppBranding("3DS");
				} else {
					scanApplication.SetAppBranding("INTEL");
				}	
				scanApplication.SetActivationCheck(true);
			}
		 	
		    Debug.Log("Scanner Serial Number = " + SerialKey + " md5(" + Md5Sum(SerialKey) + ")");	
		}
		
		public void ActivationCheck()
		{
			productName = scanApplication.GetProductName();	
			
			if (productName == "F250" || productName == "PRIMESENSE")
			{
				print("## Activation Check ##");		
			  //Get the Serial Number from the device.
		 		  SerialKey = scanApplication.ScannerGetSerialNumber();	   	
			  //Update the UI with calculated serial number. Mostly meant for debug and field support if needed.
			  	  SerialNumberField.text = SerialKey;
			   //Cleanup the serial number from the device, remove illeagle characters (Leaving only word characters and dots)		
					SerialKey = Regex.Replace( SerialKey, @"[^\w\._]", "");	
				  
			   //Set the file path based on a hashed serial number that we can use a unique file name without revealing the serial number.
					if(SerialKey!="")
					{
						SerialMD5 = Md5Sum(SerialKey);
						ActivationFile  = Application.persistentDataPath + "\\system\\" + SerialMD5 + ".txt";
						print( "Activation File: " + ActivationFile);
					}
	
				 //An existing activation file means the device is already activated.
					if(File.Exists(ActivationFile) ){
						scanApplication.SetAppBranding("3DS");
						scanApplication.SetActivationCheck(true);	
					} else {
						mEnableActivationDialog = true;
					}
			} else
			{
				//NO Activation for Swap Trailer Scanner Types (INTEL F200, F200, TY)
			}
		}
		
		//Gravy function to bind to the close "X" button on the dialog, hides all activation related UI.
		public void ActivationDialogClose()
		{
			ActivationDialog     . SetActive(false);
			ActivationPrompt     . SetActive(false);
			ActivationActivate   . SetActive(false);
			ActivationError      . SetActive(false);
			ActivationOffline    . SetActive(false);
		}
		
		//Dialog box for initial activation only shows the former activation box.
		public void ActivationDialogStart()
		{
			ActivationDialog     . SetActive(true);
			ActivationActivate   . SetActive(true);
			ActivationError      . SetActive(false);
			ActivationOffline    . SetActive(true);
		}
		
		//Dialog box for initial activation only shows the former activation box.
		public void ActivationPromptStart()
		{
			ActivationDialog     . SetActive(true);
			ActivationPrompt     . SetActive(false);
			ActivationActivate   . SetActive(true);
			ActivationError      . SetActive(false);
			ActivationOffline    . SetActive(true);
		}
			
		public static Activation Instance
		{
	       	get { return instance; }
		}
	
		//Flag to call the activation dialog in Update().
		bool mEnableActivationDialog = false;
	
		public void Update()
		{
			if(mEnableActivationDialog == true)
	        {
				ActivationDialogStart();
			  mEnableActivationDialog = false;
			}
		}
		
		//---------------------------------------------------------------------------
		//Section: Scanner Activation Functions to
		//These are all functions used by the Activation UI and SetActivationCheck class 
		//to determine if the Scanner is activated for use.
		//---------------------------------------------------------------------------
		
		//Button Click Function for the 'Save' button in the Activation UI.
		//Used for custermers who have a valid activation code.
	    public void CheckActivation()
		{		
			SerialRequredError   . SetActive(false);
			ActivationError      . SetActive(false);
			
		    string aCode = ActivationField.value;
			
			if(aCode ==  string.Empty)
			{
				scanApplication.SetActivationCheck(false); //Incorrect or missing Activation or License code
				ActivationError      . SetActive(true);
				ActivationOffline    . SetActive(false);
			}
			else
			{
				ActivationError      . SetActive(false);
				ActivationOffline    . SetActive(true);
				
				print("run activation" );
				print( SerialKey );
		//Check the scanner serial number and Activation Code.
				var Passed = Activate(SerialKey,aCode);
				if(Passed)
				{
					print( "Write License Text File: " + ActivationFile);
		//Saving a text file without encryption is not preferred but not security is breached at this time. Should this be reversed in the future a more secure file format should be used.
					string sFinalString;
					sFinalString = SerialNumberField.text + ":" + aCode;
					File.WriteAllText(ActivationFile, sFinalString);
					
		//Allow the scanner to function like it is activated.			
					ActivationDialogClose();
					scanApplication.SetAppBranding("3DS");
					scanApplication.SetActivationCheck(true);				
			 		ActivationOffline    . SetActive(true);
				} else 
				{
					scanApplication.SetActivationCheck(false);
			 		ActivationError      . SetActive(true);
				}
			 }
		}
		
		//Button Click for the 'User Guide' button in the UI.
		public void OnShowUserGuide()
		{
			if( scanApplication.GetProductName() == "F250" )
			{
				ShowPDFProc(Application.dataPath+"/StreamingAssets/Sense2_HF1_UserGuide");
			}
			else
			{
				ShowPDFProc(Application.dataPath+"/StreamingAssets/Sense2_HF1_UserGuide");
			}
		}
		
	  void ShowPDF( string pdfPathBase )
	  {
		  string fullPath = pdfPathBase + ".pdf";
		
			if(scanApplication != null)
			{
				fullPath = pdfPathBase + "_" + scanApplication.senseInfo.applicationInfo.language + ".pdf";
				if( File.Exists( fullPath ) == false ){
					fullPath = pdfPathBase + ".pdf";
				}
			}
	   		Application.OpenURL( fullPath );
		}	
		
		void ShowPDFProc( string pdfPathBase )
		{
		  string fullPath = pdfPathBase + ".pdf";
		 	if(scanApplication != null)
			{
				fullPath = pdfPathBase + "_" + scanApplication.senseInfo.applicationInfo.language + ".pdf";
				if( File.Exists( fullPath ) == false ){
					fullPath = pdfPathBase + ".pdf";
				}
			}
			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo = new System.Diagnostics.ProcessStartInfo("AcroRd32.exe");
			process.StartInfo.Arguments = string.Format("/A page={0}=OpenActions /n \"{1}\"",7, fullPath.Replace("\"", string.Empty));
			process.Start();     
		}
		
		
		//Method for launching the web browser.
		//Directs the user to get a license code for the scanner serial number.
		public void LaunchActivationBrowser()
		{
			SerialRequredError   . SetActive(false);
			
		    string aSerialNumber = SerialNumberField.text;
			
			if(aSerialNumber == string.Empty)
			{
			 		SerialRequredError      . SetActive(true);
			}
			else
			{
				Application.OpenURL("http://api.activation.example/v1/sense/activate.redirect/" + aSerialNumber);
				SerialRequredError      . SetActive(false);
				ActivationPromptStart();
			}
		}
		
		//Activation Helper function for users who already have a code.
		//Shows the activation prompt once a serial number is present.
		public void AlreadyHaveCode()
		{
			
			SerialRequredError   . SetActive(false);
			
		    string aSerialNumber = SerialNumberField.text;	
			
			if(aSerialNumber == string.Empty)
			{
  				  SerialRequredError   . SetActive(true);				
			}
			else
			{
		  		  SerialRequredError   . SetActive(false);
				  ActivationPromptStart();
			}
		}
		
		//This function is used when setting a file path with the serial number so end users can't easily guess the serial number.
		public string Md5Sum(string strToEncrypt)
		{
			System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
			byte[] bytes = ue.GetBytes(strToEncrypt);
			
			// hash bytes
			System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] hashBytes = md5.ComputeHash(bytes);
			
			// Convert the hashed bytes back to a string (base 16)
			string hashString = "";
			
			for (int i = 0; i < hashBytes.Length; i++)
			{
				hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}
			
			return hashString.PadLeft(32, '0');
		}
		
		/*------------------------------------------------------------------
 		* Section: Calculations and Activation against file and scanner serial numbers break activation
 		*------------------------------------------------------------------*/
		
		void Awake()
		{	
			//if an instance exists and it isn't this	
			if (instance != null && instance != this) {
				DestroyObject(gameObject);
			    return;
			} 
			else if(instance != null){
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		
		public void initSettings()
		{
			if(bInitialized == true)
				return;
			
			bInitialized = true;
		}
		
		// Interleaves the serial number with a salt word, padding with 'X' once the salt runs out.
		// **This is NOT SECURE AND SHOULD NOT BE RELIED UPON IN ANY WAY**
		private string interleave(string src, string salt_word)
		{
		    var len = src.Length;                         // src_length
		    var size = len * 2;                                 // output_size
		    var fence = salt_word.Length;                       // salt_length
		    var rtn_chrs = new char[size];                       // output buffer
		    for (int index = 0; index < len; ++index) {
		        int k = index * 2;
		        rtn_chrs[k] = src[index];
		        rtn_chrs[k + 1] = index < fence ? salt_word[index] : 'X';
		    }
		    return new string(rtn_chrs);    // convert output buffer to string
		}

		// Runs the salted serial number through DJB2 and keeps the last 4 digits of the hash.
		// Not the best, but it works and should not be relied upon to derive either license codes or serial numbers.
		private string SomeFunc( string num )
		{	
			var str = interleave( num, "elneTro");
		    var hashCode = 5381;
		    var strChars = str.ToCharArray();
		    for (int i = 0, nChars = strChars.Length; i < nChars; ++i)
		    {
		        var c = strChars[i];
		         hashCode = ((hashCode << 5) + hashCode) + c;
		    }

   	
		    //get the last 4chars of the hash.
		    string strHash = hashCode.ToString();
			var strLen = strHash.Length-4;
		    string retVal = strHash.Substring(strLen);
			return retVal;
		}
	
		// Entry point for all hash functions.
		// WARNING: This function is nowhere near a secure way to validate anything.
		public bool Activate(string SerialNumber, string Code)
		{
			string hashCode = Code;
			
			//Check the file string against a generated serial number.
			string thisCode = SomeFunc(SerialNumber);

			//Hard Coded skeleton key for demos and repair shops.
			if (Code == SKELETON_KEY) {
				hashCode = thisCode;
			}
			
			if((hashCode != thisCode))
			{
				return false;
			}
			return true;
		}
	}
}

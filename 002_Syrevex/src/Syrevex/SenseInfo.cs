/*
 * Keeps application state and scanner settings in two nested plain-data objects and persists them
 * as an XML file whose SenseConfiguration root holds an Application section and a Settings
 * section. The constructor fills in defaults. ReadXML loads the file if it exists and parses it
 * over the current values. WriteXML builds a new document from every field and saves it to the
 * given path. Booleans are stored as Yes/No, or Show/Hide for the two display flags, and numbers
 * as decimal text, so reader and writer must agree on element names and tokens. While parsing,
 * resolution values above 4 are remapped to small indices.
 */
using UnityEngine;
using System.IO;
using System.Xml;

namespace Syrevex
{
	/// <summary>
	/// Callers read and change applicationInfo and settingsInfo in place; each ReadXML writes over
	/// them, and WriteXML serializes whatever they hold at that moment.
	/// </summary>
	public class SenseInfo
	{
		/*** XML Parameter ***/
		private XmlDocument xmlDoc;
		private string path;
		private string fileInfo;
		private TextAsset textXml;
		
		/*** Local variable ***/
		public ApplicationInfo applicationInfo;
		public SettingsInfo settingsInfo;

		/*************************
		*	Constructor
		**************************/
		public SenseInfo()
		{
			/*** Intialized two classes ***/
			applicationInfo = new ApplicationInfo();
			settingsInfo = new SettingsInfo();

			/*** Set Default Value ***/
			applicationInfo.language = Utilities.GetValidLanguage(Application.systemLanguage.ToString());
			applicationInfo.firstRun = true; 
			applicationInfo.showIntroVideo = true;
			// These defaults are repeated in parseXml's branch for a missing Settings node and in
			// each per-element fallback there, so changing one default means changing it in all of
			// those places.
			settingsInfo.resolution = 2;
			settingsInfo.targetRing = true;
			settingsInfo.objectRecognition = true;
			settingsInfo.displayStyle = 0;
			settingsInfo.displayTextures = true;
			settingsInfo.brightnessCorrection = true;
			settingsInfo.colorScanFill = false;
			settingsInfo.target = 0;
			settingsInfo.objectSize = 1;
			settingsInfo.trackAssist = false;
			settingsInfo.promptForImageCapture = true;	
			settingsInfo.showHelpCenter = true;
			settingsInfo.portraitF200 = false;			
			settingsInfo.showCountdownTimerF200 = false;
			settingsInfo.countdownTimeF200 = 5;
			settingsInfo.portraitR200 = false;			
			settingsInfo.showCountdownTimerR200 = false;
			settingsInfo.countdownTimeR200 = 5;
			settingsInfo.portraitF250 = true;			
			settingsInfo.showCountdownTimerF250 = true;
			settingsInfo.countdownTimeF250 = 5;
			settingsInfo.portraitPrimeSense = true;		
			settingsInfo.showCountdownTimerPrimeSense = true;
			settingsInfo.countdownTimePrimeSense = 5;
			settingsInfo.advancedTracking = false;
			settingsInfo.previousActivation = false;
			settingsInfo.user_email = string.Empty;
			settingsInfo.user_api_token = string.Empty;
			settingsInfo.user_api_valid = false;
		}

		/*************************
		*	Functions
		**************************/
		//Load the XML file from the given path if it exists
		void loadXMLFromAssest(string filePath)
		{
			// A fresh document is created on every call, so when the file is missing, parseXml
			// sees an empty document rather than nodes left over from an earlier read.
			xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			// With no file, the document has no nodes, every SelectSingleNode in parseXml returns
			// null, and the default branches apply.
			if (File.Exists(filePath))
			{
				// Malformed XML makes LoadXml throw an XmlException that leaves ReadXML before
				// parseXml runs, so the info objects keep their previous values.
				xmlDoc.LoadXml(File.ReadAllText(filePath));
			}
		}

		//Parsing Data from XML file.
		void parseXml()
		{
			//Select Application node from XML file
			XmlNode node = xmlDoc.SelectSingleNode("/SenseConfiguration/Application");

			// If Application exists, its Language, FirstRun and ShowIntroVideo children are read
			// without null checks, so those three must be present; only LastScanTip is optional.
			if (node != null)
			{
				//Store language code into the local variable.
				applicationInfo.language = node.SelectSingleNode("Language").InnerText;

				//Set firstRun variable depend on status of the XML.
				string firstRun = node.SelectSingleNode("FirstRun").InnerText;
				// The comparison is exact and case-sensitive: "Yes" gives true, while "yes", "No"
				// or empty text give false.
				applicationInfo.firstRun = (firstRun == "Yes")? true : false;

				//Set showIntroVideo variable depend on status of the XML.
				string introVideo = node.SelectSingleNode("ShowIntroVideo").InnerText;
				applicationInfo.showIntroVideo = (introVideo == "Yes")? true : false;

				//Store Last Scanning Tip
				if(node.SelectSingleNode("LastScanTip") != null)
				{
					string lastScanTip = node.SelectSingleNode("LastScanTip").InnerText;
					// Convert.ToInt16 throws FormatException for empty or non-numeric text and
					// OverflowException outside -32768..32767. The short result is widened into
					// the int field.
					applicationInfo.lastScanTip = System.Convert.ToInt16(lastScanTip);
				}
				else
				{
					// An Application section written without LastScanTip resets the tip index to 0
					// instead of keeping the in-memory value.
					applicationInfo.lastScanTip = 0;
				}
			}
			else
			{
				// Without an Application section, all four application fields go back to their
				// defaults, matching the constructor.
				applicationInfo.language = Utilities.GetValidLanguage(Application.systemLanguage.ToString());
				applicationInfo.firstRun = true;
				applicationInfo.showIntroVideo = true;
				applicationInfo.lastScanTip = 0;
			}

			//Select Settings node from XML file
			XmlNode settingsNode = xmlDoc.SelectSingleNode("/SenseConfiguration/Settings");

			//Store the scanning setup configuration if it exists
			if (settingsNode != null)
			{
				//Store the resolution into local variable.
				string resolution = settingsNode.SelectSingleNode("Resolution").InnerText;
				// Resolution, TargetRing, ObjectRecognition and DisplayStyle are read without null
				// checks, so a Settings node must contain them. The parsed number is remapped at
				// once so the field holds an index.
				settingsInfo.resolution = System.Convert.ToInt16(resolution);				
				RemapResolution();		//remap resolution for 3.8.0 UI to the list of 1.x UI options to preserve user settings

				string tRing = settingsNode.SelectSingleNode("TargetRing").InnerText;
				// Only the exact text "Show" enables the ring; "Hide" and any other text disable
				// it.
				settingsInfo.targetRing = (tRing == "Show")? true : false;

				string oRecog = settingsNode.SelectSingleNode("ObjectRecognition").InnerText;
				settingsInfo.objectRecognition = (oRecog == "Show")? true : false;

				string dStyle = settingsNode.SelectSingleNode("DisplayStyle").InnerText;
				settingsInfo.displayStyle = System.Convert.ToInt16(dStyle);
				
				if(settingsNode.SelectSingleNode("DisplayTextures") != null)
				{
					string dTextures = settingsNode.SelectSingleNode("DisplayTextures").InnerText;
					// This test is inverted compared with the others: only the exact text "No"
					// turns textures off, so empty or unexpected text leaves them on.
					settingsInfo.displayTextures = (dTextures == "No")? false : true;
				}
				else
				{
					settingsInfo.displayTextures = true;
				}

				// From here on, each optional element follows the same pattern: parse it if
				// present, otherwise reset the field to its constructor default. A file lacking
				// newer elements therefore still loads with defaults.
				if(settingsNode.SelectSingleNode("TrackAssist") != null)
				{
					string tAssist = settingsNode.SelectSingleNode("TrackAssist").InnerText;
					settingsInfo.trackAssist = (tAssist == "Yes")? true : false;
				}
				else
				{
					settingsInfo.trackAssist = false;
				}
				
				if(settingsNode.SelectSingleNode("BrightnessCorrection") != null)
				{
					string bCorrection = settingsNode.SelectSingleNode("BrightnessCorrection").InnerText;
					settingsInfo.brightnessCorrection = (bCorrection == "Yes")? true : false;
				}
				else
				{
					settingsInfo.brightnessCorrection = true;
				}

				if(settingsNode.SelectSingleNode("ColorScanFill") != null)
				{
					string cScanFill = settingsNode.SelectSingleNode("ColorScanFill").InnerText;
					settingsInfo.colorScanFill = (cScanFill == "Yes")? true : false;
				}
				else
				{
					settingsInfo.colorScanFill = false;
				}
				
				// Target has no fallback branch. A missing element keeps the field's current
				// value: 0 from the constructor, or whatever an earlier read or a caller set.
				// ObjectSize and PromptForImageCapture below behave the same way.
				if(settingsNode.SelectSingleNode("Target") != null)
				{
					string targetLimit = settingsNode.SelectSingleNode("Target").InnerText;
					settingsInfo.target = System.Convert.ToInt16(targetLimit);
				}
				
				// When the element is missing, objectSize stays at its current value (1 on a fresh
				// instance).
				if(settingsNode.SelectSingleNode("ObjectSize") != null)
				{
					string objectSize = settingsNode.SelectSingleNode("ObjectSize").InnerText;
					settingsInfo.objectSize = System.Convert.ToInt16(objectSize);
				}

				// When the element is missing, the flag is left unchanged (true on a fresh
				// instance).
				if(settingsNode.SelectSingleNode("PromptForImageCapture") != null)
				{
					string imageCapture = settingsNode.SelectSingleNode("PromptForImageCapture").InnerText;
					settingsInfo.promptForImageCapture = (imageCapture == "Yes")? true : false;
				}

				if(settingsNode.SelectSingleNode("PortraitScannerOrientationF200") != null)
				{
					string dPortraitF200 = settingsNode.SelectSingleNode("PortraitScannerOrientationF200").InnerText;
					settingsInfo.portraitF200 = (dPortraitF200 == "Yes")? true : false;
				}
				else
				{
					settingsInfo.portraitF200 = false;
				}

				if(settingsNode.SelectSingleNode("ShowCountdownTimerF200") != null)
				{
					string cTimerF200 = settingsNode.SelectSingleNode("ShowCountdownTimerF200").InnerText;
					settingsInfo.showCountdownTimerF200 = (cTimerF200 == "Yes")? true : false;
				}
				else
				{
					settingsInfo.showCountdownTimerF200 = false;
				}

				if(settingsNode.SelectSingleNode("CountdownTimeF200") != null)
				{
					string rCountDownTimeF200 = settingsNode.SelectSingleNode("CountdownTimeF200").InnerText;
					// Countdown values are taken as parsed, with no range check, so 0 or negative
					// numbers are stored as given.
					settingsInfo.countdownTimeF200 = System.Convert.ToInt16(rCountDownTimeF200);
				}
				else
				{
					settingsInfo.countdownTimeF200 = 5;
				}
				
				if(settingsNode.SelectSingleNode("PortraitScannerOrientationR200") != null)
				{
					string dPortraitR200 = settingsNode.SelectSingleNode("PortraitScannerOrientationR200").InnerText;
					settingsInfo.portraitR200 = (dPortraitR200 == "Yes")? true : false;
				}
				else
				{
					settingsInfo.portraitR200 = false;
				}

				if(settingsNode.SelectSingleNode("ShowCountdownTimerR200") != null)
				{
					string cTimerR200 = settingsNode.SelectSingleNode("ShowCountdownTimerR200").InnerText;
					settingsInfo.showCountdownTimerR200 = (cTimerR200 == "Yes")? true : false;
				}
				else
				{
					settingsInfo.showCountdownTimerR200 = false;
				}

				if(settingsNode.SelectSingleNode("CountdownTimeR200") != null)
				{
					string rCountDownTimeR200 = settingsNode.SelectSingleNode("CountdownTimeR200").InnerText;
					settingsInfo.countdownTimeR200 = System.Convert.ToInt16(rCountDownTimeR200);
				}
				else
				{
					settingsInfo.countdownTimeR200 = 5;
				}

				// The F250 and PrimeSense groups fall back to true for orientation and timer
				// display, unlike the F200 and R200 groups, which fall back to false.
				if(settingsNode.SelectSingleNode("PortraitScannerOrientationF250") != null)
				{
					string dPortraitF250 = settingsNode.SelectSingleNode("PortraitScannerOrientationF250").InnerText;
					settingsInfo.portraitF250 = (dPortraitF250 == "Yes")? true : false;
				}
				else
				{
					settingsInfo.portraitF250 = true;
				}

				if(settingsNode.SelectSingleNode("ShowCountdownTimerF250") != null)
				{
					string cTimerF250 = settingsNode.SelectSingleNode("ShowCountdownTimerF250").InnerText;
					settingsInfo.showCountdownTimerF250 = (cTimerF250 == "Yes")? true : false;
				}
				else
				{
					settingsInfo.showCountdownTimerF250 = true;
				}

				if(settingsNode.SelectSingleNode("CountdownTimeF250") != null)
				{
					string rCountDownTimeF250 = settingsNode.SelectSingleNode("CountdownTimeF250").InnerText;
					settingsInfo.countdownTimeF250 = System.Convert.ToInt16(rCountDownTimeF250);
				}
				else
				{
					settingsInfo.countdownTimeF250 = 5;
				}

				if(settingsNode.SelectSingleNode("PortraitScannerOrientationPrimeSense") != null)
				{
					string dPortraitPrimeSense = settingsNode.SelectSingleNode("PortraitScannerOrientationPrimeSense").InnerText;
					settingsInfo.portraitPrimeSense = (dPortraitPrimeSense == "Yes")? true : false;
				}
				else
				{
					settingsInfo.portraitPrimeSense = true;
				}

				if(settingsNode.SelectSingleNode("ShowCountdownTimerPrimeSense") != null)
				{
					string cTimerPrimeSense = settingsNode.SelectSingleNode("ShowCountdownTimerPrimeSense").InnerText;
					settingsInfo.showCountdownTimerPrimeSense = (cTimerPrimeSense == "Yes")? true : false;
				}
				else
				{
					settingsInfo.showCountdownTimerPrimeSense = true;
				}

				if(settingsNode.SelectSingleNode("CountdownTimePrimeSense") != null)
				{
					string rCountDownTimePrimeSense = settingsNode.SelectSingleNode("CountdownTimePrimeSense").InnerText;
					settingsInfo.countdownTimePrimeSense = System.Convert.ToInt16(rCountDownTimePrimeSense);
				}
				else
				{
					settingsInfo.countdownTimePrimeSense = 5;
				}

				if(settingsNode.SelectSingleNode("ShowHelpCenter") != null)
				{
					string helpCenter = settingsNode.SelectSingleNode("ShowHelpCenter").InnerText;
					settingsInfo.showHelpCenter = (helpCenter == "Yes")? true : false;
				}
				else
				{
					settingsInfo.showHelpCenter = true;
				}

				if(settingsNode.SelectSingleNode("UseAdvancedTracking") != null)
				{
					string tracking = settingsNode.SelectSingleNode("UseAdvancedTracking").InnerText;
					settingsInfo.advancedTracking = (tracking == "Yes")? true : false;
				}
				else
				{
					settingsInfo.advancedTracking = false;
				}

				if(settingsNode.SelectSingleNode("PreviousActivation") != null)
				{
					string activation = settingsNode.SelectSingleNode("PreviousActivation").InnerText;
					settingsInfo.previousActivation = (activation == "Yes")? true : false;
				}
				else
				{
					settingsInfo.previousActivation = false;
				}

				if(settingsNode.SelectSingleNode("UserEMail") != null)
				{
					string email = settingsNode.SelectSingleNode("UserEMail").InnerText;
					// The text is stored as is; an empty element yields an empty string, the same
					// as a missing one.
					settingsInfo.user_email = email;
				}
				else
				{
					settingsInfo.user_email = string.Empty;
				}

				if(settingsNode.SelectSingleNode("APIToken") != null)
				{
					string token = settingsNode.SelectSingleNode("APIToken").InnerText;
					// The token is read back as plain element text, exactly as WriteXML wrote it.
					settingsInfo.user_api_token = token;
				}
				else
				{
					settingsInfo.user_api_token = string.Empty;
				}

				if(settingsNode.SelectSingleNode("UserAPI") != null)
				{
					string api = settingsNode.SelectSingleNode("UserAPI").InnerText;
					settingsInfo.user_api_valid = (api == "Yes")? true : false;
				}
				else
				{
					settingsInfo.user_api_valid = false;
				}
			}
			else
			{
				// Without a Settings section, every setting is reset, including Target, ObjectSize
				// and PromptForImageCapture, which the present-section branch leaves unchanged
				// when their elements are missing.
				settingsInfo.resolution = 2;
				settingsInfo.targetRing = true;
				settingsInfo.objectRecognition = true;
				settingsInfo.displayStyle = 0;
				settingsInfo.displayTextures = true;
				settingsInfo.brightnessCorrection = true;
				settingsInfo.colorScanFill = false;
				settingsInfo.target = 0;
				settingsInfo.objectSize = 1;
				settingsInfo.trackAssist = false;
				settingsInfo.promptForImageCapture = true;	
				settingsInfo.showHelpCenter = true;
				settingsInfo.portraitF200 = false;			
				settingsInfo.showCountdownTimerF200 = false;
				settingsInfo.countdownTimeF200 = 5;
				settingsInfo.portraitR200 = false;			
				settingsInfo.showCountdownTimerR200 = false;
				settingsInfo.countdownTimeR200 = 5;
				settingsInfo.portraitF250 = true;			
				settingsInfo.showCountdownTimerF250 = true;
				settingsInfo.countdownTimeF250 = 5;
				settingsInfo.portraitPrimeSense = true;		
				settingsInfo.showCountdownTimerPrimeSense = true;
				settingsInfo.countdownTimePrimeSense = 5;
				settingsInfo.advancedTracking = false;
				settingsInfo.previousActivation = false;
				settingsInfo.user_email = string.Empty;
				settingsInfo.user_api_token = string.Empty;
				settingsInfo.user_api_valid = false;	
			}
		}

		//remap the resolution with only the options in the list of 1.x UI options
		public void RemapResolution()
		{
			// Values from 0 to 4, and negative values, pass through unchanged; only larger numbers
			// go to the switch.
			if(settingsInfo.resolution > 4)
			{
				switch(settingsInfo.resolution)
				{
					// Example: a stored 384 matches the second case and becomes index 1; 512
					// becomes 2.
					case 256 : settingsInfo.resolution = 0; break;
					case 384 : settingsInfo.resolution = 1; break;
					case 512 : settingsInfo.resolution = 2; break;
					case 768 : settingsInfo.resolution = 3; break;
					// Any other value above 4, such as 1024 or 640, falls back to index 0.
					default  : settingsInfo.resolution = 0; break;
				}
			}
		}

		public void ReadXML(string filePath)
		{
			// Loading must come first because parseXml reads the xmlDoc field that
			// loadXMLFromAssest replaces. Since both are private, this pair is the only route in.
			loadXMLFromAssest(filePath);
			parseXml();
		}

		public void WriteXML(string filePath)
		{
			//Create a XML
			XmlDocument xmlDoc = new XmlDocument();

			// Add the xml declaration section
		    XmlNode xmlnode  = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
		    // The declaration is appended before the root element so it becomes the document's
		    // first child, as XML requires.
		    xmlDoc.AppendChild(xmlnode);

		    //Add the root node
		    XmlNode root = xmlDoc.CreateElement("SenseConfiguration");
		   	// The root name must match the "/SenseConfiguration/..." paths parseXml queries, or a
		   	// saved file reads back as defaults.
		   	xmlDoc.AppendChild(root);

		    //Create a application node to store child nodes.
		    XmlNode application = xmlDoc.CreateElement("Application");
		  		    
		    //Create the child nodes
		    XmlNode language = xmlDoc.CreateElement("Language");
		    // The language code is written verbatim and read back without validation.
		    language.InnerText = applicationInfo.language;
		    application.AppendChild(language);
		 
		    XmlNode firstRun = xmlDoc.CreateElement("FirstRun");
		    // Yes/No here are the exact tokens parseXml tests for, so booleans round-trip.
		    firstRun.InnerText = (applicationInfo.firstRun)? "Yes" : "No";
		    application.AppendChild(firstRun);

		    XmlNode showVideo = xmlDoc.CreateElement("ShowIntroVideo");
		    showVideo.InnerText = (applicationInfo.showIntroVideo)? "Yes" : "No";
		    application.AppendChild(showVideo);

		    XmlNode lastScanTip = xmlDoc.CreateElement("LastScanTip");
		    // Written in decimal but read back with ToInt16, so only values in short range can be
		    // reloaded.
		    lastScanTip.InnerText = System.Convert.ToString(applicationInfo.lastScanTip);
		    application.AppendChild(lastScanTip);		    

		    //Add the new node to the document root node
		    root.AppendChild(application);
		    
		    //Create a settings node to store child nodes.
		    XmlNode settings = xmlDoc.CreateElement("Settings");
		  		    
		    //Create the child nodes
		    XmlNode resolution = xmlDoc.CreateElement("Resolution");
		    // By now the value is normally an index from RemapResolution, so it round-trips
		    // without being remapped again.
		    resolution.InnerText = System.Convert.ToString(settingsInfo.resolution);
		    settings.AppendChild(resolution);
		 
		    XmlNode targetRing = xmlDoc.CreateElement("TargetRing");
		    // Show/Hide pairs with the "Show" test in parseXml.
		    targetRing.InnerText = (settingsInfo.targetRing)? "Show" : "Hide";
		    settings.AppendChild(targetRing);

		    XmlNode objRec = xmlDoc.CreateElement("ObjectRecognition");
		    objRec.InnerText = (settingsInfo.objectRecognition)? "Show" : "Hide";
		    settings.AppendChild(objRec);

		    XmlNode dStyle = xmlDoc.CreateElement("DisplayStyle");
		    dStyle.InnerText = System.Convert.ToString(settingsInfo.displayStyle);
		    settings.AppendChild(dStyle);

		    XmlNode dTextures = xmlDoc.CreateElement("DisplayTextures");
		    // Written as Yes/No, while the reader only checks for "No"; both forms read back
		    // correctly.
		    dTextures.InnerText = (settingsInfo.displayTextures)? "Yes" : "No";
		    settings.AppendChild(dTextures);

		    XmlNode bCorrection = xmlDoc.CreateElement("BrightnessCorrection");
		    bCorrection.InnerText = (settingsInfo.brightnessCorrection)? "Yes" : "No";
		    settings.AppendChild(bCorrection);

		    XmlNode cScanFill = xmlDoc.CreateElement("ColorScanFill");
		    cScanFill.InnerText = (settingsInfo.colorScanFill)? "Yes" : "No";
		    settings.AppendChild(cScanFill);

		    XmlNode targetLimit = xmlDoc.CreateElement("Target");
		    // Target is written every time, so after any save the reader's no-fallback branch for
		    // it does not come into play.
		    targetLimit.InnerText = System.Convert.ToString(settingsInfo.target);
		    settings.AppendChild(targetLimit);

		    XmlNode objSize = xmlDoc.CreateElement("ObjectSize");
		    objSize.InnerText = System.Convert.ToString(settingsInfo.objectSize);
		    settings.AppendChild(objSize);

		    XmlNode trackAssist = xmlDoc.CreateElement("TrackAssist");
		    trackAssist.InnerText = (settingsInfo.trackAssist)? "Yes" : "No";
		    settings.AppendChild(trackAssist);

		    XmlNode imageCapture = xmlDoc.CreateElement("PromptForImageCapture");
		    imageCapture.InnerText = (settingsInfo.promptForImageCapture)? "Yes" : "No";
		    settings.AppendChild(imageCapture);
		    
		    XmlNode pSettingsF200 = xmlDoc.CreateElement("PortraitScannerOrientationF200");
		    // Orientation, timer flag and countdown are written in the same order for each scanner
		    // group; element order does not matter to the reader, which looks children up by name.
		    pSettingsF200.InnerText = (settingsInfo.portraitF200)? "Yes" : "No";
		    settings.AppendChild(pSettingsF200);

		    XmlNode cTimerF200 = xmlDoc.CreateElement("ShowCountdownTimerF200");
		    cTimerF200.InnerText = (settingsInfo.showCountdownTimerF200)? "Yes" : "No";
		    settings.AppendChild(cTimerF200);

		    XmlNode cTimeF200 = xmlDoc.CreateElement("CountdownTimeF200");
		    cTimeF200.InnerText = System.Convert.ToString(settingsInfo.countdownTimeF200);
		    settings.AppendChild(cTimeF200);
		    
		    XmlNode pSettingsR200 = xmlDoc.CreateElement("PortraitScannerOrientationR200");
		    pSettingsR200.InnerText = (settingsInfo.portraitR200)? "Yes" : "No";
		    settings.AppendChild(pSettingsR200);

		    XmlNode cTimerR200 = xmlDoc.CreateElement("ShowCountdownTimerR200");
		    cTimerR200.InnerText = (settingsInfo.showCountdownTimerR200)? "Yes" : "No";
		    settings.AppendChild(cTimerR200);

		    XmlNode cTimeR200 = xmlDoc.CreateElement("CountdownTimeR200");
		    cTimeR200.InnerText = System.Convert.ToString(settingsInfo.countdownTimeR200);
		    settings.AppendChild(cTimeR200);

		    XmlNode pSettingsF250 = xmlDoc.CreateElement("PortraitScannerOrientationF250");
		    pSettingsF250.InnerText = (settingsInfo.portraitF250)? "Yes" : "No";
		    settings.AppendChild(pSettingsF250);

		    XmlNode cTimerF250 = xmlDoc.CreateElement("ShowCountdownTimerF250");
		    cTimerF250.InnerText = (settingsInfo.showCountdownTimerF250)? "Yes" : "No";
		    settings.AppendChild(cTimerF250);

		    XmlNode cTimeF250 = xmlDoc.CreateElement("CountdownTimeF250");
		    cTimeF250.InnerText = System.Convert.ToString(settingsInfo.countdownTimeF250);
		    settings.AppendChild(cTimeF250);

		    XmlNode pSettingsPrimeSense = xmlDoc.CreateElement("PortraitScannerOrientationPrimeSense");
		    pSettingsPrimeSense.InnerText = (settingsInfo.portraitPrimeSense)? "Yes" : "No";
		    settings.AppendChild(pSettingsPrimeSense);

		    XmlNode cTimerPrimeSense = xmlDoc.CreateElement("ShowCountdownTimerPrimeSense");
		    cTimerPrimeSense.InnerText = (settingsInfo.showCountdownTimerPrimeSense)? "Yes" : "No";
		    settings.AppendChild(cTimerPrimeSense);

		    XmlNode cTimePrimeSense = xmlDoc.CreateElement("CountdownTimePrimeSense");
		    cTimePrimeSense.InnerText = System.Convert.ToString(settingsInfo.countdownTimePrimeSense);
		    settings.AppendChild(cTimePrimeSense);

		    XmlNode hCenter = xmlDoc.CreateElement("ShowHelpCenter");
		    hCenter.InnerText = (settingsInfo.showHelpCenter)? "Yes" : "No";
		    settings.AppendChild(hCenter);

		    XmlNode advancedTracking = xmlDoc.CreateElement("UseAdvancedTracking");
		    advancedTracking.InnerText = (settingsInfo.advancedTracking)? "Yes" : "No";
		    settings.AppendChild(advancedTracking);

		    XmlNode wasActivated = xmlDoc.CreateElement("PreviousActivation");
		    wasActivated.InnerText = (settingsInfo.previousActivation)? "Yes" : "No";
		    settings.AppendChild(wasActivated);

		    XmlNode user_email = xmlDoc.CreateElement("UserEMail");
		    // Text is set through InnerText, so characters such as & or < in the email are escaped
		    // in the saved markup.
		    user_email.InnerText = settingsInfo.user_email;
		    settings.AppendChild(user_email);

		    XmlNode api_token = xmlDoc.CreateElement("APIToken");
		    // The API token is saved as plain element text alongside the email.
		    api_token.InnerText = settingsInfo.user_api_token;
		    settings.AppendChild(api_token);

		    XmlNode api_valid = xmlDoc.CreateElement("UserAPI");
		    api_valid.InnerText = (settingsInfo.user_api_valid)? "Yes" : "No";
		    settings.AppendChild(api_valid);

		    //Add the new node to the document root node
		    root.AppendChild(settings);

			// Save writes the whole document to the path, replacing any existing file. It throws
			// if the directory does not exist or cannot be written.
			xmlDoc.Save(filePath);
		}

		/*************************
		*	Application Info
		**************************/
		public class ApplicationInfo
		{
			/// <summary>
			/// Language code as read from the file or derived from the system language.
			/// </summary>
			public string language;	
			public bool firstRun;
			public bool showIntroVideo;
			/// <summary>
			/// Index of the last scanning tip. It is persisted as decimal text and reloaded through
			/// a 16-bit parse.
			/// </summary>
			public int lastScanTip;
		}

		/*************************
		*	Settings Info
		**************************/
		public class SettingsInfo
		{
			/// <summary>
			/// After parsing this holds an index: 0–3 from remapping, or 0–4 when the stored value
			/// was already small.
			/// </summary>
			public int resolution;
			public bool targetRing;
			public bool objectRecognition;
			/// <summary>
			/// Numeric style code copied straight from the file with no range check.
			/// </summary>
			public int displayStyle;
			public bool displayTextures;
			public bool brightnessCorrection;
			public bool colorScanFill;
			/// <summary>
			/// Integer setting parsed with ToInt16; a missing element leaves it unchanged.
			/// </summary>
			public int target;
			public int objectSize;
			public bool trackAssist;
			public bool promptForImageCapture;
			public bool showHelpCenter;
			public bool portraitF200;
			public bool showCountdownTimerF200;
			/// <summary>
			/// The countdown defaults to 5 for every scanner type; values are stored and written
			/// unchanged.
			/// </summary>
			public int countdownTimeF200;
			public bool portraitR200;
			public bool showCountdownTimerR200;
			public int countdownTimeR200;
			public bool portraitF250;
			public bool showCountdownTimerF250;
			public int countdownTimeF250;
			public bool portraitPrimeSense;
			public bool showCountdownTimerPrimeSense;
			public int countdownTimePrimeSense;
			public bool advancedTracking;
			/// <summary>
			/// Persisted as Yes/No under PreviousActivation and false unless the file says exactly
			/// "Yes".
			/// </summary>
			public bool previousActivation;
			public string user_email;
			/// <summary>
			/// Token text stored exactly as it appears in the XML.
			/// </summary>
			public string user_api_token;
			/// <summary>
			/// Written as Yes/No under the UserAPI element.
			/// </summary>
			public bool user_api_valid;
		}
	}
}

using UnityEngine;
using Syrevex;
using UnitySense;

namespace UnitySense
{
	public class HelpMenuView : MonoBehaviour {

		private ScanApplication scanApplication;
		
		public GameObject aboutDialog;
		public AboutDialogView aboutDialogView;
		public GameObject  languageSelectorDialog;
		public GameObject helpCenterDialog;
		public GameObject playVideoButton;
		public GameObject trackAssistButton;
		public UIWidget trackAssistWidget;
		public UIWidget helpMenuWidget;
		
		public void SetApplication (ScanApplication app) 
		{
			scanApplication = app;
			aboutDialogView.SetApplication(scanApplication);
		}
		
		void OnEnable() {		
			InitControls();
		}
		
		public void InitControls()
		{
			if (scanApplication.GetProductName() == "R200")
			{
				playVideoButton.SetActive(true);
				helpMenuWidget.bottomAnchor.absolute = -485;
				trackAssistWidget.bottomAnchor.absolute = -393;
				trackAssistWidget.topAnchor.absolute = -351;
			}
			else if (scanApplication.GetProductName() == "F200")
			{
				playVideoButton.SetActive(false);
				helpMenuWidget.bottomAnchor.absolute = -440;
				trackAssistWidget.bottomAnchor.absolute = -351;
				trackAssistWidget.topAnchor.absolute = -310;
			}
			else if (scanApplication.GetProductName() == "F250" || scanApplication.GetProductName() == "PRIMESENSE")
			{
				playVideoButton.SetActive(true);
				helpMenuWidget.bottomAnchor.absolute = -485;
				trackAssistWidget.bottomAnchor.absolute = -393;
				trackAssistWidget.topAnchor.absolute = -351;
			}
			else
			{
				//default no change to widget settings should be ok
			}
		}
		
		public void OnShowAbout()
		{
			aboutDialog.SetActive(true);
			transform.gameObject.SetActive(false);
		}
		
		public void OnShowLanguageSelector()
		{
			languageSelectorDialog.SetActive(true);
			transform.gameObject.SetActive(false);
		}
		
		public void OnShowHelpCenter()
		{
			helpCenterDialog.SetActive(true);
			transform.gameObject.SetActive(false);
		}
		
		public void OnShowTrackAssist()
		{
			ShowPDF(Application.dataPath + "/StreamingAssets/Sense_TrackAssist");
		}

		public void OnShowUserGuide()
		{
			if(scanApplication.GetProductName()=="F250" || scanApplication.GetProductName()=="PRIMESENSE")
			{
				//users going from F200 to F250 will be confused by the appearance of a 2.0
				//this is a temp fix until we get correct naming conventions
				ShowPDF(Application.dataPath + "/StreamingAssets/Sense2_HF1_UserGuide");
			}
			else
			{
				ShowPDF(Application.dataPath + "/StreamingAssets/Sense2_HF1_UserGuide");
			}
		}
		
		public void OnShowScanTipsGuide()
		{
			ShowPDF(Application.dataPath + "/StreamingAssets/elneTro_Sense_Best_Practices");
		}
		
		public void OnShowAcknowledgements()
		{
			string pdfPath = Application.dataPath + "/StreamingAssets/elneTro_Open_Source_Acknowledgements.pdf" ;
			
			//call the OS's default PDF viewer to show the file
			Application.OpenURL( pdfPath );	
		}
		
		private void ShowPDF( string pdfPathBase )
		{
			string pdfPath = pdfPathBase + ".pdf";
			
			if ( scanApplication != null )
			{
				pdfPath = pdfPathBase + "_" + scanApplication.senseInfo.applicationInfo.language + ".pdf";
				
				// Try to find localized PDF, go to default if not there
				if ( !System.IO.File.Exists(pdfPath) )
				{
					pdfPath = pdfPathBase + ".pdf";
				}
			}
			
			//call the OS's default PDF viewer to show the file
			Application.OpenURL( pdfPath );
		}
	}
}

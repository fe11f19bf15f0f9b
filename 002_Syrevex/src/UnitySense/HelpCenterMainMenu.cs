using UnityEngine;
using Syrevex;


namespace UnitySense
{
	public class HelpCenterMainMenu : MonoBehaviour {

		//The main panel
		//constructed as a group of children together in the inspector
		public GameObject scanningTipsPage;
		public GameObject userInterfacePage;
		
		public GameObject tutorialVideoPage;
		public VideoDialog videoDialogScript;
		
		public ApplicationView appView;
		public ToggleButton doNotShowAgainToggle;
		
		private ScanApplication scanApplication;
		
		// Use this for initialization
		void Start () {
			scanApplication = appView.GetScanApplication();
			doNotShowAgainToggle.SetLabelText("Don't show me again");
			doNotShowAgainToggle.SetCallbackToggleOn(  new ToggleButton.OnToggleOnEvent(OnDoNotShowAgainEnable) );
			doNotShowAgainToggle.SetCallbackToggleOff( new ToggleButton.OnToggleOffEvent(OnDoNotShowAgainDisable) );
			if (scanApplication.IsShowHelpCenterEnabled() == false)
			{
				doNotShowAgainToggle.SetToggleOn();
			}
			else
			{
				doNotShowAgainToggle.SetToggleOff();
			}
			
		}
		public void OnDisable()
		{
			
		}
		public void OnEnable()
		{
			scanApplication = appView.GetScanApplication();
			if ( scanApplication != null)
			{
				if (scanApplication.IsShowHelpCenterEnabled() == false)
				{
					doNotShowAgainToggle.SetToggleOn();
				}
				else
				{
					doNotShowAgainToggle.SetToggleOff();
				}
			
				scanApplication.ScanHide();
			}
		}
		
		public void OnDoNotShowAgainEnable()
		{
			scanApplication.ShowHelpCenterDisable();
		}
		public void OnDoNotShowAgainDisable()
		{
			scanApplication.ShowHelpCenterEnable();
		}
		
		public void OnShowScanningTips()
		{
			gameObject.SetActive(false);
			scanningTipsPage.SetActive(true);
		}
		
		public void OnShowUserInterfaceTutorial()
		{
			gameObject.SetActive(false);
			userInterfacePage.SetActive(true);
		}
		
		public void OnShowTutorialVideo()
		{
			tutorialVideoPage.SetActive(true);
			videoDialogScript.ShowVideo();
		}

		public void OnShowUserGuide()
		{
			if(scanApplication.GetProductName()=="F250")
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

		public void OnShowBestPractices()
		{
			ShowPDF(Application.dataPath + "/StreamingAssets/elneTro_Sense_Best_Practices");
		}
		
		public void OnShowAboutTrackAssist()
		{
			ShowPDF(Application.dataPath + "/StreamingAssets/Sense_TrackAssist");
		}
		
		public void onCloseHelpCenter()
		{
			gameObject.SetActive(false);
			//can also parameterize and bubble this up the set the appView
			if (appView != null)
			{
				appView.SetHelpCenterIsDone(true);
			}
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

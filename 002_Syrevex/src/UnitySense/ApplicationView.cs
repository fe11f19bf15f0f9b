/*
 * Runs the top-level screen flow of a scanning app. Awake builds one ScanApplication and hands it
 * to the mesh and scanner views; Start registers the gallery callbacks, shows a wait panel under
 * an IdleState and reads command-line switches. Update polls until install completes, calls
 * StartApp once, and from then on each frame steps scanApplication and the current APPState
 * object, which calls back into OpenScanner, OpenEditor and the dialog methods. Each toolbar
 * button is three sibling GameObjects with one active at a time. Quitting with unsaved changes
 * parks a coroutine until CloseSenseApplication releases it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CMDLine;
using Syrevex;

namespace UnitySense
{
    public class ApplicationView : MonoBehaviour
    {
        /// <summary>
        /// Names the main display that is up. OpenScanner and OpenEditor check it so a repeated
        /// call does not redo the switch, and INITIAL is set after a scan yields no mesh so the
        /// next OpenScanner call runs in full.
        /// </summary>
        private enum State
        {
            INITIAL,
            SCANNER,
            EDITOR,
        };
        
        /// <summary>
        /// ParseCommandLine sets FREEFORM when a non-empty output path is given, and
        /// IsRunningInFreeformMode checks only for that value.
        /// </summary>
        private enum CustomApplicationState
        {
            NORMAL,
            BELL,
            FREEFORM,
        };

		/// <summary>
		/// Each toolbar button is modeled as three GameObjects (normal, selected, disabled), and
		/// the Set methods turn on exactly one of them.
		/// </summary>
		private enum MultiButtonStates
		{
			NORMAL,
			SELECTED,
			DISABLED,
		};
		
        /// <summary>
        /// Holds the --output= value, and stays empty unless the command line supplied a non-empty
        /// path.
        /// </summary>
        private string commandArgFilePath = string.Empty;
        /// <summary>
        /// Kept between OnFileDeleteHandler and OnDeleteModelConfirm, so the file named when the
        /// dialog opened is the one that gets deleted.
        /// </summary>
        private string selectedFile = string.Empty;
		/// <summary>
		/// Reads the state back from whichever sibling is active, checked in the order normal,
		/// selected, disabled. If none is active the result is DISABLED, the same as an explicitly
		/// disabled button.
		/// </summary>
		private ApplicationView.MultiButtonStates GetGalleryButtonState()
		{
			if (galleryButton.activeSelf==true)
				return ApplicationView.MultiButtonStates.NORMAL;
			else if (galleryButtonSelected.activeSelf==true)
				return ApplicationView.MultiButtonStates.SELECTED;
			else if (galleryButtonDisabled.activeSelf==true)
				return ApplicationView.MultiButtonStates.DISABLED;
			
			return ApplicationView.MultiButtonStates.DISABLED;
		}

		/// <summary>
		/// Activates exactly one of the three gallery button objects and deactivates the other two.
		/// A value outside the three cases changes nothing.
		/// </summary>
		private void SetGalleryButtonState(ApplicationView.MultiButtonStates buttonState)
		{
			switch (buttonState)
			{
			case ApplicationView.MultiButtonStates.NORMAL:
				galleryButton.SetActive(true);
				galleryButtonSelected.SetActive(false);
				galleryButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.SELECTED:
				galleryButton.SetActive(false);
				galleryButtonSelected.SetActive(true);
				galleryButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.DISABLED:
				galleryButton.SetActive(false);
				galleryButtonSelected.SetActive(false);
				galleryButtonDisabled.SetActive(true);
				break;
			}
		}

		/// <summary>
		/// Same scheme as the gallery getter, for the account button. OnEnableAccountMenu relies on
		/// the DISABLED fallback.
		/// </summary>
		private ApplicationView.MultiButtonStates GetAccountButtonState()
		{
			if (accountButton.activeSelf==true)
				return ApplicationView.MultiButtonStates.NORMAL;
			else if (accountButtonSelected.activeSelf==true)
				return ApplicationView.MultiButtonStates.SELECTED;
			else if (accountButtonDisabled.activeSelf==true)
				return ApplicationView.MultiButtonStates.DISABLED;
			
			return ApplicationView.MultiButtonStates.DISABLED;
		}

		/// <summary>
		/// Same one-of-three switch as the gallery setter, for the account button objects.
		/// </summary>
		private void SetAccountButtonState(ApplicationView.MultiButtonStates buttonState)
		{
			switch (buttonState)
			{
			case ApplicationView.MultiButtonStates.NORMAL:
				accountButton.SetActive(true);
				accountButtonSelected.SetActive(false);
				accountButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.SELECTED:
				accountButton.SetActive(false);
				accountButtonSelected.SetActive(true);
				accountButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.DISABLED:
				accountButton.SetActive(false);
				accountButtonSelected.SetActive(false);
				accountButtonDisabled.SetActive(true);
				break;
			}
		}

		/// <summary>
		/// Same scheme as the gallery getter, for the help button.
		/// </summary>
		private ApplicationView.MultiButtonStates GetHelpButtonState()
		{
			if (helpButton.activeSelf==true)
				return ApplicationView.MultiButtonStates.NORMAL;
			else if (helpButtonSelected.activeSelf==true)
				return ApplicationView.MultiButtonStates.SELECTED;
			else if (helpButtonDisabled.activeSelf==true)
				return ApplicationView.MultiButtonStates.DISABLED;
			
			return ApplicationView.MultiButtonStates.DISABLED;
		}

		/// <summary>
		/// Same one-of-three switch, for the help button objects.
		/// </summary>
		private void SetHelpButtonState(ApplicationView.MultiButtonStates buttonState)
		{
			switch (buttonState)
			{
			case ApplicationView.MultiButtonStates.NORMAL:
				helpButton.SetActive(true);
				helpButtonSelected.SetActive(false);
				helpButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.SELECTED:
				helpButton.SetActive(false);
				helpButtonSelected.SetActive(true);
				helpButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.DISABLED:
				helpButton.SetActive(false);
				helpButtonSelected.SetActive(false);
				helpButtonDisabled.SetActive(true);
				break;
			}
		}

		/// <summary>
		/// Same scheme as the gallery getter, for the settings button.
		/// </summary>
		private ApplicationView.MultiButtonStates GetSettingsButtonState()
		{
			if (settingsButton.activeSelf==true)
				return ApplicationView.MultiButtonStates.NORMAL;
			else if (settingsButtonSelected.activeSelf==true)
				return ApplicationView.MultiButtonStates.SELECTED;
			else if (settingsButtonDisabled.activeSelf==true)
				return ApplicationView.MultiButtonStates.DISABLED;
			
			return ApplicationView.MultiButtonStates.DISABLED;
		}

		/// <summary>
		/// Same one-of-three switch, for the settings button objects.
		/// </summary>
		private void SetSettingsButtonState(ApplicationView.MultiButtonStates buttonState)
		{
			switch (buttonState)
			{
			case ApplicationView.MultiButtonStates.NORMAL:
				settingsButton.SetActive(true);
				settingsButtonSelected.SetActive(false);
				settingsButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.SELECTED:
				settingsButton.SetActive(false);
				settingsButtonSelected.SetActive(true);
				settingsButtonDisabled.SetActive(false);
				break;
			case ApplicationView.MultiButtonStates.DISABLED:
				settingsButton.SetActive(false);
				settingsButtonSelected.SetActive(false);
				settingsButtonDisabled.SetActive(true);
				break;
			}
		}

        /// <summary>
        /// Root object handed to the ScanApplication constructor in Awake.
        /// </summary>
        public GameObject uiRoot;

        /// <summary>
        /// Created once in Awake and passed to the mesh, scanner, settings, help, update,
        /// activation and intro-video views, so they all act on the same instance.
        /// </summary>
        private ScanApplication scanApplication;
        /// <summary>
        /// Latches true on the first frame IsInstallComplete reports true, so StartApp runs only
        /// once.
        /// </summary>
        private bool appIsInstalled;

        private State applicationState;
        private CustomApplicationState customApplicationState;
        /// <summary>
        /// Set by the --once switch and read back through IsFreeformRunOnceSet.
        /// </summary>
        private bool freeformRunOnce = false;

        /// <summary>
        /// Start replaces the inspector value if an object named MessageBar exists.
        /// NewMeshProcessedByScanner skips its error message while this is null.
        /// </summary>
        public ApplicationMsgBar msgBar;
        public GameObject galleryLayer;
        public GameObject scanTabLayer;
        public GalleryView galleryViewScript;
        public GameObject confirmDeleteDialogLayer;
        public UIButton settingsButtonScript;
        public UIButton helpButtonScript;
        
		public GameObject helpButton;
		public GameObject helpButtonSelected;
		public GameObject helpButtonDisabled;        
        public GameObject settingsButton;
		public GameObject settingsButtonSelected;
		public GameObject settingsButtonDisabled;
        public GameObject accountButton;
		public GameObject accountButtonSelected;
		public GameObject accountButtonDisabled;
        public GameObject galleryButton;
		public GameObject galleryButtonSelected;
		public GameObject galleryButtonDisabled;
        
        public GameObject saveDialogLayer;
        public GameObject confirmLoseChangesDialogLayer;
        public GameObject confirmOverwriteDialogLayer;
        public GameObject helpCenterWindow;
        public UIInput saveInputBox;
        public GameObject modalWaitPanel;
        public GameObject meshEditor;
        public MeshView meshView;
        public GameObject scanner;
        public ScannerView scannerView;
        public GameObject settingsMenu;
        public SettingsMenuView settingsMenuView;
        public GameObject helpMenu;
        public HelpMenuView helpMenuView;
        public GameObject accountMenu;
        public AccountMenuView accountMenuView;
        public GameObject closeButton;
        public IntroVideoDialogView introVideoDialogView;
        /// <summary>
        /// These three flags tell Update whether a click outside the menus should close them. Each
        /// Show, Hide and Disable method keeps its flag in step with the menu object's active
        /// state.
        /// </summary>
        private bool showingSettingsMenu = false;
        private bool showingHelpMenu = false;
        private bool showingAccountMenu = false;
        /// <summary>
        /// State object that Update advances once per frame through RunState. Methods here change
        /// the flow by assigning a new one, and DialogDismissed forwards cancels to it.
        /// </summary>
        public APPState currentState;
        public ConnectionDialogs connectionDialogsScript;
        public string [] localizationLanguages;
        public Font [] localizationFonts;
        /// <summary>
        /// When true, holding Left Shift and F opens the gallery on every frame both keys are down.
        /// </summary>
        public bool dev_mode = true;
        /// <summary>
        /// True while a quit with unsaved changes is pending. SafeQuit loops until
        /// CloseSenseApplication clears it.
        /// </summary>
        private bool waitingForSaveConfirm;
        public Syrevex.UpdateManager updateManager;
		public Syrevex.Activation activationScript;
		public GameObject trackAssistIndicator;
        public GameObject trackAssistIndicatorActive;
        public GameObject trackAssistIndicatorInactive;
		/// <summary>
		/// The startup coroutine runHelpCenter waits on these two flags, and the public setters
		/// below are how they get set.
		/// </summary>
		private bool introVideoIsDoneAtStartUp = false;
		private bool helpCenterIsDoneAtStartUp = false;
        
        // Use this for initialization
		private void Awake()
		{
            // Awake runs before any Start in the scene, so the views hold scanApplication before
            // the Start methods run.
            Debug.Log("ApplicationView::Awake Begin");
		
            // Create a software base on the type of application received.
            scanApplication = new ScanApplication(uiRoot);
            Debug.Log("ApplicationView::Awake scanApplication = " + scanApplication);
            meshView.SetApplication(scanApplication);
            meshView.SetApplicationView(this);
            Debug.Log("ApplicationView::Awake called meshView.SetApplication");
            scannerView.SetApplication(scanApplication);
            scannerView.SetApplicationView(this);
            Debug.Log("ApplicationView::Awake called scannerView.SetApplication");

            // When the scanner finishes processing, NewMeshProcessedByScanner chooses between the
            // editor and scanner states.
            scannerView.SetMeshReadyCallBack(new ScannerView.OnMeshReadyEvent(NewMeshProcessedByScanner));
    
            // The language comes from the loaded application info, and OnLocalize writes it back
            // when it changes.
            Localization.language = scanApplication.senseInfo.applicationInfo.language;

            // Caps the frame loop at 30 frames per second.
            Application.targetFrameRate = 30;

			// activationScript may be left unassigned in the inspector; Unity's object check skips
			// it then.
			if (activationScript)
			    activationScript.SetApplication(scanApplication);
        }

        private void Start()
        {
            introVideoDialogView.SetApplication(scanApplication);
            
		    // Looked up by name so a MessageBar in the scene overrides the inspector field. If
		    // none is found, the field keeps its assigned value.
		    GameObject go = GameObject.Find("MessageBar");
		    if (go != null)
		        msgBar = go.GetComponent<ApplicationMsgBar>();

			RenderSettings.ambientLight = new Color(0.84f, 0.84f, 0.84f, 1.0f);
			// Gallery open, save and delete actions route back to OnFileOpenHandler,
			// OnFileSaveHandler and OnFileDeleteHandler.
			if (galleryViewScript != null)
			{
				galleryViewScript.SetOpenFileCallBack(new GalleryView.OnOpenFileEvent(this.OnFileOpenHandler));
				galleryViewScript.SetSaveFileCallBack(new GalleryView.OnSaveFileEvent(this.OnFileSaveHandler));
				galleryViewScript.SetDeleteFileCallBack(new GalleryView.OnDeleteFileEvent(this.OnFileDeleteHandler));
			}
            // The wait panel stays up until StartApp hides it after the install completes.
            modalWaitPanel.SetActive(true);
            modalWaitPanel.SendMessage("SetMessage", "Initializing");
            // IdleState holds the flow until Update sees the install finish and StartApp replaces
            // it.
            currentState = new IdleState(this);
            settingsMenuView.SetApplication(scanApplication);
	        helpMenuView.SetApplication(scanApplication);
            updateManager.SetApplication(scanApplication);
            
            WindowUtils windowUtils = new WindowUtils();
            // A null result skips parsing, leaving normal mode and an empty output path.
            string [] commandArgs = windowUtils.GetCommandLineParameters();
            if (commandArgs != null)
                ParseCommandLine(commandArgs);
        }

        /// <summary>
        /// Registers two options, each with a slash-style alias, and parses the arguments. A parse
        /// exception is logged and returns before any flag is set, so a malformed command line
        /// leaves the app in normal mode.
        /// </summary>
        private void ParseCommandLine(string [] commandArgs)
        {
            CMDLineParser parser = new CMDLineParser();
            CMDLineParser.Option runOnceOption = parser.AddBoolSwitch("--once", "Tells Sense to close when the scan is completed");
            runOnceOption.AddAlias("/Once");
            CMDLineParser.Option modelFilePath = parser.AddStringParameter("--output=", "The complete file name and path to save out when completing the scan", true);
            modelFilePath.AddAlias("/Output");
 

            try
            {
                parser.Parse(commandArgs);
            }
            catch (CMDLineParser.CMDLineParserException cmdParseException)
            {
                Debug.Log("Error: " + cmdParseException.Message);
                return;
            }

            if (runOnceOption.isMatched) {
                freeformRunOnce = true;
                Debug.Log("ParseCommandLine:: Once flag is set");
            }

            // Example: --output=scan.obj sets FREEFORM mode and stores "scan.obj". An absent or
            // empty value leaves the mode and the path untouched.
            if (string.IsNullOrEmpty((string)modelFilePath.Value) == false)
            {
                customApplicationState = CustomApplicationState.FREEFORM;
                commandArgFilePath = (string)modelFilePath.Value;
            }
            Debug.Log("ParseCommandLine:: modelFilePath = " + modelFilePath.Value);
            
        }
        
        /// <summary>
        /// Returns the stored --output= path, or an empty string when none was given.
        /// </summary>
        public string GetCommandArgFilePath()
        {
            return (commandArgFilePath);
        }

        public bool IsRunningInFreeformMode()
        {
            return customApplicationState == CustomApplicationState.FREEFORM;
        }
		
		public bool IsFreeformRunOnceSet()
        {
            return freeformRunOnce;
        }

		/// <summary>
		/// Coroutine started by StartApp that holds the scan display back. It waits frame by frame
		/// for the intro video, the activation check and the update check. It then either opens the
		/// help center window or marks it done, and shows the scan only once the help-center flag
		/// is set.
		/// </summary>
		private IEnumerator runHelpCenter()
		{
			// ScanHide while we wait for our prerequisites, it'll be shown later
			scanApplication.ScanHide();
			// Make sure intro video is done
			while(!GetIntroVideoIsDone())
			{
				yield return null; 
			}
			// ScanHide again, since it might have been turned back on by the intro video
			scanApplication.ScanHide();
			Debug.Log("runHelpCenter::GetIntroVideoIsDone");
			
			while (!scanApplication.GetActivationCheck())
			{
				yield return null;
			}
			Debug.Log("runHelpCenter::GetActivationCheck");
			
			while (!scanApplication.GetUpdateManagerCheckComplete())
			{
				yield return null;
			}
			Debug.Log("runHelpCenter::GetUpdateManagerCheckComplete");
			
			// IF we requested to see the help center...
			if (scanApplication.senseInfo.settingsInfo.showHelpCenter)
			{
				// Start it up now that all everything else is done
				helpCenterWindow.SetActive(true);
			}
			else
			// Skip the help window and set this to done, since it believes this isn't the first launch ever
			{
				SetHelpCenterIsDone(true);
			}

			// If the window was opened, this loop lasts until a caller passes true to
			// SetHelpCenterIsDone.
			while(!GetHelpCenterIsDone())
			{
				yield return null;
			}
			
			// ScanShow now that everything is complete
			scanApplication.ScanShow();
		}
		public void SetIntroVideoIsDone(bool isDone)
		{
			introVideoIsDoneAtStartUp = isDone;
		}
		public bool GetIntroVideoIsDone()
		{
			return introVideoIsDoneAtStartUp;
		}
		/// <summary>
		/// Also shows the scan right away when the scanner display is current, so finishing the
		/// help center reveals the scanner before the coroutine's next frame.
		/// </summary>
		public void SetHelpCenterIsDone(bool isDone)
		{
			helpCenterIsDoneAtStartUp = isDone;
			if (applicationState == State.SCANNER && scanApplication != null){
				scanApplication.ScanShow();
			}
		}
		public bool GetHelpCenterIsDone()
		{
			return helpCenterIsDoneAtStartUp;
		}
        
        public ScanApplication GetScanApplication()
        {
            return scanApplication;
        }

        /// <summary>
        /// It is called from the Update method once the install is complete.
        /// </summary>
        private void StartApp()
        {
            // Hides the install wait panel and moves to OpenScannerState, then starts
            // runHelpCenter, which keeps the scan hidden until the startup checks finish.
            modalWaitPanel.SetActive(false);
            currentState = new OpenScannerState(this);
            ShowGalleryTabInterface();
            StartCoroutine(runHelpCenter());
			introVideoDialogView.ShowIntroVideo(false);
        }

        /// <summary>
        /// Shut down the application, or ask about unsaved changes first.
        /// </summary>
        private void OnApplicationQuit()
        {
            // With unsaved changes the quit is cancelled and the dialog flow takes over. Otherwise
            // scanApplication is shut down and Unity's quit proceeds.
            if (IsFileDirty()) {
                HandleQuitWithChanges();
            }
            else
                scanApplication.Shutdown();
        }

        private void HandleQuitWithChanges()
        {
            // Cancels Unity's quit so the editor close state can ask about saving. SafeQuit ends
            // the process itself once CloseSenseApplication is called.
            Application.CancelQuit();
            // Show the "lose changes" dialog
            currentState = new EditorCloseApplicationState(this, confirmLoseChangesDialogLayer, saveDialogLayer, confirmOverwriteDialogLayer);
            waitingForSaveConfirm = true;
            StartCoroutine(SafeQuit());
        }

        /// <summary>
        /// Waits one frame at a time while waitingForSaveConfirm is true, then shuts down and kills
        /// the process instead of relying on Unity's cancelled quit.
        /// </summary>
        private IEnumerator SafeQuit()
        {
            waitingForSaveConfirm = true;
            while(waitingForSaveConfirm)
            {
                yield return null;
            }
            scanApplication.Shutdown();
            
            // Make sure that we've yielded at least once and closed the application before actually shutting down
            // We had a deadlock where OnApplicationQuit was being called but the application wasn't shutting down and required you to close it again
            // The 0.5 seconds is just an estimate to what the actual (damn near instant but not quite) shutdown time is, closing the process before the shutdown has completed is what kept causing the deadlock and required another close
            yield return new WaitForSeconds(0.5f);
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Lets the pending safe quit go on and close the application.
        /// </summary>
        public void CloseSenseApplication()
        {
            // Releases the loop in SafeQuit. Without a running SafeQuit, this only clears the
            // flag.
            waitingForSaveConfirm = false;
        }

        /// <summary>
        /// Is the software in Scan mode?.
        /// </summary>
        /// <returns>TRUE is scanning.</returns>
        public bool IsScanModeActive()
        {
            return applicationState == State.SCANNER;
        }

        /// <summary>
        /// Open the scanner display.
        /// </summary>
        public void OpenScanner()
        {
            // If the scanner is already up, the current scan is kept. Otherwise the mesh data and
            // the undo history are cleared before the scanner is shown.
            if (applicationState != State.SCANNER)
            {
                applicationState = State.SCANNER;
                meshView.HideEditInterface();
                scanApplication.MeshClearData();
                ADPUndo.Purge();
                HideGalleryInterface();
                scanner.SetActive(true);
                scannerView.ShowScanner();
                scannerView.ShowScanInterface(true);
                this.ShowGalleryTabInterface();
                this.HideScanTabInterface();
            }
        }

        /// <summary>
        /// Open the editor display.
        /// </summary>
        public void OpenEditor(string fileName)
        {
            // Only the switch into the editor is guarded. The tab and toolbar refresh runs on
            // every call, so toolbar buttons left disabled are re-enabled.
            if (applicationState != State.EDITOR)
            {
                applicationState = State.EDITOR;
                scannerView.HideScanner();
                scanner.SetActive(false);
                meshView.ShowEditInterface();
                meshEditor.SetActive(true);
                meshView.SetActiveFileName(fileName);
                HideGalleryInterface();
            }
            ShowGalleryTabInterface();
            ShowScanTabInterface();
            EnableToolbarButtons();
        }

        /// <summary>
        /// The gallery view button was pressed.
        /// </summary>
        public void OnOpenGalleryView()
        {
            // In the scanner the gallery opens at once. In the editor it opens only when
            // CloseAllEditors returns true; otherwise nothing changes.
            if (applicationState == State.SCANNER)
            {
                ShowGalleryInterface();
                HideGalleryTabInterface();
                scannerView.HideScanInterface(false);
            }
            else
            {
                if (meshView.CloseAllEditors())
                {
                    ShowGalleryInterface();
                    HideGalleryTabInterface();
                    meshView.HideEditInterface();
                }
            }
        }

        /// <summary>
        /// The gallery view was closed.
        /// </summary>
        public void OnCloseGalleryView()
        {
            // Returns to whichever main display applicationState names.
            HideGalleryInterface();
            ShowGalleryTabInterface();
            if (applicationState == State.SCANNER)
            {
                scannerView.ShowScanInterface(false);
            }
            else
            {
                meshView.ShowEditInterface();
            }
        }

        /// <summary>
        /// The user responded to the save dialog with yes, no or cancel.
        /// </summary>
        public void OnConfirmSaveModel()
        {
            // Whatever the answer, the gallery panel is reopened.
            ShowGalleryInterface();
        }

        public void OnShowSaveDialog()
        {
            // Activates the editor object before asking the gallery to show its save dialog.
            meshEditor.SetActive(true);
            galleryViewScript.ShowFileSaveDialog();
        }

        /// <summary>
        /// Show the Galleries tab icons.
        /// </summary>
        public void ShowGalleryTabInterface()
        {
        }

        /// <summary>
        /// Hide the Galleries tab icons.
        /// </summary>
        public void HideGalleryTabInterface()
        {
        }

        /// <summary>
        /// Show the Scan interface tab icons.
        /// </summary>
        public void ShowScanTabInterface()
        {
            scanTabLayer.SetActive(true);
        }

        /// <summary>
        /// Hide the Scan interface tab icons.
        /// </summary>
        public void HideScanTabInterface()
        {
            scanTabLayer.SetActive(false);
        }

        /// <summary>
        /// Disable the buttons on the toolbar.
        /// </summary>
        public void DisableToolbarButtons()
        {
            // The disable path also closes the gallery panel and all three menus, not just their
            // buttons.
            DisableGalleryInterface();
            OnDisableAccountMenu();
            OnDisableSettingsMenu();
            OnDisableHelpMenu();
        }

        /// <summary>
        /// Enable the buttons on the toolbar.
        /// </summary>
        public void EnableToolbarButtons()
        {
            // Restores only disabled account, settings and help buttons, so a selected one stays
            // selected. The gallery button is set to normal in every case.
            EnableGalleryInterface();
            OnEnableAccountMenu();
            OnEnableSettingsMenu();
            OnEnableHelpMenu();
        }

        /// <summary>
        /// Show the gallery view panel.
        /// </summary>
        public void ShowGalleryInterface()
        {
            galleryLayer.SetActive(true);
            galleryViewScript.ShowFileOpenDialog();

			SetGalleryButtonState( ApplicationView.MultiButtonStates.SELECTED);
        }

        /// <summary>
        /// Hide the gallery view panel.
        /// </summary>
        public void HideGalleryInterface()
        {
			galleryLayer.SetActive(false);
			SetGalleryButtonState( ApplicationView.MultiButtonStates.NORMAL);
        }
		
        public void DisableGalleryInterface()
        {
			galleryLayer.SetActive(false);
			SetGalleryButtonState( ApplicationView.MultiButtonStates.DISABLED);
        }

        public void EnableGalleryInterface()
        {
			SetGalleryButtonState( ApplicationView.MultiButtonStates.NORMAL);
        }

        /// <summary>
        /// Wait until the scanner processes the data and then move to the editor state.
        /// </summary>
        /// <param name="meshExist"></param>
        public void NewMeshProcessedByScanner(bool meshExist)
        {
            if (meshExist)
            {
                currentState = new OpenEditorState(this, string.Empty);
            }
            else
            {
                applicationState = State.INITIAL;
                scanApplication.ScanHide();
                currentState = new OpenScannerState(this);
                
                if (msgBar != null)
                    msgBar.SetError("Error_3");
            }
        }

		private void Update()
		{
		    // Polls every frame until the install is complete. The first true result starts the
		    // app once.
		    if (!appIsInstalled)
                if (scanApplication.IsInstallComplete())
                {
                    appIsInstalled = true;
                    StartApp();
                }

			// The indicator's visibility follows the enabled flag, and its lights follow whether
			// track assist is active at this moment.
			if (scanApplication.IsTrackAssistEnabled())
			{
				TrackAssistIndicatorShow();
				
				if (scanApplication.ScanIsTrackAssistActive())
				{
					TrackAssistShowDetect(true);
				}
				else
				{
					TrackAssistShowDetect(false);
				}
			}
			else
			{
				TrackAssistIndicatorHide();
			}
			
			// The application is stepped before the state object runs each frame.
			scanApplication.Update();

			if (currentState != null)
				currentState.RunState();

			if (dev_mode && Input.GetKey(KeyCode.F) && Input.GetKey(KeyCode.LeftShift)) {
				OnOpenGalleryView();
				Debug.Log("Open GalleryView");
			}
            
            // While any menu is open, a held mouse button or any touch over nothing, or over an
            // object not tagged as one of the menus, closes all three menus.
            if (showingHelpMenu || showingSettingsMenu || showingAccountMenu)
            {
                if (Input.GetMouseButton(0) || Input.touchCount > 0)
                {
                    if (UICamera.hoveredObject == null ||
						(UICamera.hoveredObject.transform.tag != "MenuSettings" &&
						UICamera.hoveredObject.transform.tag != "MenuHelp" &&
						UICamera.hoveredObject.transform.tag != "AccountMenu"))
                    {
                        OnHideSettingsMenu();
						OnHideHelpMenu();
						OnHideAccountMenu();
                    }
                }
            }
		}
        
        public void OnDeleteCancel()
        {
            confirmDeleteDialogLayer.SetActive(false);
        }
		
		public void OnFileDeleteHandler(string fileName)
		{
		    // The name is kept until the user confirms. OnDeleteCancel only hides the dialog and
		    // leaves the name as it is.
		    selectedFile = fileName;
		    ShowConfirmDeleteDialogInterface();
		}
        
        public void ShowConfirmDeleteDialogInterface()
        {
            confirmDeleteDialogLayer.SetActive(true);
        }
        
        public void OnDeleteModelConfirm()
        {
            confirmDeleteDialogLayer.SetActive(false);
		    // Deletes the file picked in OnFileDeleteHandler, then reopens the gallery through
		    // ShowFileOpenDialog.
		    scanApplication.DeleteMesh(selectedFile);
			ShowGalleryInterface();
        }

	    public bool IsFileDirty()
	    {
		    return scanApplication.IsFileDirty();
	    }
		
	    public void SetMeshDirty(bool dirty)
	    {
		    scanApplication.SetMeshDirty(dirty);
	    }
		
		public void OnFileOpenHandler(string fileName)
		{
			// Exact type check: only a plain EditorState goes through EditorOpenNewFileState with
			// the lose-changes, save and overwrite dialogs. Any other state, subclasses included,
			// opens the file directly.
			if (currentState.GetType() != typeof(EditorState))
		    {
				currentState = new OpenEditorState(this, fileName);
			}
			else
			{
				currentState = new EditorOpenNewFileState(this, fileName, confirmLoseChangesDialogLayer, saveDialogLayer, confirmOverwriteDialogLayer);
				ShowGalleryTabInterface();
			}

			SetGalleryButtonState( ApplicationView.MultiButtonStates.NORMAL);
		}

	    public void OpenMesh(string fileName)
	    {
		    ShowScanTabInterface();
		    meshView.OpenMesh(fileName);
	    }

	    public void SaveMesh(string fileName, int units)
	    {
	        // Builds documents folder + extension path + "/" + name + ".obj". For example, the
	        // name "cup" becomes <documents><extensionPath>/cup.obj. units is passed through
	        // unchanged.
	        string documents = DirectoryMapper.GetDocumentsFolder();
	        string exportPath = DirectoryMapper.GetSenseDocumentExtensionPath();
		    string dbFilePath = documents+exportPath;
                string dbPathFor3dFile = dbFilePath +"/"+fileName+".obj";

		    scanApplication.SaveMesh(dbPathFor3dFile, units);
	    }
		
		public void OnFileSaveHandler(string fileName, int units)
		{
		    SaveMesh(fileName, units);
		}

		public void OnCloseApplication()
		{
		    // Same dirty check as OnApplicationQuit, but the clean path kills the process right
		    // after shutdown instead of waiting for Unity to quit.
		    if (IsFileDirty()) {
                HandleQuitWithChanges();
            }
            else
            {
                scanApplication.Shutdown();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
		}

        public void OnMinimizeApplication()
        {
			WindowUtils window = new WindowUtils();
			window.MinimizeApplicationWindow();
        }

        public void OnSelectScannerAvaiable()
        {
            // Prefills the save input box even when no state change follows.
            saveInputBox.value = "SenseScan";

            // Only from a plain EditorState does this route through EditorGotoScannerState and its
            // save dialogs. From any other state, nothing more happens.
            if (currentState.GetType() == typeof(EditorState))
            {
                currentState = new EditorGotoScannerState(this, confirmLoseChangesDialogLayer, saveDialogLayer, confirmOverwriteDialogLayer);
            }
        }

        /// <summary>
        /// Takes the dialog GameObject in the shape BroadcastMessage sends it, ignores it, and
        /// cancels the current state.
        /// </summary>
        private void DialogDismissed(GameObject dialog)
        {
			currentState.Cancel();
        }
		
        public void OnShowAccountMenu()
        {
			// Opening one menu closes the other two menus and the gallery panel, so only one popup
			// is open at a time.
			SetAccountButtonState(ApplicationView.MultiButtonStates.SELECTED);
            accountMenu.SetActive(true);
            // hide the other menus.
            OnHideHelpMenu();
            OnHideSettingsMenu();

            showingAccountMenu = true;
            OnCloseGalleryView();
		}
		
		public void OnHideAccountMenu()
        {
			SetAccountButtonState(ApplicationView.MultiButtonStates.NORMAL);
            accountMenu.SetActive(false);
            showingAccountMenu = false;
		}

		public void OnDisableAccountMenu()
        {
			SetAccountButtonState(ApplicationView.MultiButtonStates.DISABLED);
            accountMenu.SetActive(false);
            showingAccountMenu = false;
		}
		
		/// <summary>
		/// Only a disabled button returns to normal. A selected or normal button stays as it is.
		/// </summary>
		public void OnEnableAccountMenu()
		{
			if (GetAccountButtonState()==ApplicationView.MultiButtonStates.DISABLED)
				SetAccountButtonState(ApplicationView.MultiButtonStates.NORMAL);
		}

        public void OnShowSettingsMenu()
        {
            // Same one-popup rule as the account menu: help, account and the gallery panel are
            // closed.
            SetSettingsButtonState(ApplicationView.MultiButtonStates.SELECTED);
            settingsMenu.SetActive(true);
            showingSettingsMenu = true;

            // hide the other menus.
			OnHideHelpMenu();
			OnHideAccountMenu();
			OnCloseGalleryView();
        }
        
		public void OnShowHelpMenu()
        {
            // Same one-popup rule: settings, account and the gallery panel are closed.
            SetHelpButtonState(ApplicationView.MultiButtonStates.SELECTED);
            helpMenu.SetActive(true);
            showingHelpMenu = true;
            
            // hide the other menus.
			OnHideSettingsMenu();
			OnHideAccountMenu();
			OnCloseGalleryView();
        }
        public void OnHideSettingsMenu()
        {
            SetSettingsButtonState(ApplicationView.MultiButtonStates.NORMAL);
            settingsMenu.SetActive(false);
            showingSettingsMenu = false;
        }

		public void OnDisableSettingsMenu()
        {
            SetSettingsButtonState(ApplicationView.MultiButtonStates.DISABLED);
            settingsMenu.SetActive(false);
            showingSettingsMenu = false;
        }
        
		public void OnEnableSettingsMenu()
		{
			if (GetSettingsButtonState()==ApplicationView.MultiButtonStates.DISABLED)
				SetSettingsButtonState(ApplicationView.MultiButtonStates.NORMAL);
		}

        public void OnHideHelpMenu()
        {
            SetHelpButtonState(ApplicationView.MultiButtonStates.NORMAL);
            helpMenu.SetActive(false);
            showingHelpMenu = false;
        }

		public void OnDisableHelpMenu()
        {
            SetHelpButtonState(ApplicationView.MultiButtonStates.DISABLED);
            helpMenu.SetActive(false);
            showingHelpMenu = false;
        }
		
		public void OnEnableHelpMenu()
		{
			if (GetHelpButtonState()==ApplicationView.MultiButtonStates.DISABLED)
				SetHelpButtonState(ApplicationView.MultiButtonStates.NORMAL);
		}
		
		/// <summary>
		/// Plays the intro video on demand, passing true where StartApp passes false.
		/// </summary>
		public void OnPlayIntroVideo()
		{
			// hide the menu
			OnHideHelpMenu();
			
            introVideoDialogView.SetApplication(scanApplication);
			introVideoDialogView.ShowIntroVideo(true);
		}

		/// <summary>
		/// Resets the help and settings buttons and hides both menus directly, then opens the login
		/// dialog.
		/// </summary>
		public void OnLoginToCubify()
        {
            // Hide the menus when done...

            // SET BUTTON NORMAL!!!
            SetHelpButtonState(ApplicationView.MultiButtonStates.NORMAL);
            helpMenu.SetActive(false);
            SetSettingsButtonState(ApplicationView.MultiButtonStates.NORMAL);
            settingsMenu.SetActive(false);

			connectionDialogsScript.ShowCubifyLogin();
		}

		public void OnLocalize()
        {
			// The ini file is rewritten only when the language actually changed.
			if(scanApplication.senseInfo.applicationInfo.language != Localization.language)
            {
                scanApplication.senseInfo.applicationInfo.language = Localization.language;
				scanApplication.UpdateIniFile();
            }
		}	
        
		public void TrackAssistIndicatorShow()
		{
			trackAssistIndicator.SetActive(true);
		}
		
		public void TrackAssistIndicatorHide()
		{
			trackAssistIndicator.SetActive(false);
		}

		/// <summary>
		/// Exactly one of the two light sets is active after each call.
		/// </summary>
		public void TrackAssistShowDetect(bool value)
		{
            // If it's true, show the active detection lights
			if (value)
            {
				trackAssistIndicatorActive.SetActive(true);
                trackAssistIndicatorInactive.SetActive(false);
            }
			else // else show the inactive ones
            {
				trackAssistIndicatorActive.SetActive(false);
                trackAssistIndicatorInactive.SetActive(true);
            }
		}

		/// <summary>
		/// Uses activeInHierarchy, so the result is false whenever the parent indicator is hidden,
		/// even if the active lights are switched on.
		/// </summary>
		public bool TrackAssistIsShowingDetection()
		{
			return trackAssistIndicatorActive.activeInHierarchy;
		}
    }
}

/*
 * Drives the mesh editing screen: it toggles UI panels and buttons, keeps at most one mesh editor
 * component open, saves or exports the mesh through ScanApplication, and runs the print,
 * screenshot, share and upload flows. Update is the hub. Each frame it advances the deferred mesh
 * load counter, refreshes the undo and redo buttons, and steps the cubify and sharing string state
 * machines while their flags are set. It also checks a running external upload helper and animates
 * the message frame from currentMessageState. Most public handlers are wired to UI buttons and
 * either toggle objects or set a state field that Update acts on later. SetApplication and
 * SetApplicationView must be called before the handlers and the upload check run, because they use
 * scanApplication and applicationView directly; temporary files live under
 * persistentDataPath/temp, and the Sketchfab login and upload run an external
 * SketchfabConnection.exe that exchanges data through SketchfabInfo.xml.
 */
using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using UnityEngine;
using Syrevex;

namespace UnitySense
{
    /// <summary>
    /// A MonoBehaviour whose public GameObject and UIInput fields are assigned in the Unity
    /// inspector. Update and the handlers call SetActive on them without null checks, so any field
    /// left unassigned throws when its code path runs.
    /// </summary>
    public class MeshView : MonoBehaviour
    {
        public GameObject editMenuLayer;
        public GameObject editBar;
        public GameObject saveDialogLayer;
        public GameObject shareUILayer;
        public GameObject confirmLoseChangesDialogLayer;
        public GameObject colorControlsLayer;
        public GameObject saveFileLayer;
        public GameObject noPrinterFoundDialogLayer;
        public GameObject topToolbarPanel;
        public GameObject undoMenubarPanel;
        public GameObject messagePanel;
        public GameObject shareMenuBar;
        public GameObject scanUILayer;
        public GameObject scanTab;
        public GameObject editSubMenuBar;
        public GameObject saveButton; 
        /// <summary>
        /// finishButton and finishButtonSelected act as a pair: ShowShareToolbar, HideShareToolbar
        /// and ShowFullGUI always set them to opposite states, while ShowFinishButton and
        /// HideFinishButton touch only the plain one.
        /// </summary>
        public GameObject finishButton;
        public GameObject finishButtonSelected;
        /// <summary>
        /// Shown by OnSelectSaveFile when the target .obj already exists; OnOverwriteModelConfirm
        /// and OnOverwriteModelCancel both hide it again.
        /// </summary>
        public GameObject modelAlreadyExistDialog;
        public UIInput saveModelName;

        public GameObject connectionView;
        public GameObject connectionViewScript;
        /// <summary>
        /// Shown by OpenMesh and hidden by LoadMeshWatch once the file is loaded; SetupEditorView
        /// also hands it to each new editor.
        /// </summary>
        public GameObject modalWaitPanel;

        public SaveFileView saveFileViewScript;
        
        // Edit Mode buttons
        public GameObject cropButton;
        /// <summary>
        /// Each tool has a plain object and a pressed object; the Set...ButtonState methods show
        /// one and hide the other, so only one of each pair is visible.
        /// </summary>
        public GameObject cropButtonPressed;
        public GameObject trimButton;
        public GameObject trimButtonPressed;
        public GameObject eraseButton;
        public GameObject eraseButtonPressed;
        public GameObject solidifyButton;
        public GameObject solidifyButtonPressed;
        public GameObject colorButton;
        public GameObject colorButtonPressed;
        public GameObject repairButton;
        public GameObject repairButtonPressed;
        public GameObject surfaceButton;
        public GameObject surfaceButtonPressed;
        public GameObject fillButton;
        public GameObject fillButtonPressed;
        
        public GameObject shareToolbar;
        /// <summary>
        /// Update enables or disables these two buttons every frame from the undo history.
        /// </summary>
        public GameObject undoButton;
        public GameObject redoButton;

        
        public GameObject undoRedoToolbar;
        public GameObject applyToolbar;
        
        /// <summary>
        /// These two flags gate UpdateShareProcess and UpdateCubifyProcess in Update; the
        /// Start...Process methods set them, and the cancel and finish handlers clear them, which
        /// freezes that state machine where it is.
        /// </summary>
        public bool userIsSharingModel = false;
        public bool userIsUploadingToCubify = false;

		public ConnectionDialogs connectionDialogsScript;

		// Scale text for windows dialogs
		public int windowsBaseDPI = 96;

		/// <summary>
		/// Deferred load counter: 0 means idle, OpenMesh sets 1, and LoadMeshWatch counts it up to
		/// 3 and then loads.
		/// </summary>
		private int loadMeshState = 0;
		/// <summary>
		/// File that LoadMeshWatch loads when the counter reaches 3; set by OpenMesh and
		/// SetActiveFileName.
		/// </summary>
		private string loadedMeshFileName;
		/// <summary>
		/// Full save path built by OnSelectSaveFile; it stays here while the overwrite dialog is
		/// open so OnOverwriteModelConfirm saves to the same file.
		/// </summary>
		protected string modelSaveName;
		
		private ScanApplication scanApplication;
        private ApplicationView applicationView;
		/// <summary>
		/// The one open editor, or null; the tool handlers assign it only after CloseAllEditors
		/// succeeds, and CloseAllEditors sets it back to null.
		/// </summary>
		private MeshEditor mActiveEditorView = null;

		// UI Messages MeshView
		public ApplicationMsgBar msgBar;
		public UISprite saveMessageFrame;
		public GameObject SaveSuccessMsg;
		public GameObject SaveFailedMsg;
		public GameObject ExportSuccessMsg;
		public GameObject ExportFailedMsg;
		public GameObject SnapshotSuccessMsg;
		public GameObject SnapshotFailedMsg;
		public GameObject SketchFabSuccessMsg;
		public GameObject SketchFabFailedMsg;
		public UILabel savedFilename;
		public UILabel exportedFilename;
		public UILabel snapshotFilename;
		/// <summary>
		/// Public so other scripts can raise a message; Update maps it to the visible message
		/// object and to currentMessageBoxState each frame.
		/// </summary>
		public MessageStates currentMessageState = MessageStates.DISABLED;
		/// <summary>
		/// Derived from currentMessageState every frame; it only chooses how the frame moves.
		/// </summary>
		private MessageBoxStates currentMessageBoxState = MessageBoxStates.DISABLED;
		/// <summary>
		/// The initial message state is DISABLED, so the first Update snaps this to 164 whatever
		/// value it starts with.
		/// </summary>
		private float scanHelpMessageFrameTop = 24; // 24 -to- 164
		// UI Messages

		// Line edited for timer
		private StopWatch stopWatch;

		private string systemPath = string.Empty;

        /// <summary>
        /// Awake runs before Start and before the first Update, so the StopWatch exists by the time
        /// Update uses it.
        /// </summary>
        public void Awake()
        {
            // Set Button Normal State
            cropButton.SetActive (true);
            trimButton.SetActive (true);
            eraseButton.SetActive (true);
            solidifyButton.SetActive (false);
            colorButton.SetActive (true);
            repairButton.SetActive (true);
            surfaceButton.SetActive (false);
            fillButton.SetActive (false);
            
            editSubMenuBar.SetActive (false);
            
            finishButtonSelected.SetActive(false);
            
            // Each NORMAL call activates a plain tool button and hides its pressed twin, so once
            // these calls finish every plain button is active and every pressed one is hidden.
            SetCropButtonState(MultiButtonStates.NORMAL);
            SetTrimButtonState(MultiButtonStates.NORMAL);
            SetEraseButtonState(MultiButtonStates.NORMAL);
            SetSolidifyButtonState(MultiButtonStates.NORMAL);
            SetColorButtonState(MultiButtonStates.NORMAL);
            SetRepairButtonState(MultiButtonStates.NORMAL);
            SetSurfaceButtonState(MultiButtonStates.NORMAL);
            SetFillButtonState(MultiButtonStates.NORMAL);

		// Added line for timer
		  stopWatch = gameObject.AddComponent<StopWatch>();
        }
		
		/// <summary>
		/// If no object named MessageBar is found, msgBar keeps whatever the inspector assigned and
		/// may stay null; every use of msgBar in this class checks for null.
		/// </summary>
		public void Start() {
			GameObject msgBarObj = GameObject.Find("MessageBar");

			if (msgBarObj != null)
			{
				msgBar = msgBarObj.GetComponent<ApplicationMsgBar>();
			}

			if (msgBar != null)
			{
				// Here SetTip gets an identifier string, while ShowWinSaveDialog and CaptureScreen
				// pass it a full file path.
				msgBar.SetTip("Tip_10");
			}
		}

        /// <summary>
        /// OnEnable can run before SetApplicationView has been called, such as on the first enable;
        /// the null check skips the call in that case.
        /// </summary>
        public void OnEnable()
        {
            if(applicationView != null) {
                applicationView.TrackAssistShowDetect(false);
            }
        }

               
        /// <summary>
        /// Replaces the path that OnOverwriteModelConfirm will save to.
        /// </summary>
        public void SetSaveModelName(string modelName)
        {
            this.modelSaveName = modelName;
        }
        
        /// <summary>
        /// Must be called before any save, edit, share or load path runs, and before an upload
        /// helper finishes, because those use scanApplication without a check; the app is also
        /// forwarded to the save file view.
        /// </summary>
        public void SetApplication(ScanApplication app)
        {
            this.scanApplication = app;
            this.saveFileViewScript.SetApplication(this.scanApplication);
        }
        
        public void SetApplicationView(ApplicationView appView)
        {
            this.applicationView = appView;
        }
        
        /// <summary>
        /// Sets the file that LoadMeshWatch will load but does not start a load; only OpenMesh sets
        /// the counter that starts one.
        /// </summary>
        public void SetActiveFileName(string filename)
        {
            this.loadedMeshFileName = filename;
        }
        
        public ScanApplication GetScanApplication()
        {
            return scanApplication;
        }

        /// <summary>
        /// While the share toolbar is open, the finish button is replaced by its selected look;
        /// HideShareToolbar reverses this.
        /// </summary>
        public void ShowShareToolbar()
        {
            // Disable finish button
            shareToolbar.SetActive(true);
            finishButton.SetActive(false);
            finishButtonSelected.SetActive(true);
        }
        
        public void HideShareToolbar()
        {
            // Enable finish button
            shareToolbar.SetActive(false);
            finishButton.SetActive(true);
            finishButtonSelected.SetActive(false);
            // Many save, share and print handlers call HideShareToolbar first, so each of them
            // also re-shows the undo/redo toolbar through this line.
            ShowUndoRedoToolbar();
        }
        
        /// <summary>
        /// OpenMesh calls this so the edit menu is visible while the new file loads; the tip is
        /// reset to the default one.
        /// </summary>
        public void ShowEditInterface() 
        {
            editMenuLayer.SetActive(true);
			if (msgBar != null) {
				msgBar.SetTip("Tip_10");
			}
        }
        
        public void HideEditInterface() 
        {
            editMenuLayer.SetActive(false);
        }
        
        public void ShowUndoRedoToolbar()
        {
            undoRedoToolbar.SetActive (true);
        }
        
        public void HideUndoRedoToolbar()
        {
            undoRedoToolbar.SetActive (false);
        }

        public void ShowApplyToolbar()
        {
            applyToolbar.SetActive (true);
        }
        
        public void HideApplyToolbar()
        {
            applyToolbar.SetActive (false);
        }
        
        public void ShowSaveToolbar()
        {
            saveFileLayer.SetActive (true);
        }
        
        public void HideSaveToolbar()
        {
            saveFileLayer.SetActive (false);
        }
        
        public void ShowSaveButton()
        {
            saveButton.SetActive(true);
        }
        
        public void HideSaveButton()
        {
            saveButton.SetActive(false);
        }
        
        public void ShowFinishButton()
        {
            finishButton.SetActive(true);
        }
        
        public void HideFinishButton()
        {
            finishButton.SetActive(false);
        }
				
		/// <summary>
		/// The order of steps matters: the upload-exit check runs before the message switch, so an
		/// upload's success or failure state takes effect in the same frame it is detected.
		/// </summary>
		public void Update()
		{
			// Upload Dialog key shifting
			if (sketchfab_Upload_DGL.activeSelf == true) 
			{
				if (Input.GetKeyDown(KeyCode.Tab))
				{
					if (sketchfab_Upload_Line1.isSelected)
					{ 
						sketchfab_Upload_Line2.isSelected = true;
					}
			    	else if (sketchfab_Upload_Line2.isSelected)
				    { 
						sketchfab_Upload_Line3.isSelected = true;
				    }
				    else if (sketchfab_Upload_Line3.isSelected)
			    	{ 
				    	sketchfab_Upload_Line1.isSelected = true;
				    }
				}
			}

			// Runs every frame, but does nothing while loadMeshState is 0.
			LoadMeshWatch();
			
			// Because these buttons are refreshed every frame from the undo history, undo, redo,
			// apply and purge need no separate refresh call.
			if(null != undoButton)
			{
                undoButton.GetComponent<UIButton>().isEnabled = ADPUndo.CanUndo();
			}
			if(null != redoButton)
			{
				redoButton.GetComponent<UIButton>().isEnabled = ADPUndo.CanRedo();
			}
			// Each machine runs only while its flag is set; clearing the flag leaves localState or
			// cubifyState unchanged until StartShareProcess or StartCubifyConnectProcess resets
			// it.
			if (userIsSharingModel) {
				UpdateShareProcess ();
			}
			if (userIsUploadingToCubify) {
				UpdateCubifyProcess ();
			}
			// Sketchfab Message
			// Wait for the upload process to complete
			if (uploadProcess != null && uploadProcess.HasExited) {
				// uploadProcess is set only by DoSketchfabUpload. Once the helper has exited,
				// SketchfabInfo.xml is read back and a non-empty model_UID counts as success.
				// Setting uploadProcess to null afterward makes this block run once per upload.
				string listpath = Application.persistentDataPath + "/system/";
				string fullPath = listpath + "SketchfabInfo.xml";
				scanApplication.sketchfabInfo.ReadXML (fullPath);
				// Check our return values for success/failure
				if (scanApplication.sketchfabInfo.modelInfo.model_UID != String.Empty) {
					currentMessageState = MessageStates.SKETCHFAB_SUCCESS;
				} else {
					currentMessageState = MessageStates.SKETCHFAB_FAILED;
				}
				uploadProcess = null;
			}

			// Handle message states
			switch (currentMessageState) {
			// DISABLED is the starting state: it hides all eight message objects and sets the
			// frame to its hidden position.
			case MessageStates.DISABLED: // Default
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				currentMessageBoxState = MessageBoxStates.DISABLED;
				break;
			// MONITOR leaves the current message object as it is while the frame slides back up;
			// the MINIMIZE branch below hides the save and export messages when the frame arrives.
			case MessageStates.MONITOR:
				currentMessageBoxState = MessageBoxStates.MINIMIZE;
				break;
			// Each result state shows its own message, hides the other seven and keeps the frame
			// moving down. StartTime is called every frame, and once GetTime exceeds 3.5 the state
			// drops to MONITOR and ResetTime prepares the watch for the next message.
			case MessageStates.SAVE_SUCCESS:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(true);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.SAVE_FAILED:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(true);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.EXPORT_SUCCESS:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(true);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.EXPORT_FAILED:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(true);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.SNAPSHOT_SUCCESS:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(true);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.SNAPSHOT_FAILED:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(true);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.SKETCHFAB_SUCCESS:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(true);
				SketchFabFailedMsg.SetActive(false);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			case MessageStates.SKETCHFAB_FAILED:
				currentMessageBoxState = MessageBoxStates.MAXIMIZE;
				SaveSuccessMsg.SetActive(false);
				SaveFailedMsg.SetActive(false);
				ExportSuccessMsg.SetActive(false);
				ExportFailedMsg.SetActive(false);
				SnapshotSuccessMsg.SetActive(false);
				SnapshotFailedMsg.SetActive(false);
				SketchFabSuccessMsg.SetActive(false);
				SketchFabFailedMsg.SetActive(true);
				stopWatch.StartTime ();
				if (stopWatch.GetTime() > 3.5) {currentMessageState = MessageStates.MONITOR; stopWatch.ResetTime();}
				break;
			default:
				break;
			}
			
            // Slide speed in anchor units per second; multiplying by Time.deltaTime makes it
            // independent of frame rate. The 140 units between 164 and 24 take about 140 / 450 ≈
            // 0.31 s.
            const float messageMoveSpeed = 450;

			// The frame keeps a fixed height of 164 in every branch, because the bottom anchor is
			// always set to the top minus 164.
			switch (currentMessageBoxState) {
			case MessageBoxStates.DISABLED:
				// Jumps straight to the hidden position with no animation.
				scanHelpMessageFrameTop = 164;
				saveMessageFrame.topAnchor.absolute = (int)scanHelpMessageFrameTop;
				saveMessageFrame.bottomAnchor.absolute = (int)scanHelpMessageFrameTop-164;
				break;
			case MessageBoxStates.MINIMIZE:
				// Moves up toward 164. At 60 fps each step adds 450 / 60 = 7.5, so starting from
				// 24 the frame reaches 164 in about 19 frames.
				if (scanHelpMessageFrameTop < 164) {
					scanHelpMessageFrameTop += messageMoveSpeed * Time.deltaTime;
				}
				if (scanHelpMessageFrameTop > 164) {
					scanHelpMessageFrameTop = 164;
				}
				saveMessageFrame.topAnchor.absolute = (int)scanHelpMessageFrameTop;
				saveMessageFrame.bottomAnchor.absolute = (int)scanHelpMessageFrameTop-164;
				// Exact float equality works because the clamp above sets the value to 164 instead
				// of leaving it past 164.
				if (scanHelpMessageFrameTop == 164) {
					SaveSuccessMsg.SetActive(false);
					SaveFailedMsg.SetActive(false);
					ExportSuccessMsg.SetActive(false);
					ExportFailedMsg.SetActive(false);
				}
				break;
			case MessageBoxStates.MAXIMIZE:
				// Moves down toward 24 and clamps there, so it stops exactly at 24.
				if (scanHelpMessageFrameTop > 24) {
					scanHelpMessageFrameTop -= messageMoveSpeed * Time.deltaTime;
				}
				if (scanHelpMessageFrameTop < 24) {
					scanHelpMessageFrameTop = 24;
				}
				// The int cast truncates, for example 100.7 becomes 100, so the anchors move in
				// whole units while the float keeps the fraction.
				saveMessageFrame.topAnchor.absolute = (int)scanHelpMessageFrameTop;
				saveMessageFrame.bottomAnchor.absolute = (int)scanHelpMessageFrameTop-164;
				break;
			default:
				break;
			}
		}

		// Counts the frames before screen update to track the popup Modal Wait Window
		private void LoadMeshWatch()
		{            
			// OpenMesh sets the counter to 1; the next two Updates raise it to 2 and then 3, and
			// the third Update clears the mesh data, loads the file and hides the wait panel, so
			// the panel gets rendered frames before the load runs. Any value of 3 or more triggers
			// the load at once.
			if(loadMeshState > 0 && loadMeshState < 3)
			{
				loadMeshState++;
			}
			else if(loadMeshState >= 3)
			{
				scanApplication.MeshClearData();
				scanApplication.LoadMesh(loadedMeshFileName);
				modalWaitPanel.SetActive(false);
				// Back to 0 so no further load happens until OpenMesh runs again.
				loadMeshState = 0;
			}
		}
        
        /// <summary>
        /// Closes the share toolbar and then opens the Windows save dialog directly; unlike the
        /// in-app save, this export leaves the mesh marked dirty.
        /// </summary>
        public void OnExportFileDialog()
        {
            HideShareToolbar();
            ShowWinSaveDialog();
        }
        
        public void OnShowSaveDialog()
        {
            ShowSenseSaveDialog();
        }

        /// <summary>
        /// The in-app save path: it builds a path in the app's documents folder from the typed
        /// name, then either asks before overwriting or saves at once.
        /// </summary>
        public void OnSelectSaveFile()
        {
            //Get the filename
            string tempFilename = saveModelName.value;
            
            // Get the path to the Sense app folder
            string documentFolder = DirectoryMapper.GetDocumentsFolder();
            
            // Get the current Sense document extension path
            string senseDocExtFolder = DirectoryMapper.GetSenseDocumentExtensionPath();
            
            // Construct full path for save operation
            string fullSenseDocPath = documentFolder + senseDocExtFolder;
            
            OnScreenKeyboard.Hide();
            // The typed name is trimmed and gets .obj: input " Bust " becomes <documents
            // folder><extension path>/Bust.obj.
            modelSaveName = fullSenseDocPath  + "/" + tempFilename.Trim() + ".obj";
            
            // An existing file only opens the confirm dialog here; the save happens later in
            // OnOverwriteModelConfirm, which reuses modelSaveName.
            if (File.Exists(modelSaveName))
            {
                // Call dialog to confirm writing over existing file
                modelAlreadyExistDialog.SetActive(true);
            }
            else
            {
                // Units value 1 is passed unchanged to ScanApplication.SaveMesh; the default
                // clearDirtyFlag marks the mesh as no longer dirty.
                OnSaveMesh(modelSaveName, 1);
                ShowFinishButton();
                HideSaveButton();
                HideSaveToolbar();
                
                // Line Edited out of order for check marks on save popups
                currentMessageState = MessageStates.SAVE_SUCCESS;
                
				// Added Save Filename
				savedFilename.text = modelSaveName;
            }
        }
        
        /// <summary>
        /// Runs the same save and toolbar steps as the no-conflict branch of OnSelectSaveFile,
        /// using the path that method stored.
        /// </summary>
        public void OnOverwriteModelConfirm()
        {
            OnSaveMesh(modelSaveName, 1);
            
            modelAlreadyExistDialog.SetActive(false);

			// Line Edited out of order for check marks on save popups
            currentMessageState = MessageStates.SAVE_SUCCESS;

            ShowFinishButton();
            HideSaveButton();
            HideSaveToolbar();
        }
        
        /// <summary>
        /// Reopens the save dialog so another name can be entered.
        /// </summary>
        public void OnOverwriteModelCancel()
        {
            modelAlreadyExistDialog.SetActive(false);
            OnShowSaveDialog();
        }
        
        /// <summary>
        /// Puts the toolbars back as they are after a save, without saving.
        /// </summary>
        public void SaveModelCanceledMessage()
        {
            HideSaveToolbar();
            ShowFinishButton();
            HideSaveButton();
        }
                
        /// <summary>
        /// Lets the user pick any path and format through the Windows save dialog and exports
        /// there; success or cancel is reported through currentMessageState.
        /// </summary>
        public void ShowWinSaveDialog()
        {
            // Get path to the Sense app folder
            string documentFolder = DirectoryMapper.GetDocumentsFolder();
            
            // Get path to the Sense document extension
            string senseDocExtFolder = DirectoryMapper.GetSenseDocumentExtensionPath();
            
            // Flip the slashes for windows path browsing.
            senseDocExtFolder = senseDocExtFolder.Replace("/", "\\");
            string fullSenseDocPath = documentFolder + senseDocExtFolder;
            
            // Create windows explorer dialog to select filepath to save.
            string senseFileFilter = "OBJ Files\0*.obj\0STL Files\0*.stl\0PLY Files\0*.ply\0VRML Models\0*.wrl\0";
            // The filter lists description and pattern pairs separated by \0, ending with a final
            // \0, as the Win32 save dialog expects; *.obj is the default extension. The full
            // chosen path, extension included, is passed to SaveMesh.
            string selectedFilename = WinFileDialog.GetSaveFileName( fullSenseDocPath, String.Empty, senseFileFilter, "*.obj");
            
            // A null or empty result means the dialog was dismissed, which is reported as
            // EXPORT_FAILED.
            if (!string.IsNullOrEmpty(selectedFilename))
            {
                // clearDirtyFlag is false, so an export does not count as saving the mesh.
                OnSaveMesh(selectedFilename, 1, false);
				
				// Line Edited out of order for check marks on save popups
                currentMessageState = MessageStates.EXPORT_SUCCESS;

				if (msgBar != null) {
					msgBar.SetTip(selectedFilename);
				}
            }
            else
            {
				// Line Edited out of order for check marks on save popups
                currentMessageState = MessageStates.EXPORT_FAILED;
            }
        }

        /// <summary>
        /// Opens the in-app save dialog, whose confirm path is OnSelectSaveFile.
        /// </summary>
        public void ShowSenseSaveDialog()
        {
            HideShareToolbar();
            saveDialogLayer.SetActive(true);
        }
        
        /// <summary>
        /// Shared by the save, overwrite, export and freeform quit paths; filePath and units go
        /// straight to ScanApplication.SaveMesh, and the dirty flag is cleared only when
        /// clearDirtyFlag is true.
        /// </summary>
        public void OnSaveMesh(string filePath, int units, bool clearDirtyFlag = true)
        {
            scanApplication.SaveMesh(filePath, units);
            if(clearDirtyFlag) {
                scanApplication.SetMeshDirty(false);
            }
        }
        
        /// <summary>
        /// Starts a deferred load: this shows the wait panel and sets the counter, and
        /// LoadMeshWatch loads the file three Updates later.
        /// </summary>
        public void OpenMesh(string fileName)
        {
            // The undo history is purged first so it does not carry over to the mesh being
            // replaced.
            ADPUndo.Purge();
            ShowEditInterface();
            modalWaitPanel.SetActive(true);
            // SendMessage calls SetMessage with this argument on every component of the panel that
            // has such a method.
            modalWaitPanel.SendMessage("SetMessage", "Loading_File");

            loadMeshState = 1;
            loadedMeshFileName = fileName;
        }
        
        public void ShowConfirmLoseChangesDialogInterface()
        {
            confirmLoseChangesDialogLayer.SetActive(true);
        }
        
        // Edit Mode button pressed states
        enum MultiButtonStates
        {
            NORMAL,
            SELECTED,
            /// <summary>
            /// No Set...ButtonState switch has a DISABLED case, so passing it leaves both objects
            /// unchanged.
            /// </summary>
            DISABLED
        };
        
        /// <summary>
        /// Shows the plain or pressed crop button; the seven setters below follow the same pattern
        /// for their own tool.
        /// </summary>
        private void SetCropButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    cropButton.SetActive(true);
                    cropButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    cropButton.SetActive(false);
                    cropButtonPressed.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// Same two-object switch for the trim tool.
        /// </summary>
        private void SetTrimButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    trimButton.SetActive(true);
                    trimButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    trimButton.SetActive(false);
                    trimButtonPressed.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// Same two-object switch for the erase tool.
        /// </summary>
        private void SetEraseButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    eraseButton.SetActive(true);
                    eraseButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    eraseButton.SetActive(false);
                    eraseButtonPressed.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Same two-object switch for the solidify tool.
        /// </summary>
        private void SetSolidifyButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    solidifyButton.SetActive(true);
                    solidifyButtonPressed.SetActive(false);
                    break;

                case MultiButtonStates.SELECTED:
                    solidifyButton.SetActive(false);
                    solidifyButtonPressed.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// Same two-object switch for the color tool.
        /// </summary>
        private void SetColorButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    colorButton.SetActive(true);
                    colorButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    colorButton.SetActive(false);
                    colorButtonPressed.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// Same two-object switch for the repair tool, which opens a submenu rather than an editor.
        /// </summary>
        private void SetRepairButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    repairButton.SetActive(true);
                    repairButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    repairButton.SetActive(false);
                    repairButtonPressed.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// Same two-object switch for the surface tool.
        /// </summary>
        private void SetSurfaceButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    surfaceButton.SetActive(true);
                    surfaceButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    surfaceButton.SetActive(false);
                    surfaceButtonPressed.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Same two-object switch for the fill tool.
        /// </summary>
        private void SetFillButtonState(MultiButtonStates buttonState)
        {
            switch(buttonState)
            {
                case MultiButtonStates.NORMAL:
                    fillButton.SetActive(true);
                    fillButtonPressed.SetActive(false);
                    break;
                
                case MultiButtonStates.SELECTED:
                    fillButton.SetActive(false);
                    fillButtonPressed.SetActive(true);
                    break;
            }
        }
        
        // Returns false if any edit tools are in use, otherwise returns true
        public bool CloseAllEditors()
        {
            // Only one editor is open at a time; while it reports IsActive nothing is closed, and
            // the tool handlers that call this do nothing.
            if(mActiveEditorView != null)
            {
                if(mActiveEditorView.IsActive)
                {
                    // busy with an editor
                    return false;
                }
                else
                {
                    // Cancel is called while the component still exists. Unity's Destroy takes
                    // effect at the end of the frame, so the field is set to null right away and
                    // later calls in this frame see no editor.
                    mActiveEditorView.Cancel();
                    Destroy(mActiveEditorView as UnityEngine.Object);
                    mActiveEditorView = null;
                    
                    // Undoes what the tool handlers set: every button goes back to normal, the
                    // apply toolbar gives way to undo/redo, the color controls close, and the scan
                    // tab and finish button return.
                    SetCropButtonState(MultiButtonStates.NORMAL);
                    SetEraseButtonState(MultiButtonStates.NORMAL);
                    SetTrimButtonState(MultiButtonStates.NORMAL);
                    SetSolidifyButtonState(MultiButtonStates.NORMAL);
                    SetColorButtonState(MultiButtonStates.NORMAL);
                    SetSurfaceButtonState(MultiButtonStates.NORMAL);
                    
                    editSubMenuBar.SetActive(false);
                    SetRepairButtonState(MultiButtonStates.NORMAL);
                    SetFillButtonState(MultiButtonStates.NORMAL);
                    HideApplyToolbar();
                    ShowUndoRedoToolbar();
                    
                    colorControlsLayer.SetActive(false);
                    
                    applicationView.ShowScanTabInterface();
                    ShowFinishButton();
                }
            }
            else if (editSubMenuBar)
            {
               editSubMenuBar.SetActive(false);
               SetRepairButtonState(MultiButtonStates.NORMAL);
               HideUndoRedoToolbar();
            }
            // True whenever no busy editor remains, including when there was no editor at all.
            return true;
        }
        
        /// <summary>
        /// Share is refused while an editor is busy. In freeform mode the mesh is saved to the path
        /// given on the command line with units value 4 and the app quits (Application.Quit does
        /// nothing inside the Unity editor); otherwise the share toolbar opens.
        /// </summary>
        public void OnShowShareWindow()
        {
            if(CloseAllEditors())
            {
                if(applicationView.IsRunningInFreeformMode()) {
                    OnSaveMesh(applicationView.GetCommandArgFilePath(), 4, true);
                    Application.Quit();
                } else {
                    ShowShareToolbar();
                }
            }
        }
        
        public void OnUnselectShareWindow()
        {
            HideShareToolbar();
        }
        
        /// <summary>
        /// Subscribed in SetupEditorView: when the editor raises Completed, it is closed through
        /// the same path as a manual unselect.
        /// </summary>
        private void EditComplete(object sender, System.EventArgs args)
        {
            CloseAllEditors();
        }
        
        /// <summary>
        /// Must run right after mActiveEditorView is assigned. It passes the app and the wait panel
        /// to the editor, subscribes to Completed, and replaces undo/redo with the apply toolbar
        /// for editors that use an Apply button; CloseAllEditors restores undo/redo.
        /// </summary>
        public void SetupEditorView()
        {
            mActiveEditorView.SetApplication(scanApplication);
            mActiveEditorView.Completed += new System.EventHandler(EditComplete);
            mActiveEditorView.SetModalWaitPanel(modalWaitPanel);
            
            HideUndoRedoToolbar();
            if (mActiveEditorView.UsesApplyButton)
            {
                ShowApplyToolbar(); 
            }
        }
        
        /// <summary>
        /// Pattern shared by the tool handlers: close any idle editor, add the new editor
        /// component, wire it, press its button, then hide the scan tab and finish button;
        /// CloseAllEditors reverses each of these steps.
        /// </summary>
        public void OnCropMesh()
        {
            if(CloseAllEditors())
            {
                // Start crop editor
                mActiveEditorView = gameObject.AddComponent<CropEditorView>();
                
                SetupEditorView();
                
                SetCropButtonState(MultiButtonStates.SELECTED);
                applicationView.HideScanTabInterface();
                
                HideFinishButton();
            }
        }
        
        /// <summary>
        /// Unselecting just runs the close path, so a busy editor stays open.
        /// </summary>
        public void OnCropMeshUnselect ()
        {
            CloseAllEditors();
        }

        /// <summary>
        /// Same steps as OnCropMesh with the trim editor.
        /// </summary>
        public void OnTrimMesh()
        {
            if(CloseAllEditors())
            {
                // Start trim editor
                mActiveEditorView = gameObject.AddComponent<TrimEditorView>();
                
                SetupEditorView();
                
                SetTrimButtonState(MultiButtonStates.SELECTED);
                applicationView.HideScanTabInterface();
                
                HideFinishButton();
            }
        }
        
        public void OnTrimMeshUnselect()
        {
            CloseAllEditors();
        }
        
        /// <summary>
        /// Same steps as OnCropMesh with the erase editor.
        /// </summary>
        public void OnEraseMesh()
        {
            if(CloseAllEditors())
            {
                // Start erase editor
                mActiveEditorView = gameObject.AddComponent<EraseEditorView>();
                
                SetupEditorView();
                SetEraseButtonState(MultiButtonStates.SELECTED);
                applicationView.HideScanTabInterface();
                
                HideFinishButton();
            }
        }
        
        public void OnEraseMeshUnselect()
        {
            CloseAllEditors();
        }

        /// <summary>
        /// Unlike crop, trim and erase, this path leaves the scan tab and finish button as they
        /// are, and it presses the button before adding the editor.
        /// </summary>
        public void OnSolidifyMesh()
        {
            if(CloseAllEditors())
            {
                SetSolidifyButtonState(MultiButtonStates.SELECTED);
                
                mActiveEditorView = gameObject.AddComponent<SolidifyEditorView>();
                SetupEditorView();
            }
        }
        
        /// <summary>
        /// The color editor is added to colorControlsLayer, which is activated first, not to this
        /// object; Destroy in CloseAllEditors removes it from there and the layer is hidden again.
        /// </summary>
        public void OnColorMesh()
        {
            if(CloseAllEditors())
            {
                colorControlsLayer.SetActive(true);
                
                mActiveEditorView = colorControlsLayer.AddComponent<ColorEditorView>();
                SetupEditorView();
                
                SetColorButtonState(MultiButtonStates.SELECTED);
                applicationView.HideScanTabInterface();
                
                HideFinishButton();
            }
        }
        
        public void OnColorMeshUnselect()
        {
            CloseAllEditors();
        }
        
        /// <summary>
        /// No editor is created, so mActiveEditorView stays null and the next CloseAllEditors takes
        /// the editSubMenuBar branch.
        /// </summary>
        public void OnRepairMesh()
        {
            if(CloseAllEditors())
            {
                editSubMenuBar.SetActive(true);
                SetRepairButtonState(MultiButtonStates.SELECTED);
            }
        }

        /// <summary>
        /// Resets the whole toolbar look directly, without calling CloseAllEditors and without
        /// changing mActiveEditorView.
        /// </summary>
        public void OnRepairMeshUnselect()
        {
            // Unselect all tools
            SetCropButtonState(MultiButtonStates.NORMAL);
            SetEraseButtonState(MultiButtonStates.NORMAL);
            SetTrimButtonState(MultiButtonStates.NORMAL);
            SetSolidifyButtonState(MultiButtonStates.NORMAL);
            SetColorButtonState(MultiButtonStates.NORMAL);
            SetRepairButtonState(MultiButtonStates.NORMAL);
            SetFillButtonState(MultiButtonStates.NORMAL);
            SetSurfaceButtonState(MultiButtonStates.NORMAL);
            
            editSubMenuBar.SetActive(false);
            SetRepairButtonState(MultiButtonStates.NORMAL);
            HideApplyToolbar();
            ShowUndoRedoToolbar();
            
            colorControlsLayer.SetActive(false);
            applicationView.ShowScanTabInterface();
            ShowFinishButton();
        }
        
        /// <summary>
        /// Like solidify, this leaves the scan tab and finish button unchanged.
        /// </summary>
        public void OnSurfaceMesh()
        {
            if(CloseAllEditors())
            {
                SetSurfaceButtonState(MultiButtonStates.SELECTED);
                mActiveEditorView = gameObject.AddComponent<SurfaceEditorView>();
                SetupEditorView();
            }
        }

        /// <summary>
        /// Besides the usual tool steps, fill also opens the edit submenu, which CloseAllEditors
        /// hides again.
        /// </summary>
        public void OnFillMesh()
        {
            if(CloseAllEditors())
            {
                mActiveEditorView = gameObject.AddComponent<FillEditorView>();
                SetupEditorView();
                
                SetFillButtonState(MultiButtonStates.SELECTED);
                editSubMenuBar.SetActive(true);
                applicationView.HideScanTabInterface();
                
                HideFinishButton();
            }
        }
        
        public void OnFillMeshUnselect()
        {
            CloseAllEditors();
        }
        
        /// <summary>
        /// After undo or redo the ADP mesh has changed, so the mesh is marked dirty and the
        /// displayed Unity mesh is rebuilt from it.
        /// </summary>
        private void UpdateMesh()
        {
            scanApplication.SetMeshDirty(true);
            scanApplication.CreateUnityMeshFromADPMesh(scanApplication.GetADPMesh());
        }
        
        public void OnUndo()
        {
            ADPUndo.Undo();
            UpdateMesh();
        }

        public void OnRedo()
        {
            ADPUndo.Redo();
            UpdateMesh();
        }

        /// <summary>
        /// Does nothing without an open editor; after Apply the mesh counts as changed.
        /// </summary>
        public void OnApply()
        {
            if(mActiveEditorView != null)
            {
                mActiveEditorView.Apply();
                scanApplication.SetMeshDirty(true);
            }
        }

        /// <summary>
        /// Opens the print app download page in the default browser.
        /// </summary>
        public void OnGetPrintApp()
        {
            Application.OpenURL("http://www.elnetro.com/shop/cube/downloads");
        }

        /// <summary>
        /// Starts the cubify flow only when the network is available; otherwise the network dialog
        /// is shown instead.
        /// </summary>
        public void OnConnectToCubify()
        {
            HideShareToolbar();
            if(Syrevex.Social.Instance.IsInternetAvailable()) {
                StartCubifyConnectProcess();
            } else {
                Syrevex.Social.Instance.NetworkOpenDialog();
            }
        }
        
        // Uploading
        
        protected void StartCubifyConnectProcess()
        {
            // oldCubifyState is cleared so UpdateCubifyProcess sees a change and runs the
            // StartConnect step on the next Update, even if cubifyState already was StartConnect.
            cubifyState = "StartConnect";
            oldCubifyState = "";
            userIsUploadingToCubify = true;
        }
        
        protected void UpdateCubifyProcess()
        {
            // Each state's actions run once: the old state is recorded on entry, and nothing more
            // happens until a handler assigns a new cubifyState. The order is StartConnect, then
            // CubifyUploadDialog after OnLoginToCubify, then CubifyUploadFinish after
            // HandleUploadToCubify.
            if (cubifyState != oldCubifyState)
            {
                if (cubifyState == "StartConnect")
                {
                    cubifyConnection = SocialMediaManager.instance.GetCubifyConnection();
                    oldCubifyState = "StartConnect";
                    cubifyLoginDialog.SetActive(true);
                    CubifyErrorMessage.SetActive(false);
                    // The login dialog is shown first, and then its CubifyLogin component's
                    // CubifyAlreadyLogin method is called.
                    cubifyLoginDialog.GetComponent<CubifyLogin>().CubifyAlreadyLogin();
                }
                else if (cubifyState == "CubifyUploadDialog")
                {
                    oldCubifyState = "CubifyUploadDialog";
                    cubifyUploadDialog.SetActive(true);
                }
                else if (cubifyState == "CubifyUploadFinish")
                {
                    oldCubifyState = "CubifyUploadFinish";
                    cubifyUploadCompleteDialog.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Sends the typed name and password to the connection and moves the machine to
        /// CubifyUploadDialog, which Update shows on the next frame.
        /// </summary>
        public void OnLoginToCubify()
        {
            OnScreenKeyboard.Hide();
            cubifyConnection = SocialMediaManager.instance.GetCubifyConnection();
            cubifyConnection.CubifyLogin(cubifyUserName.value, cubifyPassword.value);
            cubifyState = "CubifyUploadDialog";
            cubifyLoginDialog.SetActive(false);
            CubifyErrorMessage.SetActive(false);
        }

        /// <summary>
        /// Sets the connection prompt back to UPLOAD and stops the machine by clearing
        /// userIsUploadingToCubify.
        /// </summary>
        public void OnCancelLoginToCubify()
        {
            OnScreenKeyboard.Hide();
            cubifyConnection = SocialMediaManager.instance.GetCubifyConnection();
            cubifyConnection.CubifyPrompt = "UPLOAD";
            
            userIsUploadingToCubify = false;
            cubifyLoginDialog.SetActive(false);
            CubifyErrorMessage.SetActive(false);
        }

        /// <summary>
        /// Switches the dialog to its progress view and lets the coroutine finish the step.
        /// </summary>
        public void OnUploadToCubify()
        {
            cubifyUploadInterface.SetActive(false);
            cubifyUploadProgressInterface.SetActive(true);
            
            StartCoroutine(HandleUploadToCubify());
        }

        /// <summary>
        /// Restores the input view for next time, closes the dialog and stops the machine.
        /// </summary>
        public void OnCancelUploadToCubify()
        {
            cubifyUploadInterface.SetActive(true);
            cubifyUploadProgressInterface.SetActive(false);
            cubifyUploadDialog.SetActive(false);
            
            userIsUploadingToCubify = false;
        }

        public void OnUploadCompleteToCubify()
        {
            cubifyUploadCompleteDialog.SetActive(false);
            
            userIsUploadingToCubify = false;
        }

        /// <summary>
        /// Waits five seconds, then puts the upload dialog back to its input view and closes it;
        /// the CubifyUploadFinish state makes the next Update show the completion dialog.
        /// </summary>
        IEnumerator HandleUploadToCubify()
        {
            yield return new WaitForSeconds(5);
            cubifyUploadInterface.SetActive(true);
            cubifyUploadProgressInterface.SetActive(false);
            cubifyUploadDialog.SetActive(false);
            
            cubifyState = "CubifyUploadFinish";
        }

        /// <summary>
        /// Empties persistentDataPath/temp/cubify, writes the rotated mesh there as
        /// &lt;fileName&gt;.obj, zips every file in the folder into &lt;fileName&gt;.zip in the
        /// same folder, and sends that path to callback's CubifyZipURL.
        /// </summary>
        public void OnCubifyUploadZip(string fileName, GameObject callback)
        {
            string tempPath = Application.persistentDataPath + "/temp/cubify/";
            uploadedModelId = string.Empty;
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            else
            {
                // Delete all model files in the directory that might remain from previous uploads
                string[] modelFiles2 = Directory.GetFiles(tempPath, "*.*");
                // Only files are deleted; subfolders are left in place.
                foreach (string filePathName in modelFiles2)
                {
                    File.Delete(filePathName);
                }
            }
            // Export mesh in .obj format
            scanApplication.SaveRotatedMesh(tempPath + "/" +  fileName + ".obj", 1);
            
            // Copy mesh files to temp directory zip content
            string exportZipPath = tempPath + fileName + ".zip";
            // The zip holds whatever files the folder has after the save, which can be more than
            // the .obj. The file list is read before the zip is written, so the zip does not
            // include itself.
            int fileCount = Directory.GetFiles(tempPath).Length;
            if (fileCount > 0)
            {
                string[] modelFiles = new string[fileCount];
                int fileIndex = 0;
                foreach (string filePathName in Directory.GetFiles(tempPath, "*.*"))
                {
                    modelFiles[fileIndex] = filePathName;
                    fileIndex++;
                }
                ZipUtil.Zip(exportZipPath, modelFiles);
                // Nothing is sent when the folder is empty, so the callback only hears about a zip
                // that was written.
                callback.SendMessage("CubifyZipURL", exportZipPath);
            }
        }
        
		/// <summary>
		/// Same steps as OnCubifyUploadZip, but the callback method name is a parameter; ZipFile
		/// calls it with "file", which produces temp/cubify/file.zip, the path DoSketchfabUpload
		/// uploads.
		/// </summary>
		public void CreateZip(string fileName, string sFunction,GameObject callback)
		{
			string tempPath = Application.persistentDataPath + "/temp/cubify/";
			uploadedModelId = string.Empty;
			if (!Directory.Exists(tempPath))
			{
				Directory.CreateDirectory(tempPath);
			}
			else
			{
				// Delete all model files in the directory that might remain from previous uploads
				string[] modelFiles2 = Directory.GetFiles(tempPath, "*.*");
				foreach (string filePathName in modelFiles2)
				{
					File.Delete(filePathName);
				}
			}
			// Export mesh in .obj format
			scanApplication.SaveRotatedMesh(tempPath + "/" +  fileName + ".obj", 1);
			
			// Copy mesh files to temp directory zip content
			string exportZipPath = tempPath + fileName + ".zip";
			int fileCount = Directory.GetFiles(tempPath).Length;
			if (fileCount > 0)
			{
				string[] modelFiles = new string[fileCount];
				int fileIndex = 0;
				foreach (string filePathName in Directory.GetFiles(tempPath, "*.*"))
				{
					modelFiles[fileIndex] = filePathName;
					fileIndex++;
				}
				ZipUtil.Zip(exportZipPath, modelFiles);
				callback.SendMessage(sFunction, exportZipPath);
			}
		}

		// This version sets the file path to the input directory rather than the 
		// generated user directory. Does not create a zip
		public void CreateBellHead(string dir, string fileName, string sFunction,GameObject callback)
		{		
			// The directory is used as given; it is neither created nor emptied first, and the
			// callback receives the .obj path.
			scanApplication.SaveRotatedMesh(dir + "//" +  fileName + ".obj", 1);
			callback.SendMessage(sFunction, dir + "/" +  fileName + ".obj");
		}

        
        /// <summary>
        /// Closes the share toolbar and share layer, then starts the share machine only when the
        /// network is available.
        /// </summary>
        public void OnConnectToSketchfab()
        {
            HideShareToolbar();
            shareUILayer.SetActive(false);
            if(Syrevex.Social.Instance.IsInternetAvailable()) {
                StartShareProcess();
            } else {
                Syrevex.Social.Instance.NetworkOpenDialog();
            }
        }
        
        // Sharing

        private string uploadedModelId = string.Empty;
        
        /// <summary>
        /// Clearing oldLocalState makes the StartShare step run on the next Update.
        /// </summary>
        protected void StartShareProcess()
        {
            localState = "StartShare";
            oldLocalState = "";
            userIsSharingModel = true;
        }
        
        protected void UpdateShareProcess()
        {
            // Runs a state's actions once on entry. The order is StartShare, then
            // CheckSketchfabAuth after OnShare, ShowShareDialog after OnSketchfabAuthorized,
            // ShowFacebookShareDialog when polling reports success, and ShareComplete after
            // OnSharedModelWithFacebook; polling sets UploadFailed after too many retries.
            if (localState != oldLocalState)
            {
                if (localState == "StartShare")
                {
                    oldLocalState = "StartShare";
                    startShareDialog.SetActive(true);
                    
                    sketchfabConnection = SocialMediaManager.instance.GetSketchfabConnection();
                    // The logout button is shown only when a connection already exists.
                    if (sketchfabConnection.IsConnected())
                    {
                        sketchfabLogoutButton.SetActive(true);
                    }
                    else
                    {
                        sketchfabLogoutButton.SetActive(false);
                    }
                }
                else if (localState == "CheckSketchfabAuth")
                {
                    oldLocalState = "CheckSketchfabAuth";
                    sketchfabAuthDialog.SetActive(true);
                    // The login dialog calls OnSketchfabAuthorized once authorization succeeds,
                    // which advances the machine.
                    sketchfabLoginDialogWin.SetCallbackOnAuthorized(new SketchfabLoginDialogWin.OnAuthorizedEvent(OnSketchfabAuthorized));
                }
                else if (localState == "ShowShareDialog")
                {
                    oldLocalState = "ShowShareDialog";
                    ShowFacebookShareDialog();
                }
                else if (localState == "ShowFacebookShareDialog")
                {
                    oldLocalState = "ShowFacebookShareDialog";
                    facebookShareDialog.SetActive(true);
                    // uploadedModelId is the id returned by UploadModel in
                    // UploadZipFileToSketchUp.
                    facebookShareDialogWin.ShareModelURL(uploadedModelId);
                    facebookShareDialogWin.SetCallbackSharedModel(new FacebookShareDialogWin.OnSharedModelEvent(OnSharedModelWithFacebook));
                }
                else if (localState == "UploadFailed")
                {
                    
                }
                else if (localState == "ShareComplete")
                {
                    // ShareComplete shows the finish dialog; OnCloseShareFinishDialog closes it
                    // and stops the machine.
                    oldLocalState = localState;
                    finishShareDialog.SetActive(true);
                }
            }
        }
        
        /// <summary>
        /// Closing the start dialog and setting the next state is enough; Update shows the auth
        /// dialog on the next frame.
        /// </summary>
        public void OnShare()
        {
            startShareDialog.SetActive(false);
            localState = "CheckSketchfabAuth";
        }
        
        public void OnCancelShare()
        {
            startShareDialog.SetActive(false);
            userIsSharingModel = false;
        }
        
        public void OnSketchfabAuthorized()
        {
            sketchfabAuthDialog.SetActive(false);
            localState = "ShowShareDialog";
        }
        
        /// <summary>
        /// Shows the progress view with only the pending label visible, then hands the file work to
        /// a coroutine.
        /// </summary>
        public void OnFacebookShareModel(string fileName, string description)
        {
            sketchfabUploadInterface.SetActive(false);
            sketchfabUploadProgressInterface.SetActive(true);
            errorLabel_BlankFilename.SetActive(false);
            label_UploadPending.SetActive(true);
            label_UploadProcessing.SetActive(false);
            label_UploadSucceeded.SetActive(false);
            label_UploadFailed.SetActive(false);
            StartCoroutine(PrepFacebookShareModel(fileName, description));
        }

        /// <summary>
        /// Same temp-folder, save and zip steps as CreateZip, but in
        /// persistentDataPath/temp/sketchfab and spread over frames with waits. uploadedModelId is
        /// cleared at the start, so the share dialog never sees an id from an earlier upload.
        /// </summary>
        IEnumerator PrepFacebookShareModel(string fileName, string description)
        {
            string tempPath = Application.persistentDataPath + "/temp/sketchfab/";
            uploadedModelId = string.Empty;
            yield return new WaitForSeconds(0.3f);
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }
            else
            {
                // Delete all model files in the directory that might remain from previous uploads
                string[] modelFiles2 = Directory.GetFiles(tempPath, "*.*");
                foreach (string filePathName in modelFiles2)
                {
                    File.Delete(filePathName);
                }
            }
            
            yield return new WaitForEndOfFrame();
            
            // Export mesh in .obj format
            scanApplication.SaveRotatedMesh(tempPath + "/" +  fileName + ".obj", 1);
            
            
            // Create Sketchfab Connection
            SketchfabConnection sketchfabConnection = SocialMediaManager.instance.GetSketchfabConnection();
            
            // Copy mesh files to temp directory zip content
            string exportZipPath = tempPath + fileName + ".zip";
            int fileCount = Directory.GetFiles(tempPath).Length;
            if (fileCount > 0)
            {
                string[] modelFiles = new string[fileCount];
                int fileIndex = 0;
                foreach (string filePathName in Directory.GetFiles(tempPath, "*.*"))
                {
                    modelFiles[fileIndex] = filePathName;
                    fileIndex++;
                }
                
                yield return new WaitForEndOfFrame();

                ZipUtil.Zip(exportZipPath, modelFiles);
                
                // The upload runs in its own coroutine, which waits until the zip file exists.
                StartCoroutine(UploadZipFileToSketchUp(exportZipPath, fileName));
            }
            yield return null;
        }
        
        public void OnFacebookCancelShareModel()
        {
            HideFacebookShareDialog();
        }
        
        /// <summary>
        /// Stops the status polling started by UploadZipFileToSketchUp; an upload request already
        /// sent is not recalled here.
        /// </summary>
        public void OnCancelUpload()
        {
            HideFacebookShareDialog();
            StopCoroutine(pollCoroutine);
        }
        
        
        
        /// <summary>
        /// Opens the upload dialog in its input view rather than the progress view.
        /// </summary>
        public void ShowFacebookShareDialog()
        {
            facebookUploadDialog.SetActive(true);
            sketchfabUploadInterface.SetActive(true);
            sketchfabUploadProgressInterface.SetActive(false);
        }
        
        public void HideFacebookShareDialog()
        {
            facebookUploadDialog.SetActive(false);
        }
        
        public void OnSharedModelWithFacebook()
        {
            facebookShareDialog.SetActive(false);
            localState = "ShareComplete";
        }
        
        public void OnCloseShareFinishDialog()
        {
            finishShareDialog.SetActive(false);
            userIsSharingModel = false;
        }

        /// <summary>
        /// Clears the stored access token by passing null for both values.
        /// </summary>
        public void OnClearCache()
        {
            sketchfabConnection = SocialMediaManager.instance.GetSketchfabConnection();
            sketchfabConnection.SetAccessToken(null, null);
        }
        
        
        
        /// <summary>
        /// Asks for the status every 5 seconds. PENDING, PROCESSING and any other value each add
        /// one retry, so after 50 retries, about 250 s, the dialog closes and the machine moves to
        /// UploadFailed; SUCCEEDED closes the dialog and moves it to ShowFacebookShareDialog.
        /// </summary>
        IEnumerator PollModelUploadStatus(string modelId)
        {
            SketchfabConnection sketchfabConnection = SocialMediaManager.instance.GetSketchfabConnection();
            string processingStatus = "";
            int retry = 0;
            int maxRetries = 50;
            float retryTimeout = 5.0f;
            bool continueCoroutine = true;
            
            sketchfabUploadInterface.SetActive(false);
            sketchfabUploadProgressInterface.SetActive(true);
            
            while (continueCoroutine)
            {
                processingStatus = sketchfabConnection.GetUploadStatus(modelId);
                
                // All status labels are hidden first so that only the label for this poll is
                // shown.
                errorLabel_BlankFilename.SetActive(false);
                label_UploadPending.SetActive(false);
                label_UploadProcessing.SetActive(false);
                label_UploadSucceeded.SetActive(false);
                label_UploadFailed.SetActive(false);
                
                if (processingStatus == "PENDING")
                {
                    retry++;
                    label_UploadPending.SetActive(true);
                }
                else if (processingStatus == "PROCESSING")
                {
                    retry++;
                    label_UploadProcessing.SetActive(true);
                }
                else if (processingStatus == "SUCCEEDED")
                {
                    continueCoroutine = false;
                    HideFacebookShareDialog();
                    localState = "ShowFacebookShareDialog";
                    label_UploadSucceeded.SetActive(false);
                }
                else
                {
                    retry++;
                    label_UploadFailed.SetActive(true);
                }
                
                // Checked after every status other than SUCCEEDED, so a stream of failure statuses
                // also ends polling after 50 polls.
                if (retry >= maxRetries)
                {
                    continueCoroutine = false;
                    HideFacebookShareDialog();
                    localState = "UploadFailed";
                }
                // The wait runs even after the loop has decided to stop, so the coroutine ends 5 s
                // after its last poll.
                yield return new WaitForSeconds(retryTimeout);
            }
        }
        
        /// <summary>
        /// Checks every frame until the zip exists, uploads it once, and stores the polling
        /// coroutine in pollCoroutine so OnCancelUpload can stop it.
        /// </summary>
        IEnumerator UploadZipFileToSketchUp(string filePath, string fileName)
        {
            bool fileNotUploading = true;
            SketchfabConnection sketchfabConnection = SocialMediaManager.instance.GetSketchfabConnection();
            while (fileNotUploading)
            {
                if (File.Exists(filePath))
                {
                    yield return new WaitForEndOfFrame();
                    
                    uploadedModelId = sketchfabConnection.UploadModel(filePath, fileName);

                    pollCoroutine = PollModelUploadStatus(uploadedModelId);
                    StartCoroutine(pollCoroutine);
                    fileNotUploading = false;
                }
                yield return null;
            }
        }

        // Print3D Support
        public void On3DPrint()
        {
            // If a print app is installed, this empties temp/cubify, writes the mesh for printing
            // to model2print.obj there, and launches printing; any result other than Success, or
            // no installed app, shows the no-printer dialog. Emptying temp/cubify also deletes any
            // zip left there by CreateZip or OnCubifyUploadZip.
            HideShareToolbar();
            
            if(scanApplication.IsPrintInstalled())
            {
                string tempPath = Application.persistentDataPath + "/temp/cubify/";
                string outputInterfacePath = tempPath + "/model2print.obj";
                
                // Create temp directory if not exists
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                else
                {
                    // Delete all model files in the directory that might remain from previous upload
                    string[] modelFiles = Directory.GetFiles(tempPath, "*.*");
                    foreach (string filePathName in modelFiles)
                    {
                        File.Delete(filePathName);
                    }
                }
                
                scanApplication.SaveMeshForPrinting(outputInterfacePath, 1);
                
                ScanApplication.LaunchPrintResult prntResult = scanApplication.LaunchPrint(outputInterfacePath, String.Empty);
                if(prntResult != ScanApplication.LaunchPrintResult.Success)
                {
                    ShowNoPrinterFoundDialogInterface();
                }
            }
            else
            {
                ShowNoPrinterFoundDialogInterface();
            }
        }
        
        public void ShowNoPrinterFoundDialogInterface()
        {
            noPrinterFoundDialogLayer.SetActive(true);
        }

        // Screen recording support methods
        public void HideFullGUI() {
            // Hides the panels that would otherwise appear in a screenshot; ShowFullGUI turns them
            // back on.
            editBar.SetActive(false);
            topToolbarPanel.SetActive(false);
            undoMenubarPanel.SetActive(false);
            messagePanel.SetActive(false);
            shareMenuBar.SetActive(false);
            scanUILayer.SetActive(false);
            scanTab.SetActive(false);
            
        }
        
        public void ShowFullGUI() {
            // Besides restoring the panels, this closes the share toolbar and resets the finish
            // button pair, whatever their state was before hiding.
            editBar.SetActive(true);
            topToolbarPanel.SetActive(true);
            undoMenubarPanel.SetActive(true);
            messagePanel.SetActive(true);
            shareMenuBar.SetActive(true);
            shareToolbar.SetActive(false);
            scanUILayer.SetActive(true);
            scanTab.SetActive(true);
            
            finishButton.SetActive(true);
            finishButtonSelected.SetActive(false);
        }

        public void OnScreenshot()
        {
            // Runs as a coroutine so the GUI can be hidden and a frame rendered before the
            // capture.
            StartCoroutine(CaptureScreen());
        }

        public IEnumerator CaptureScreen() {
            // The first yield lets the current frame finish; hiding the GUI and then waiting for
            // the end of a frame means a frame without the GUI is drawn before the dialog opens.
            yield return null;
            
            // Hide GUI
            HideFullGUI();
            
            yield return new WaitForEndOfFrame();
            
            string documentFolder = DirectoryMapper.GetDocumentsFolder();
            string senseDocExtFolder = DirectoryMapper.GetSenseDocumentExtensionPath();
            // Flip the slashes for windows path browsing.
            senseDocExtFolder = senseDocExtFolder.Replace("/", "\\");
            // Snapshots default to a Snapshot folder inside the app's documents folder, with
            // backslashes for the Windows dialog.
            string senseDocFolder = documentFolder + senseDocExtFolder + "\\Snapshot";
            string senseFileFilter = "PNG Files\0*.png\0";
            string selectedFilename = WinFileDialog.GetSaveFileName(senseDocFolder, string.Empty, senseFileFilter, "*.png");
            if(!string.IsNullOrEmpty(selectedFilename))
            {
                Application.CaptureScreenshot(selectedFilename);
                // The capture is taken at the end of a frame: show the interface only after it.
                yield return new WaitForEndOfFrame();
                currentMessageState = MessageStates.SNAPSHOT_SUCCESS;
				if (msgBar != null) {
					msgBar.SetTip(selectedFilename);
				}
            }
            else
            {
               // A dismissed dialog is reported as SNAPSHOT_FAILED; the GUI is still restored
               // below.
               currentMessageState = MessageStates.SNAPSHOT_FAILED; 
            }
            
            // Show GUI
            ShowFullGUI();
            yield break;
        }		
		
		
#region SkectchfabUpload

		public static bool IsValidEmail(string email)
		{
			string ValidEmailAddressRegex = @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$";
			Regex regex = new Regex(ValidEmailAddressRegex, RegexOptions.IgnoreCase);
			return regex.IsMatch(email);
		}
		
		/// <summary>
		/// Checks only the length: any 32-character string passes and a 31-character one fails. A
		/// null token throws.
		/// </summary>
		public static bool IsValidAPIToken(string APIToken)
		{
			if ((APIToken.Length == 32)
				) {
				return (true);
			}
			return (false);
		}

		/// <summary>
		/// Help panel shown before the login dialog; ShowSketchFabLoginDialog hides it again.
		/// </summary>
		public GameObject ShowAPITokenHelp;
		// Precursor to gettting sketchfab email and password
		public void OnShowAPITokenHelp () {
			ShowAPITokenHelp.SetActive(true);
		}
		
		/// <summary>
		/// The validity checks only write to the log; the dialog is filled with the stored email
		/// and token and opened either way.
		/// </summary>
		public void ShowSketchFabLoginDialog()
		{
			ShowAPITokenHelp.SetActive(false);
			string stringValue = scanApplication.senseInfo.settingsInfo.user_email;
			if (IsValidEmail(stringValue))
			{
				UnityEngine.Debug.Log("EMail is valid");
			}
			else
			{
				UnityEngine.Debug.Log("EMail is not valid");
			}
			stringValue = scanApplication.senseInfo.settingsInfo.user_api_token;
			if (IsValidAPIToken(stringValue))
			{
				UnityEngine.Debug.Log("API Token is valid");
			}
			else
			{
				UnityEngine.Debug.Log("API Token is not valid");
			}
			SketchFabEMail.value = scanApplication.senseInfo.settingsInfo.user_email;
			SketchFabAPIToken.value = scanApplication.senseInfo.settingsInfo.user_api_token;
			SketchFabLoginDialog.SetActive(true);
		}
		
		// Helper Function
		
		public static string GetParentDirectory(string path, int parentCount)
		{
			// Empty input or a count below 1 returns path unchanged; otherwise each level strips
			// one segment with Path.GetDirectoryName. For example, count 2 on a/b/c gives a. Past
			// the root GetDirectoryName returns null, and null then comes back unchanged.
			if (string.IsNullOrEmpty(path) || parentCount < 1) return path;
			string parent = Path.GetDirectoryName(path);
			if (--parentCount > 0)
			{
				return GetParentDirectory(parent, parentCount);
			}
			return parent;
		}

		/// <summary>
		/// Blanks the five modelInfo fields, including model_UID, which Update reads after an
		/// upload to decide success.
		/// </summary>
		public void clearModelInfo()
		{
			// Clear Model Information as it might harm the process.
			scanApplication.sketchfabInfo.modelInfo.model_Uploadfile = String.Empty;
			scanApplication.sketchfabInfo.modelInfo.model_Name = String.Empty;
			scanApplication.sketchfabInfo.modelInfo.model_Description = String.Empty;
			scanApplication.sketchfabInfo.modelInfo.model_Tags = String.Empty;
			scanApplication.sketchfabInfo.modelInfo.model_UID = String.Empty;
		}



		/// <summary>
		/// Decides whether the email and token need checking by the external helper, runs it if so,
		/// and saves the account once it is verified. Changed input is checked for format and then
		/// verified by the helper. Unchanged input that was already verified skips the helper, and
		/// unchanged input that was never verified goes to the helper again.
		/// </summary>
		public void SaveSketchfabLogin() 
		{
			bool bEMailIsValid = false; // to be set by user input
			bool bAPITokenIsValid = false;
			bool bUserEnteredInformation = false;
			sketchfab_warn1.SetActive(false);
			sketchfab_warn2.SetActive(false);
			// Changed input always clears user_api_valid. Well-formed input is stored unverified
			// and both ini files are written before the helper runs; malformed input shows warn1
			// and sets bUserEnteredInformation, which keeps warn2 from also appearing.
			if ((scanApplication.senseInfo.settingsInfo.user_email != SketchFabEMail.value) || 
			    (scanApplication.senseInfo.settingsInfo.user_api_token != SketchFabAPIToken.value))
			{
				// We need to reset the api flag if email/token changes.
				scanApplication.senseInfo.settingsInfo.user_api_valid = false;
				if(IsValidEmail(SketchFabEMail.value) && IsValidAPIToken(SketchFabAPIToken.value))
				{
					// Clear Model Info
					clearModelInfo();
					scanApplication.sketchfabInfo.accountInfo.account_user_email = SketchFabEMail.value; 
					scanApplication.sketchfabInfo.accountInfo.account_user_apitoken = SketchFabAPIToken.value;
					scanApplication.sketchfabInfo.accountInfo.account_verified = false;
					// Save user input
					scanApplication.senseInfo.settingsInfo.user_email = SketchFabEMail.value;
					scanApplication.senseInfo.settingsInfo.user_api_token = SketchFabAPIToken.value;
					scanApplication.UpdateIniFile();
					scanApplication.UpdateSIniFile();
					bEMailIsValid = true;
				}
				else 
				{
					sketchfab_warn1.SetActive(true);
					// Recheck all fields.
					bEMailIsValid = false;
					bUserEnteredInformation = true;
				}
			}
			else 
			{
				// With unchanged input the result depends on the stored flag: already valid goes
				// straight to the save step, and not yet valid runs the helper again.
				if (scanApplication.senseInfo.settingsInfo.user_api_valid != false) 
				{
					// Skip Check API
					bEMailIsValid = false;
					bAPITokenIsValid = true;
				}					
				else
				{
					bEMailIsValid = true;
					bAPITokenIsValid = false;
				}
			}
			
			
			if (bEMailIsValid)
			{
				// Capture Return Values
				string listpath = Application.persistentDataPath+ "/system/";
				string fullPath = listpath + "SketchfabInfo.xml";
				// The helper is expected in the folder that contains the app's data folder.
				string dirPath = GetParentDirectory(Application.dataPath, 1);
				Process SketchfabProcess = new Process();
				ProcessStartInfo SketchfabInterface = new ProcessStartInfo();
				SketchfabInterface.FileName = dirPath+"/SketchfabConnection.exe";  // if we go external exe
				SketchfabInterface.UseShellExecute = true;                          // if we go external exe
				// Spaces in the xml path are replaced with %20 so the path is passed as one
				// argument without spaces.
				SketchfabInterface.Arguments = fullPath.Replace(" ", "%20");
				SketchfabProcess.StartInfo = SketchfabInterface;
				SketchfabProcess.Start();
				SketchfabProcess.PriorityClass = ProcessPriorityClass.Normal;
				// WaitForExit blocks the calling thread, so the Unity frame loop stalls until the
				// helper exits.
				SketchfabProcess.WaitForExit();
				// finished.
				// Read back SketchfabInfo directly
				scanApplication.sketchfabInfo.ReadXML(fullPath);
				// Check our return values for success/failure
				bAPITokenIsValid = scanApplication.sketchfabInfo.accountInfo.account_verified;
			}
			
			// Stores the values as verified, clears any model info the helper may have written,
			// and closes the dialog.
			if (bAPITokenIsValid)
			{
				// Save user input
				scanApplication.senseInfo.settingsInfo.user_email = SketchFabEMail.value;
				scanApplication.senseInfo.settingsInfo.user_api_token = SketchFabAPIToken.value;
				scanApplication.senseInfo.settingsInfo.user_api_valid = true;
				scanApplication.UpdateIniFile();
				// Clear Model Info as it may have been changed by the process.
				clearModelInfo();
				// Config the SketchfabInfo with confirmation settings
				scanApplication.sketchfabInfo.accountInfo.account_user_email = SketchFabEMail.value; 
				scanApplication.sketchfabInfo.accountInfo.account_user_apitoken = SketchFabAPIToken.value;
				scanApplication.sketchfabInfo.accountInfo.account_verified = true;
				// Save user input
				scanApplication.UpdateSIniFile();
				SketchFabLoginDialog.SetActive(false);
			}
			else
			{
				// warn2 appears only for well-formed input that failed verification; malformed
				// input has already shown warn1.
				if (!bUserEnteredInformation)
				{
					// The input was well formed, but the test failed. Throw a Warning.
					sketchfab_warn2.SetActive(true);
				}
			}
		}
		
		public void SketchFabLoginClose() 
		{
			SketchFabLoginDialog.SetActive(false);
		}

		// Open a direct link to page
		public void LaunchSketchfabURL(){
			// Opens the Sketchfab signup page in the default browser.
			Application.OpenURL("https://sketchfab.com/signup");
		}
		
		/// <summary>
		/// SketchFabUpload is the upload form opened by OnSketchfabUpload and closed by
		/// DoSketchfabUpload; warn1 marks malformed login input and warn2 a failed verification.
		/// </summary>
		public GameObject SketchFabUpload;
		public GameObject sketchfab_warn1;
		public GameObject sketchfab_warn2;
		
		
		/// <summary>
		/// Login inputs read by SaveSketchfabLogin and prefilled by ShowSketchFabLoginDialog; the
		/// three model inputs feed DoSketchfabUpload.
		/// </summary>
		public UIInput SketchFabEMail;
		public UIInput SketchFabAPIToken;
		public UIInput ModelName;
		public UIInput ModelDescription;
		public UIInput ModelTags;
		
		/// <summary>
		/// Waits one second, then builds temp/cubify/file.zip and sends its path to the
		/// QueueUploadFile method of the components on this object.
		/// </summary>
		public IEnumerator ZipFile() {
			yield return new WaitForSeconds (1.0f);
			CreateZip("file", "QueueUploadFile", this.gameObject);
			yield return null;
		}
			
		/// <summary>
		/// A verified account starts the zip and opens the upload form; otherwise the login dialog
		/// is opened first.
		/// </summary>
		public void OnSketchfabUpload()
		{
			if (scanApplication.senseInfo.settingsInfo.user_api_valid == true)
            {
				// Start Zip Process
				StartCoroutine(ZipFile());
				HideShareToolbar();
				SketchFabUpload.SetActive(true);
	        }
			else
			{
				HideShareToolbar();
				ShowSketchFabLoginDialog();
			}
		}
		
		// Handled from the Upload script -- no need for a coroutine.
		public void DoSketchfabUpload()
		{	
			// When we successfully connect - set Sketchfab Uploadfile
			string listpath = Application.persistentDataPath + "/temp/cubify/file.zip";
			// This fixed path matches what ZipFile produces through CreateZip("file", ...).
			scanApplication.sketchfabInfo.modelInfo.model_Uploadfile = listpath;
			scanApplication.sketchfabInfo.modelInfo.model_Name = ModelName.value;
			scanApplication.sketchfabInfo.modelInfo.model_Description = ModelDescription.value;
			scanApplication.sketchfabInfo.modelInfo.model_Tags = ModelTags.value;
			// The model fields are written to the ini before the helper starts, because the helper
			// reads its input from SketchfabInfo.xml.
			scanApplication.UpdateSIniFile();
			// Sketchfab sync directly
			string listpath2 = Application.persistentDataPath+ "/system/";
			string fullPath = listpath2 + "SketchfabInfo.xml";
			string dirPath = GetParentDirectory(Application.dataPath, 1);
			Process SketchfabProcess = new Process();
			ProcessStartInfo SketchfabInterface = new ProcessStartInfo();
			SketchfabInterface.FileName = dirPath+"/SketchfabConnection.exe";  // if we go external exe
			SketchfabInterface.UseShellExecute = true;                          // if we go external exe	
			SketchfabInterface.Arguments = fullPath.Replace(" ", "%20");
			SketchfabProcess.StartInfo = SketchfabInterface;
			SketchfabProcess.Start();
			SketchfabProcess.PriorityClass = ProcessPriorityClass.Normal;
			// Unlike the login path, the helper is not waited for; this read happens right after
			// it starts, and Update reads the xml again once uploadProcess has exited.
			scanApplication.sketchfabInfo.ReadXML(fullPath);
			SketchFabUpload.SetActive(false);    // Close the window here.
			uploadProcess = SketchfabProcess;
		}

        /// <summary>
        /// Set by DoSketchfabUpload and cleared by Update after the helper exits; while it is
        /// non-null Update checks HasExited every frame.
        /// </summary>
        public System.Diagnostics.Process uploadProcess = null;

#endregion SkectchupUpload
				
#region Variables
			
            #region Window Control
				#region Enumerations
            /// <summary>
            /// DISABLED snaps the message frame to the hidden position, MINIMIZE slides it up to
            /// 164, and MAXIMIZE slides it down to 24.
            /// </summary>
            private enum MessageBoxStates
            {
				DISABLED,
				MINIMIZE,
				MAXIMIZE
			}
		
			/// <summary>
			/// Each SUCCESS or FAILED value has its own message object in Update; MONITOR is the
			/// after-state that slides the frame away, and DISABLED hides everything.
			/// </summary>
			public enum MessageStates
            {
				DISABLED,
				MONITOR,
				SAVE_SUCCESS,
				SAVE_FAILED,
				EXPORT_SUCCESS,
                EXPORT_FAILED,
				SNAPSHOT_SUCCESS,
				SNAPSHOT_FAILED,
				SKETCHFAB_SUCCESS,
				SKETCHFAB_FAILED
			}
				#endregion Enumerations
            #endregion Window Control
		
			#region Mode Variables
				#region Cubify
				// Cubify UI GameObjects
				public GameObject cubifyLoginDialog;
				/// <summary>
				/// Dialogs driven by UpdateCubifyProcess and the cubify handlers; the username and
				/// password inputs are read by OnLoginToCubify.
				/// </summary>
				public GameObject cubifyUploadDialog;
				public GameObject cubifyUploadCompleteDialog;
				public UIInput cubifyUserName;
				public UIInput cubifyPassword;
				public GameObject cubifyUploadInterface;
				public GameObject cubifyUploadProgressInterface;
				public UIInput cubifyFileNameName;
				public UIInput cubifyDescription;
				public GameObject CubifyErrorMessage;

				//Cubify Variables
				protected CubifyConnection cubifyConnection;
				/// <summary>
				/// cubifyState is the requested step and oldCubifyState the last one acted on; the
				/// two differ only until UpdateCubifyProcess handles the change.
				/// </summary>
				protected string cubifyState;
				protected string oldCubifyState;

				// Local process handling
				protected string localState;
				/// <summary>
				/// Same pairing for the share machine: UpdateShareProcess acts when localState
				/// differs from oldLocalState.
				/// </summary>
				protected string oldLocalState;

				#endregion Cubify
				
				// Social Sharing
				#region Sharing
				// Sketchfab Standard

				public GameObject sketchfabAuthDialog;
				/// <summary>
				/// Its authorization callback is set in the CheckSketchfabAuth step.
				/// </summary>
				public SketchfabLoginDialogWin sketchfabLoginDialogWin;
				// Sketchfab Upload Dialog
				public GameObject sketchfabUploadInterface;
				public GameObject sketchfabUploadProgressInterface;
				public GameObject sketchfabLogoutButton;
				// Upload Errors
				public GameObject errorLabel_BlankFilename;
				/// <summary>
				/// Status labels inside the progress view; PollModelUploadStatus shows only one at
				/// a time.
				/// </summary>
				public GameObject label_UploadPending;
				public GameObject label_UploadProcessing;
				public GameObject label_UploadSucceeded;
				public GameObject label_UploadFailed;
					// Poll for results	
				IEnumerator pollCoroutine;

				// Facebook
				public GameObject facebookUploadDialog;
				/// <summary>
				/// Shown in the ShowFacebookShareDialog step; its component receives the uploaded
				/// model id and a completion callback.
				/// </summary>
				public GameObject facebookShareDialog;
				public FacebookShareDialogWin facebookShareDialogWin;
				public GameObject startShareDialog;
				public GameObject finishShareDialog;
				
				// Variables
				protected SketchfabConnection sketchfabConnection;
				#endregion Sharing

			
				// Sketchfab variables
				public GameObject SketchFabLoginDialog;
					// Custom API
				public GameObject sketchfab_Upload_DGL;
				/// <summary>
				/// The three inputs of the upload dialog that Update cycles through with Tab.
				/// </summary>
				public UIInput sketchfab_Upload_Line1;
				public UIInput sketchfab_Upload_Line2;
				public UIInput sketchfab_Upload_Line3;

			#endregion Mode Variables

#endregion Variables
    }
}

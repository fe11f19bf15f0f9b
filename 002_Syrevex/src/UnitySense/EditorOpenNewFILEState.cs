/*
 * Opens a different mesh file in the editor, first offering to save unsaved changes to the current
 * one. RunState acts only when localState has changed from oldLocalState, showing the matching
 * dialog and binding its buttons to the handlers here, which hide the dialog and choose the next
 * sub-state. A clean file is opened at once during Init; otherwise the flow passes through the
 * changes dialog, the name dialog and, for an existing name, an overwrite prompt before OpenFile
 * loads fileName and installs EditorState. Cancel backs out from Init or steps back from Save to
 * Init.
 */
using System;
using Syrevex;

namespace UnitySense
{
    class EditorOpenNewFileState : APPState
    {
        /// <summary>
        /// Mesh to open, passed unchanged to OpenMesh.
        /// </summary>
        string fileName;
        /// <summary>
        /// Sub-state name: Init, Save, OverwriteCheck or OpenFile.
        /// </summary>
        string localState;
        /// <summary>
        /// Sub-state last handled by RunState; empty at start so the first call runs Init.
        /// </summary>
        string oldLocalState;
        /// <summary>
        /// Trimmed name typed into the save dialog, reused by the overwrite confirmation.
        /// </summary>
        string saveFileNamePath;
        
        UnityEngine.GameObject saveChangesDialog;
        UnityEngine.GameObject saveFileDialog;
        UnityEngine.GameObject overwriteFileDialog;

        /// <summary>
        /// Stores the file to open and the dialog references; nothing is shown until RunState runs.
        /// </summary>
        public EditorOpenNewFileState(ApplicationView app, string fileName, UnityEngine.GameObject changesDialog, UnityEngine.GameObject saveDialog, UnityEngine.GameObject confirmOverwriteFile)
        {
            this.fileName = fileName;
            this.appShell = app;

            this.localState = "Init";
            this.oldLocalState = String.Empty;

            this.saveChangesDialog = changesDialog;
            this.saveFileDialog = saveDialog;
            this.overwriteFileDialog = confirmOverwriteFile;
        }

        #region Dialog event handlers
        /// <summary>
        /// Yes: move to Save so the next RunState shows the file-name dialog.
        /// </summary>
        public void OnSaveChangesYesSelected()
        {
            this.localState = "Save";
            this.saveChangesDialog.SetActive(false);
        }

        /// <summary>
        /// No: skip saving and open the requested file on the next RunState.
        /// </summary>
        public void OnSaveChangesNoSelected()
        {
            this.localState = "OpenFile";
            this.saveChangesDialog.SetActive(false);
        }

        /// <summary>
        /// Save button handler; a missing input field or UIInput leaves the state and the dialog
        /// unchanged.
        /// </summary>
        public void OnSaveSelected()
        {
            UnityEngine.Transform inputField = this.saveFileDialog.transform.Find("Window/SaveFileInputField");
            if(inputField!=null)
            {
                UnityEngine.GameObject inputFieldObject = inputField.gameObject;
                if ( inputFieldObject != null )
                {
                    UIInput inputFieldComponent = inputFieldObject.GetComponent<UIInput>();

                    if (inputFieldComponent)
                    {
                        // Leading and trailing spaces are dropped before building the path and
                        // saving.
                        this.saveFileNamePath = inputFieldComponent.value.Trim();

			            string currentDocumentsFolder = DirectoryMapper.GetDocumentsFolder();
    			        string extensionPath = DirectoryMapper.GetSenseDocumentExtensionPath();
                        string proposedPath = currentDocumentsFolder + extensionPath;
                        
                        // Example: " mesh " becomes "mesh", checked as the documents folder plus
                        // the extension path plus "/mesh.obj"; SaveMesh receives "mesh" and 1.
                        string proposedPathAndFileName = proposedPath + "/" + this.saveFileNamePath + ".obj";
                        
                        // Check for existing file with the same name
                        if( System.IO.File.Exists(proposedPathAndFileName) == true)
                        {
                            // That name exists, so ask before replacing; RunState shows the prompt
                            // next.
                            this.localState = "OverwriteCheck";
                            this.saveFileDialog.SetActive(false);
                        }
                        else
                        {
                            // Save the file to disk.
                            this.appShell.SaveMesh(this.saveFileNamePath, 1);

                            // The current mesh is saved, so the requested file can be opened next.
                            this.localState = "OpenFile";
                            
                            this.saveFileDialog.SetActive(false);
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling the name dialog opens the requested file without saving.
        /// </summary>
        public void OnCancelSaveSelected()
        {
            this.localState = "OpenFile";
            this.saveFileDialog.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Responds only in Init and Save; other sub-states ignore a cancel.
        /// </summary>
        public override void Cancel()
        {
            if (this.localState == "Init")
            {
                // Backing out of Init closes the gallery view and returns to the editor state
                // without opening fileName.
                appShell.OnCloseGalleryView();
                appShell.currentState = new EditorState(appShell);
            }
            else if (this.localState == "Save")
            {
                // Back to Init; because oldLocalState is Save, the next RunState shows the changes
                // dialog again if the file is still dirty.
                this.localState = "Init";
                this.saveFileDialog.SetActive(false);
            }
        }

        /// <summary>
        /// Confirmed overwrite: save under the kept name, then open the requested file.
        /// </summary>
        public void OnOverwriteConfirmSelected()
        {
            this.appShell.SaveMesh(this.saveFileNamePath, 1);

            this.localState = "OpenFile";
            this.overwriteFileDialog.SetActive(false);
        }
        /// <summary>
        /// Declined overwrite: the next RunState reopens the name dialog, since oldLocalState is
        /// OverwriteCheck.
        /// </summary>
        public void OnOverwriteCancelSelected()
        {
            this.localState = "Save";
            this.overwriteFileDialog.SetActive(false);
        }

        /// <summary>
        /// Only a change of sub-state since the last call triggers work, so each dialog appears
        /// once per entry.
        /// </summary>
        public override void RunState()
        {
            if (this.localState != this.oldLocalState)
            {
                // We come back into this object when we have changes dialog, save dialog...ugly
                // we want to present the changes dialog ONCE and let the user select what to do
                // next.  Essentially have it pop up exactly once...
                if (this.localState == "Init")
                {
                    // Recorded before anything else so the Init work is done once per entry.
                    this.oldLocalState = "Init";
                    if (appShell.IsFileDirty())
                    {
                        saveChangesDialog.SetActive(true);

                        // Find the GameObject for the YesButton.
                        UnityEngine.Transform theTransformYesButton = saveChangesDialog.transform.Find("Window/YesButton");

                        // Find the GameObject for the cancel button.
                        UnityEngine.Transform theTransformNoButton = saveChangesDialog.transform.Find("Window/NoButton");

                        // If we found both buttons then get their components
                        // and setup the event delegates
                        if (theTransformYesButton != null && theTransformNoButton != null)
                        {
                            UnityEngine.GameObject yesGameObject = theTransformYesButton.gameObject;
                            UnityEngine.GameObject noGameObject = theTransformNoButton.gameObject;

                            if (yesGameObject != null && noGameObject != null)
                            {
                                UIButton yesButton = yesGameObject.GetComponent<UIButton>();
                                UIButton noButton = noGameObject.GetComponent<UIButton>();

                                if (yesButton != null && noButton != null)
                                {
                                    // Set replaces the buttons' earlier callbacks, so they call
                                    // only this object's handlers.
                                    EventDelegate.Set(yesButton.onClick, new EventDelegate.Callback(OnSaveChangesYesSelected));
                                    EventDelegate.Set(noButton.onClick, new EventDelegate.Callback(OnSaveChangesNoSelected));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Clean file: open it and install EditorState within this same call, with
                        // no further RunState needed.
                        this.localState = "OpenFile";
                        appShell.OpenMesh(this.fileName);

                        appShell.currentState = new EditorState(appShell);
                    }
                }
                else if (this.localState == "Save")
                {
                    this.oldLocalState = "Save";
                    // Shows the name dialog and rebinds Save and Cancel each time Save is entered.
                    saveFileDialog.SetActive(true);

                    // Find the GameObject for the YesButton.
                    UnityEngine.Transform theTransformSaveButton = saveFileDialog.transform.Find("Window/SaveButton");

                    // Find the GameObject for the cancel button.
                    UnityEngine.Transform theTransformCancelButton = saveFileDialog.transform.Find("Window/CancelButton");

                    // If we found both buttons then get their components
                    // and setup the event delegates
                    if (theTransformSaveButton != null && theTransformCancelButton != null)
                    {
                        UnityEngine.GameObject saveGameObject = theTransformSaveButton.gameObject;
                        UnityEngine.GameObject cancelGameObject = theTransformCancelButton.gameObject;

                        if (saveGameObject != null && cancelGameObject != null)
                        {
                            UIButton saveButton = saveGameObject.GetComponent<UIButton>();
                            UIButton cancelButton = cancelGameObject.GetComponent<UIButton>();

                            EventDelegate.Set(saveButton.onClick, new EventDelegate.Callback(OnSaveSelected));
                            EventDelegate.Set(cancelButton.onClick, new EventDelegate.Callback(OnCancelSaveSelected));
                        }
                    }
                }
                else if (this.localState == "OverwriteCheck")
                {
                    this.oldLocalState = "OverwriteCheck";

                    // Yes saves under the existing file name and opens the requested file; No
                    // returns to naming.
                    this.overwriteFileDialog.SetActive(true);

                    // Find the GameObject for the YesButton.
                    UnityEngine.Transform theTransformYesButton = overwriteFileDialog.transform.Find("Window/YesButton");

                    // Find the GameObject for the No button.
                    UnityEngine.Transform theTransformNoButton = overwriteFileDialog.transform.Find("Window/NoButton");

                    // If we found both buttons then get their components
                    // and setup the event delegates
                    if (theTransformYesButton != null && theTransformNoButton != null)
                    {
                        UnityEngine.GameObject yesGameObject = theTransformYesButton.gameObject;
                        UnityEngine.GameObject noGameObject = theTransformNoButton.gameObject;

                        if (yesGameObject != null && noGameObject != null)
                        {
                            UIButton yesButton = yesGameObject.GetComponent<UIButton>();
                            UIButton noButton = noGameObject.GetComponent<UIButton>();

                            EventDelegate.Set(yesButton.onClick, new EventDelegate.Callback(OnOverwriteConfirmSelected));
                            EventDelegate.Set(noButton.onClick, new EventDelegate.Callback(OnOverwriteCancelSelected));

                        }
                    }
                }
                else if (localState == "OpenFile")
                {
                    // Reached after saving, after declining to save, or after cancelling the name
                    // dialog; fileName is opened in each case.
                    appShell.OpenMesh(this.fileName);
                    appShell.currentState = new EditorState(appShell);
                }
            }


        }
    }
}

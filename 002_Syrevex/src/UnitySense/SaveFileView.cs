/*
 * Drives a save dialog that writes the current mesh as an .obj file into a folder built from
 * DirectoryMapper's documents path plus its extension path. Enabling focuses the name field and
 * fills in a default name if it is empty; Return saves and Escape cancels. A save either writes
 * the mesh and reports SAVE_SUCCESS on the MeshView, or, when the file already exists, sets
 * MONITOR and opens the already-exists dialog. Both paths then close the layer, and CloseViewer
 * turns any other state into SAVE_FAILED. SetApplication must be called before a save, because
 * OnSaveFile uses scanApplication with no null check.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using System.IO;


namespace UnitySense
{
    public class SaveFileView : MonoBehaviour
    {
        public UIInput saveInputBox;

        public GameObject saveFileLayer;

        private ScanApplication scanApplication;

        public MeshView meshView;

        public GameObject modelAlreadyExistDialog;

        public void Awake()
        {
        }

        private void OnEnable()
        {
            saveInputBox.isSelected = true;
            if (saveInputBox.value == string.Empty)
            {
                saveInputBox.value = "SenseScan";
            }
        }

        private void OnDisable()
        {
        }

        public void Update()
        {
            if(Input.GetKeyDown(KeyCode.Return))
            {
                Debug.Log("Tab down");
                OnSaveFile();
            }

            // Cancelling records SAVE_FAILED before the layer closes.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                meshView.currentMessageState = MeshView.MessageStates.SAVE_FAILED;
                CloseViewer();
            }
        }

        public void OnInputFieldSelected()
        {
            Debug.Log("SaveFileView::OnInputFieldSelected()");
        }

        public void SetApplication(ScanApplication app)
        {
            scanApplication = app;
        }

        public void SetFileName(string fileName)
        {
            SetSaveInputField(fileName);
        }

        public void SetSaveInputField(string filename)
        {
            if(saveInputBox)
            {
                saveInputBox.value = filename;
            }
        }

        public void OnSaveFile()
        {
            string filename = saveInputBox.value;

            string senseDocumentPath = Syrevex.DirectoryMapper.GetDocumentsFolder();
            string senseDocumentExtensionPath = Syrevex.DirectoryMapper.GetSenseDocumentExtensionPath();

            string senseDir = senseDocumentPath + senseDocumentExtensionPath;

            // Example: the value " part1 " in folder D gives D/part1.obj. Only the surrounding
            // whitespace is trimmed; every other character passes through.
            string fullPath = senseDir + "/" + filename.Trim() + ".obj";

            if(File.Exists(fullPath))
            {
                meshView.currentMessageState = MeshView.MessageStates.MONITOR;
                // Nothing is written in this branch. MeshView receives the full path and the
                // dialog is opened.
                meshView.SetSaveModelName(fullPath);

                modelAlreadyExistDialog.SetActive(true);
            }
            else
            {

                scanApplication.SaveMesh(fullPath, 1);

                // Marks the mesh as saved once SaveMesh has returned.
                scanApplication.SetMeshDirty(false);

                meshView.currentMessageState = MeshView.MessageStates.SAVE_SUCCESS;
                // Backslashes replace forward slashes only in the path shown as the message-bar
                // tip; the file was saved under the forward-slash path.
                fullPath = fullPath.Replace("/", "\\");
                if (meshView.msgBar != null)
                {
                    meshView.msgBar.SetTip(fullPath);
                }
            }
            CloseViewer();
        }

        public void CloseViewer()
        {
            // MONITOR, which is set when the file already exists, and SAVE_SUCCESS are kept; every
            // other state, including one left from earlier, becomes SAVE_FAILED.
            if (meshView.currentMessageState != MeshView.MessageStates.SAVE_SUCCESS && meshView.currentMessageState != MeshView.MessageStates.MONITOR)
            {
                meshView.currentMessageState = MeshView.MessageStates.SAVE_FAILED;
            }
            saveFileLayer.SetActive(false);
        }
    }

}

/*
 * Runs an upload in three calls. CubifyUploadRequest shows the progress view and asks MeshView for
 * a zip. CubifyZipURL receives the zip path and sends it with the typed name and description over
 * the shared connection. CubifyUploadResponse restores the upload view; on success it also clears
 * both inputs and shows the completion dialog. Cancelling stops the network request and restores
 * the same view.
 */
using UnityEngine;

namespace UnitySense {
    public class CubifyUpload : MonoBehaviour
    {
        public UIInput fileName;
        public UIInput description;
        public string uploadedModelId;
        public MeshView meshView;
        /// <summary>
        /// Fetched in Start. CubifyZipURL and OnCubifyUploadCancel dereference it, so they need
        /// Start to have run first.
        /// </summary>
        protected Syrevex.CubifyConnection cubifyConnection;

        public void Awake()
        {
        }

        // Use this for initialization
        public void Start() 
        {

            cubifyConnection = Syrevex.SocialMediaManager.instance.GetCubifyConnection();

        }	

        public void CubifyUploadRequest()
        {

            meshView.cubifyUploadProgressInterface.SetActive(true);
            meshView.cubifyUploadInterface.SetActive(false);

            meshView.OnCubifyUploadZip("test1234", gameObject);
 
        }

        public void CubifyZipURL( string path )
        {
            print(path);

            Syrevex.OnScreenKeyboard.Hide();

            cubifyConnection.NetCubifyUploadRequest(fileName.value, description.value, path, gameObject);
        }

        public void CubifyUploadResponse(bool status)
        {
            print(status);

            if (status)
            {
                // The inputs are cleared only on success, so a failed upload can be retried with
                // the same name and description.
                fileName.value = string.Empty;
                description.value = string.Empty;
                meshView.cubifyUploadProgressInterface.SetActive(false);
                meshView.cubifyUploadInterface.SetActive(true);
                meshView.cubifyUploadDialog.SetActive(false);
                meshView.cubifyUploadCompleteDialog.SetActive(true);

                Analytics.Send("CubifyUpload:Upload:Success");

            }
            else
            {
                Analytics.Send("CubifyUpload:Upload:Failed");
                meshView.cubifyUploadProgressInterface.SetActive(false);
                meshView.cubifyUploadInterface.SetActive(true);
            }
        }

        public void OnCubifyUploadCancel()
        {
            Analytics.Send("CubifyUpload:Upload:Cancel");

            cubifyConnection.NetCubifyUploadRequestCancel();
            meshView.cubifyUploadProgressInterface.SetActive(false);
            meshView.cubifyUploadInterface.SetActive(true);
        }

        public void SetApplication(ScanApplication app)
        {

        }
    }
}

/*
 * Drives the login step before an upload. A login request checks network access, then either skips
 * to the upload dialog when the shared connection fetched in Start is already logged in, or sends
 * the typed user name and password to it. CubifyLoginResponse takes the boolean outcome, logs an
 * analytics event and swaps MeshView dialogs, using the connection's CubifyPrompt string ("LOGIN"
 * or "UPLOAD") to choose which ones.
 */
using UnityEngine;

namespace UnitySense {
    public class CubifyLogin : MonoBehaviour
    {

        public UIInput userName;
        public UIInput password;
        public MeshView meshView;
        public GameObject ErrorMessage;
        /// <summary>
        /// Shared connection from SocialMediaManager, fetched in Start, or lazily in
        /// CubifyAlreadyLogin if that runs first.
        /// </summary>
        protected Syrevex.CubifyConnection cubifyConnection;

        // Use this for initialization
        public void Start () 
        {

            cubifyConnection = Syrevex.SocialMediaManager.instance.GetCubifyConnection();

        }

        /// <summary>
        /// if the user is already logged in and waiting for upload, don't ask user to login again
        /// </summary>
        public void CubifyAlreadyLogin()
        {
            // Fetches the connection here if Start has not yet done so, because the check below
            // dereferences it.
            if (cubifyConnection == null)
            {
                cubifyConnection = Syrevex.SocialMediaManager.instance.GetCubifyConnection();
            }

            if (cubifyConnection.IsConnected() && cubifyConnection.CubifyPrompt == "UPLOAD")
            {
                meshView.cubifyUploadDialog.SetActive(true);
                meshView.cubifyLoginDialog.SetActive(false);
            }
        }

        public void CubifyLoginRequest()
        {

            if (!Syrevex.Social.Instance.IsInternetAvailable())
            {
                Syrevex.Social.Instance.NetworkOpenDialog();
                return;
            }

            ErrorMessage.SetActive(false);

            // When already connected but the prompt is not "UPLOAD", nothing changes on screen.
            if (cubifyConnection.IsConnected())
            {
                if (cubifyConnection.CubifyPrompt == "UPLOAD")
                {
                    meshView.cubifyUploadDialog.SetActive(true);
                    meshView.cubifyLoginDialog.SetActive(false);
                }

            }
            else
            {
                cubifyConnection.CubifyLoginCurtis(userName.value, password.value, gameObject);
            }
        }

        public void CubifyLoginResponse( bool status )
        {

            if (status)
            {
                Analytics.Send("CubifyUpload:Login:Success");

                // A "LOGIN" prompt is promoted to "UPLOAD" and only the login dialog closes. Any
                // other prompt opens the upload dialog in its place.
                if (cubifyConnection.CubifyPrompt == "LOGIN")
                {
                    cubifyConnection.CubifyPrompt = "UPLOAD";
                    meshView.cubifyLoginDialog.SetActive(false);
                }
                else
                {
                    meshView.cubifyUploadDialog.SetActive(true);
                    meshView.cubifyLoginDialog.SetActive(false);
                }

            }
            else
            {
                Analytics.Send("CubifyUpload:Login:Failed");

                ErrorMessage.SetActive(true);
            }

        }

    }
}

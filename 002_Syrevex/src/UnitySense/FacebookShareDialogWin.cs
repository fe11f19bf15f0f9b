/*
 * Shows a Facebook share dialog for a model inside an in-game web view drawn as an IMGUI window.
 * ShareModelURL builds the share address from a model id. StartFacebookShare sizes a web view for
 * the screen DPI, centers the window and watches its URL changes. OnGUI then draws the window
 * through windowFunction on each GUI pass and forwards clicks and keys into the page. A change to
 * the cancel redirect closes the dialog, and reaching the Facebook home page runs the callback set
 * by SetCallbackSharedModel.
 */
#region

using Syrevex;
using UnityEngine;
using System;

#endregion


namespace UnitySense {
    public class FacebookShareDialogWin : MonoBehaviour
    {
        //! URI address where the login occurs. 
        public System.Uri uriAddress;

        //! login URI string
        protected string facebookLoginSite;

        //! location where  the window dialog is placed
        public int X;

        //! location where  the window dialog is placed
        public int Y;

        //! width of the window dialog scaled for high res devices
        public int scaledWidth;

        //! height of the window dialog scaled for high res devices
        public int scaledHeight;

        /// <summary>
        /// Screen rectangle of the IMGUI window. It is set in StartFacebookShare, moved by Center,
        /// and replaced on each pass by what GUILayout.Window returns.
        /// </summary>
        private Rect windowRect;

        /// <summary>
        /// Screen rectangle of the drawn web texture, recomputed in windowFunction and used by
        /// OnGUI to hit-test clicks.
        /// </summary>
        private Rect browserRect;

        /// <summary>
        /// Web-view pixels per GUI pixel on each axis, used to map a click inside browserRect into
        /// the page.
        /// </summary>
        private Vector2 scale;

        private State state;

        //! size of the window dialog 
        public int Width = 800;

        //! size of the window dialog 
        public int Height = 600;

        //! DPI associated width * Width and heigh * Height  
        private int windowsBaseDPI = 192;

        //! current window 
        private int unityWindowId = 1;

        private UWKWebView view;

        //! skin for the web browser window
        public GUISkin webBrowserSkin;

        public delegate void OnSharedModelEvent();

        /// <summary>
        /// Must be set through SetCallbackSharedModel before the page reaches the Facebook home
        /// URL, because UrlChanged invokes it without a null check.
        /// </summary>
        private OnSharedModelEvent OnSharedModelEventCallBackFunction;

        public void SetCallbackSharedModel(OnSharedModelEvent callbackFunction)
        {
            OnSharedModelEventCallBackFunction = callbackFunction;
        }

        //! dialog for the facebook share 
        public GameObject facebookShareDialog;

        public void ShareModelURL(string modelId)
        {
            Debug.Log("FacebookShareDialogWin::ShareModelURL Enter");

            // URI share site
            facebookLoginSite = string.Format (
                "https://www.facebook.com/dialog/share?app_id=YOUR_FACEBOOK_APP_ID&display=iframe&redirect_uri=https://api.scanservice.example/v1/sense/oauth.redirect/shareCancel/&href=https://sketchfab.com/models/{0}", modelId);

            // Round-trips the string through System.Uri, which throws UriFormatException if
            // modelId makes the address invalid, and keeps the Uri's normalized text.
            uriAddress = new System.Uri(facebookLoginSite);

            facebookLoginSite = uriAddress.ToString();

            Debug.Log("FacebookShareDialogWin::ShareModelURL facebookLoginSite = " + facebookLoginSite);

            StartFacebookShare();


            Debug.Log("FacebookShareDialogWin::ShareModelURL Leave");
        }


        private void StartFacebookShare()
        {
            Debug.Log("FacebookShareDialogWin::StartFacebookShare Enter");

            DisplayMetrics displayMetrics = DisplayMetricsFactory.GetDisplayMetrics();

            float adjustedDPI = displayMetrics.GetPhyscialScreenDPI();

            Debug.Log("StartFacebookShare:: adjustedDPI = " + adjustedDPI);
            Debug.Log("StartFacebookShare:: windowsBaseDPI = " + windowsBaseDPI);

            // Screens at or below the 192 DPI base are clamped to it, so the window never shrinks
            // below Width x Height. For example, 288 DPI gives densityDPI 1.5 and a 1200 x 900
            // window, while 150 DPI gives 1.0 and 800 x 600.
            if (adjustedDPI <= windowsBaseDPI)
            {
                adjustedDPI = windowsBaseDPI;
            }

            float densityDPI = adjustedDPI / windowsBaseDPI;

            scaledWidth = (int)(densityDPI * Width);
            scaledHeight = (int)(densityDPI * Height);

            windowRect = new Rect(X, Y, scaledWidth, scaledHeight);

            // Any earlier web view is destroyed before a new one is added, so repeated shares
            // leave a single view with a single URLChanged subscription.
            if (view != null)
                Destroy(view);
            view = UWKWebView.AddToGameObject(gameObject, facebookLoginSite, scaledWidth, scaledHeight);

            Debug.Log("StartFacebookShare:: densityDPI = " + densityDPI);

            // tried 1.5 with Samsung/Galaxy 10 phone
            float fontCompensation = densityDPI * 0.5f;
            // Zoom is 1.5 times the density: a density of 1.0 zooms 1.5, and a density of 1.5
            // zooms 2.25.
            view.SetZoomFactor(densityDPI + fontCompensation);

            view.URLChanged += UrlChanged;

            view.Show();
            state = State.Start;

            Center();

            Debug.Log("FacebookShareDialogWin::StartFacebookShare Leave");
        }



        //! call back for the URL being changed during sharing
        //! gets called for every URL change
        private void UrlChanged(UWKWebView view, string url)
        {
            Debug.Log("FacebookLoginDialogWin::UrlChanged url = " + url);

            // This is a prefix match, so any path or query after the cancel redirect also closes
            // the dialog. The home-page check below needs an exact match.
            if (url.StartsWith("https://api.scanservice.example/v1/sense/oauth.redirect/shareCancel"))
            {
                Debug.Log("FacebookShareDialogWin::UrlChanged Cancel redirect");
                facebookShareDialog.SetActive(false);
            }
            else if ( url == "https://www.facebook.com/")
            {
                Debug.Log("FacebookShareDialogWin::UrlChanged calling OnSharedModelEventCallBackFunction");
                OnSharedModelEventCallBackFunction();
            }
         }

        private enum State
        {
            //! web dialog has started
            Start,
            //! loading trying to login
            Login,
            //! logged in to Facebook
            LoggedIn,
        }


        //! Dialog for the facebook share
        private void windowFunction(int windowID)
        {
            GUILayout.BeginVertical();

            // The first window pass shows the view and moves to Login; every later pass takes the
            // Login branch.
            if (state == State.Start)
            {
                view.Show();
                state = State.Login;

                GUILayout.Space(64);
                if (GUILayout.Button("Clear\nCookies", GUILayout.MaxWidth(100)))
                    UWKCore.ClearCookies();
            }

            else if (state == State.Login)
            {
                GUILayout.Box(view.WebTexture);

                // copy rect
                browserRect = GUILayoutUtility.GetLastRect();

                // GetLastRect is relative to the window, so adding the window origin gives screen
                // coordinates comparable with the flipped mouse position in OnGUI.
                browserRect.x += windowRect.x;
                browserRect.y += windowRect.y;

                // The division is done in float because browserRect.width is a float. For example,
                // an 800-pixel view drawn 400 wide gives a scale of 2.
                scale.x = scaledWidth / browserRect.width;
                scale.y = scaledHeight / browserRect.height;

            }

            GUILayout.EndVertical();

        }

        //! OnGUI call back
        // Webview call back
        void OnGUI()
        {
            if (view == null)
                return;

            GUI.skin = webBrowserSkin;

            windowRect = GUILayout.Window(unityWindowId, windowRect, windowFunction,
                string.Empty);

            if (state == State.Login)
            {
                if (Event.current.type == EventType.MouseUp)
                {
                    Vector3 p = Input.mousePosition;
                    // Input.mousePosition counts y from the bottom of the screen while GUI
                    // rectangles count from the top, so y is flipped. For example, on a 1080-high
                    // screen, mouse y 100 becomes 980.
                    p.y = Screen.height - p.y;

                    if (browserRect.Contains(p))
                    {
                        // do a transform on the p
                        p.x -= browserRect.x;
                        p.y -= browserRect.y;
                        // After moving to the texture's origin, the offset is scaled into web-view
                        // pixels, so an offset of 50 at scale 2 becomes 100.
                        p.x *= scale.x;
                        p.y *= scale.y;
                        view.ProcessMouse(p);

                        // non-Unity webview plugins don't get the mouseup so clear it here
                        // http://unity3d.com/support/documentation/ScriptReference/Input-mousePresent.html

                        if (Input.touchCount > 0)
                        {
                            OnScreenKeyboard.Show();
                        }
                    }
                    else
                    {
                        // A click outside the web texture closes the share dialog and hides the
                        // on-screen keyboard.
                        if (Input.GetMouseButtonUp(0))
                        {
                            facebookShareDialog.SetActive(false);
                            OnScreenKeyboard.Hide();
                        }
                    }
                }

                if (Event.current.isKey)
                {
                    view.ProcessKeyboard(Event.current);

                    // Tab is consumed after being forwarded so Unity's GUI does not also use it to
                    // move keyboard focus.
                    if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t')
                    {
                        Event.current.Use();
                    }

                }

            }
        }

        //! Returns the center position
        private void GetCenterPos(ref Vector2 pos)
        {
            // Screen.width / 2 is integer division, and the extra 16 shifts the window left and
            // up. For example, a 1920 x 1080 screen and an 800 x 600 window give 544, 224.
            pos.x = (Screen.width / 2) - (this.windowRect.width/2) - 16;
            pos.y = (Screen.height / 2) - (this.windowRect.height / 2) - 16;
        }

        //! Centers the dialog window
        public void Center()
        {
            var pos = new Vector2();
            GetCenterPos(ref pos);

            windowRect.x = pos.x;
            windowRect.y = pos.y;
        }

    }

}

/*
 * Signs the user in to Sketchfab through an in-game web view using the OAuth token flow, drawn as
 * an IMGUI window. StartSketchfab runs on Start and on every enable. It sizes the view for the
 * screen DPI and loads the authorize address. If the shared connection is already connected it
 * skips to the logged-in state; otherwise it shows the page. UrlChanged parses each new URL for
 * the access token and expiry, hands them to the connection and calls handleLoggedIn, which hides
 * the view and runs the callback set by SetCallbackOnAuthorized. While in Login, OnGUI forwards
 * clicks and keys into the page.
 */
using Syrevex;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text.RegularExpressions;

namespace UnitySense {
    public class SketchfabLoginDialogWin : MonoBehaviour
    {
        /// <summary>
        /// response_type=token asks for the token in the redirect's fragment after '#', which
        /// UrlChanged reads.
        /// </summary>
        public System.Uri uriAddress = new System.Uri("https://sketchfab.com/oauth2/authorize/?response_type=token&client_id=YOUR_SKETCHFAB_CLIENT_ID&redirect_uri=https://api.scanservice.example/v1/sense/oauth.redirect/");

        public string SketchfabLoginSite;
        public int X;
        public int Y;
        public int scaledWidth;
        public int scaledHeight;

        Rect windowRect;
        Rect browserRect;
        Vector2 scale;
        State state;

        public int Width = 800;
        public int Height = 600;
        private int windowsBaseDPI = 192; // based on Nexus 7 low res device being 1.0
        private int unityWindowId = 1;

        UWKWebView view;

        public GUISkin webBrowserSkin;

        // has the user been logged on. Needed for the async call-backs
        private bool gettingUserInfo;

        //! Manages the connection to Sketchfab
        private SketchfabConnection sketchfabConnection;

        //! Home MeshView object
        public GameObject meshView;
        //! Script for the MeshView object
        public MeshView meshViewScript;

        //! Dialog for Sketchfab (facebook) login
        public GameObject SketchfabConnectDialog;

        public void Start ()
        {
            // On first activation, OnEnable and then Start both call StartSketchfab. The view is
            // therefore built twice, and the second call destroys the first.
            StartSketchfab();
        }

        void OnEnable()
        {
            StartSketchfab();
        }

        private void StartSketchfab()
        {
            DisplayMetrics displayMetrics = DisplayMetricsFactory.GetDisplayMetrics();

            float adjustedDPI = displayMetrics.GetPhyscialScreenDPI();

            // At or below 192 DPI the density is 1.0 (800 x 600); 384 DPI gives 2.0 (1600 x 1200).
            // Here the density is also the zoom factor.
            if (adjustedDPI <= windowsBaseDPI)
            {
                adjustedDPI = windowsBaseDPI;
            }

            float densityDPI = adjustedDPI / windowsBaseDPI;

            scaledWidth = (int)(densityDPI * Width);
            scaledHeight = (int)(densityDPI * Height);

            // get a reference to the sketchfab obj  
            sketchfabConnection = SocialMediaManager.instance.GetSketchfabConnection();

            sketchfabConnection.SetScanApplication(meshViewScript.GetScanApplication());

            SketchfabLoginSite = uriAddress.ToString();

            windowRect = new Rect(X, Y, scaledWidth, scaledHeight);

            if (view != null)
                Destroy(view);
            view = UWKWebView.AddToGameObject(gameObject, SketchfabLoginSite, scaledWidth, scaledHeight);
            view.SetZoomFactor(densityDPI);

            view.URLChanged += UrlChanged;

            // An existing connection skips the web page entirely: the view is created but then
            // hidden by handleLoggedIn.
            if (sketchfabConnection.IsConnected())
            {
                handleLoggedIn();

            }
            else
            {
                view.Show();
                state = State.Start;
            }

            Center();
        }


        private void UrlChanged(UWKWebView view, string url)
        {
            // Splitting at '#' means only the part before the fragment, which holds the access
            // token, reaches the log.
            Debug.Log("UrlChanged url = " + (url != null ? url.Split('#')[0] : url));

            // Reaching the profile page restarts from the authorize address with a fresh view.
            if (url == "https://sketchfab.com/settings/profile")
            {
                StartSketchfab();
            }
            else if (url == "https://www.facebook.com/")
            {
                meshViewScript.sketchfabAuthDialog.SetActive(false);
            }
            else
            {

                // There is an issue which causes the URL to get changed with two ('#')
                // characters. This can cause a few issues, so remove the second.
                var url_mod = url.Replace("https://api.scanservice.example/v1/sense/oauth.redirect/#", "&");

                // For example, the redirect address followed by #access_token=abc&expires_in=3600
                // becomes &access_token=abc&expires_in=3600, which GetParams turns into two
                // entries. The authorize page's own URL yields neither a token nor an error, so it
                // changes nothing.
                var parameters = GetParams(url_mod);

                string sketchfabAccessToken = string.Empty;
                string sketchfabExpireIn = string.Empty;

                // Any error parameter closes the auth dialog without touching the connection.
                if (parameters.ContainsKey("error"))
                {
                    print("error");
                    meshViewScript.sketchfabAuthDialog.SetActive(false);
                    return;
                }

                if (parameters.ContainsKey("access_token"))
                    sketchfabAccessToken = parameters["access_token"];


                if (parameters.ContainsKey("expires_in"))
                    sketchfabExpireIn = parameters["expires_in"];

                if ((sketchfabAccessToken != string.Empty) && (sketchfabExpireIn != string.Empty))
                {
                    // The flag and the unsubscribe make sure the token is set and handleLoggedIn
                    // runs only once, even if more URL changes arrive.
                    if (gettingUserInfo == false)
                    {
                        gettingUserInfo = true;

                        view.URLChanged -= UrlChanged;

                        // set up the connection for Sketchfab
                        sketchfabConnection.SetAccessToken(sketchfabAccessToken, sketchfabExpireIn);

                        handleLoggedIn();
                    }
                }
            }

        }

        public delegate void OnAuthorizedEvent();

        private OnAuthorizedEvent OnAuthorizedCallBackFunction;

        public void SetCallbackOnAuthorized(OnAuthorizedEvent callbackFunction)
        {
            OnAuthorizedCallBackFunction = callbackFunction;
        }

        private void handleLoggedIn()
        {
            view.Hide();

            state = State.LoggedIn;

            // The callback is optional; with none set, only the view and the state change.
            if (OnAuthorizedCallBackFunction != null)
            {
                OnAuthorizedCallBackFunction();
            }
        }

        void windowFunction(int windowID)
        {
            GUILayout.BeginVertical();
            GUILayout.Box(view.WebTexture);

            // copy rect
            browserRect = GUILayoutUtility.GetLastRect();

            if (state == State.LoggedIn)
            {
            }

            else if (state == State.Start)
            {
                view.Show();
                state = State.Login;
            }
            else if (state == State.Login)
            {
                // Only in Login is the rect moved to screen coordinates and the click scale
                // computed, and OnGUI uses both only in that state.
                browserRect.x += windowRect.x;
                browserRect.y += windowRect.y;

                scale.x = scaledWidth / browserRect.width;
                scale.y = scaledHeight / browserRect.height;

            }

            GUILayout.EndVertical();

        }

        void OnGUI()
        {
            GUI.skin = webBrowserSkin;

            windowRect = GUILayout.Window(unityWindowId, windowRect, windowFunction, string.Empty);
            if (state == State.LoggedIn)
            {
            }

            else if (state == State.Login)
            {
                if (Event.current.type == EventType.MouseUp)
                {
                    Vector3 p = Input.mousePosition;
                    // Flips y from Unity's bottom-up mouse coordinates to the top-down GUI
                    // coordinates of browserRect. The offset into the texture is then scaled to
                    // web-view pixels.
                    p.y = Screen.height - p.y;

                    if (browserRect.Contains(p))
                    {
                        // do a transform on the p
                        p.x -= browserRect.x;
                        p.y -= browserRect.y;
                        p.x *= scale.x;
                        p.y *= scale.y;
                        view.ProcessMouse(p);

                        // non-Unity webview plugins don't get the mouseup so clear it here
                        // http://unity3d.com/support/documentation/ScriptReference/Input-mousePresent.html

                        if (Input.touchCount > 0)
                        {
                            Syrevex.OnScreenKeyboard.Show();
                        }
                    }
                    else
                    {
                        if (Input.GetMouseButtonUp(0))
                        {
                            // A click outside the page closes the connect dialog and hides the
                            // on-screen keyboard.
                            SketchfabConnectDialog.SetActive(false);
                            OnScreenKeyboard.Hide();
                        }


                    }
                }

                if (Event.current.isKey)
                {
                    view.ProcessKeyboard( Event.current);

                    if (Event.current.keyCode == KeyCode.Tab || Event.current.character == '\t')
                    {
                        Event.current.Use();
                    }

                }

            }
        }

        private void GetCenterPos(ref Vector2 pos)
        {
            pos.x = (Screen.width / 2) - (this.windowRect.width / 2) - 16;
            pos.y = (Screen.height / 2) - (this.windowRect.height / 2) - 16;
        }

        private System.Collections.Generic.Dictionary<string, string> GetParams(string uri)
        {
            // Matches key=value pairs that follow '?' or '&'. A value stops at '&', '=' or '#',
            // and both parts are URL-unescaped. A repeated key makes ToDictionary throw
            // ArgumentException.
            var matches = System.Text.RegularExpressions.Regex.Matches(uri, @"[\?&](([^&=]+)=([^&=#]*))", System.Text.RegularExpressions.RegexOptions.Compiled);
            return matches.Cast<System.Text.RegularExpressions.Match>().ToDictionary
                (
                    m => Uri.UnescapeDataString(m.Groups[2].Value),
                    m => Uri.UnescapeDataString(m.Groups[3].Value)
                );
        }

        private void Center()
        {
            var pos = new Vector2();
            GetCenterPos(ref pos);

            windowRect.x = pos.x;
            windowRect.y = pos.y;

        }

        private enum State
        {
            Start,
            Login,
            LoggedIn,
        }
    }
}

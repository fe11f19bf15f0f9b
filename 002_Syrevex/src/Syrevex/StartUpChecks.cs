using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Syrevex
{
    public class StartUpChecks : UnityEngine.MonoBehaviour
    {
        public enum tagAR_STATE : uint
        {
            AR_ENABLED          = 0x0000,
            AR_DISABLED         = 0x0001,
            AR_SUPPRESSED       = 0x0002,
            AR_REMOTESESSION    = 0x0004,
            
            AR_MULTIMON         = 0x0008,
            AR_NOSENSOR         = 0x0010,
            AR_NOT_SUPPORTED    = 0x0020,
            AR_DOCKED           = 0x0040,
            AR_LAPTOP           = 0x0080
        };

        [DllImport("user32.dll")]
        public static extern bool GetAutoRotationState(ref tagAR_STATE input);

        private WindowUtils winUtils;
        
        public UnityEngine.GameObject infoDialog;


        void Awake()
        {
            winUtils = new WindowUtils();
        }
	

        void Start()
        {
            UnityEngine.Debug.Log("StartUpChecks::Application.systemLanguage = " + UnityEngine.Application.systemLanguage);
            Localization.language = Utilities.GetValidLanguage( UnityEngine.Application.systemLanguage.ToString() );
            UnityEngine.Debug.Log("StartUpChecks::Localization.language = " + Localization.language);
            

            winUtils.MaximizeApplicationWindow();
            
            StartCoroutine("WaitForMaximize");
        }


        IEnumerator WaitForMaximize()
        {
            tagAR_STATE autoRotationState = tagAR_STATE.AR_ENABLED;

            yield return new WaitForSeconds(1f); // Delay a little bit for slower system or longer transition animation

           // Have to do this in a co-routine to make this call work on the Asus T100's
            GetAutoRotationState(ref autoRotationState);

            bool hasAR_NOSENSOR = (autoRotationState & tagAR_STATE.AR_NOSENSOR) == tagAR_STATE.AR_NOSENSOR;
            bool hasAR_NOT_SUPPORTED = (autoRotationState & tagAR_STATE.AR_NOT_SUPPORTED) == tagAR_STATE.AR_NOT_SUPPORTED;
            bool hasAR_ENABLED = autoRotationState == tagAR_STATE.AR_ENABLED;

            if (hasAR_NOSENSOR || hasAR_NOT_SUPPORTED)
            {
                UnityEngine.Debug.Log("StartUpChecks::hasAR_NOSENSOR = " + hasAR_NOSENSOR + " hasAR_NOT_SUPPORTED = " + hasAR_NOT_SUPPORTED);
                // At this time all notebooks will get this handler because they will never have
                // a sensor that Windows will report as one, plus the sensor hardware cannot
                // specify its orientation so Unity cannot do anything with its input in that
                // situation.  At that time windows will report AR_NOT_SUPPORTED.

                // At this time stay locked in landscape mode and transition to the forward
                // level.

                Application.LoadLevel("SplashScreen");
            }
            else if (hasAR_ENABLED)
            {
                UnityEngine.Debug.Log("StartUpChecks::hasAR_ENABLED = " + hasAR_ENABLED);
                // If we have a hardware ar sensor, we don't get AR_NOSENSOR or AR_NOTSUPPORTED,
                // and we should get AR_ENABLED, which wins over everything else, and we should
                // be able to auto-rotate, which we are not able to do on desktops agnostic of
                // OS (which is why we get this info).  I don't believe windows will report AR_ENABLED
                // ever if any other flags are on.
                if (UnityEngine.Screen.height > UnityEngine.Screen.width)
                {
                    infoDialog.SetActive(true);
                }
                else
                {
                    winUtils.SetScreenOrientationToLandscape();
                    Application.LoadLevel("SplashScreen");
                }
            }
            else
            {
                UnityEngine.Debug.Log("StartUpChecks::default handler");
                // This is essentially for working on the editor.
                // or for anything not matching what we usually see come back, e.g.
                // docked mode and remote session, though I'm presuming those are nonsense
                // for our app.

                Application.LoadLevel("SplashScreen");
            }
        }


        public void OnOkRestart()
        {
            infoDialog.SetActive( false );
            Process.GetCurrentProcess().Kill(); // close the app.
        }
    }
}

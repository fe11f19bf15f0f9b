/*
 * On click, hides this object's parent after broadcasting MessageName with that parent to
 * ParentObject if set, then sets Social.Instance.BrowserKill and hides the on-screen keyboard.
 */
using UnityEngine;

namespace Syrevex
{
    public class CloseParentOnClick : MonoBehaviour
    {
        public GameObject ParentObject = null;
        public string MessageName;
        private bool disableOnClick = true;

        public void DisableClickDismiss()
        {
            disableOnClick = false;
        }

        public void OnClick()
        {
            // Starts true; once DisableClickDismiss has run, clicks do nothing at all.
            if (disableOnClick)
            {
                if (ParentObject != null)
                {
                    ParentObject.BroadcastMessage(MessageName, transform.parent.gameObject);
                }

                transform.parent.gameObject.SetActive(false);
                Social.Instance.BrowserKill = true;
                OnScreenKeyboard.Hide();
            }
        }
    }
}

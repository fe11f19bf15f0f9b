/*
 * Navigates a help slideshow. Each handler deactivates this slide's object and activates the
 * previous slide, the next slide or the main menu. Closing also tells ApplicationView, when one is
 * assigned, that the help center is done.
 */
using UnityEngine;

namespace UnitySense
{
    public class SlideshowNavigation : MonoBehaviour
    {
        public GameObject mainMenuObject;
        public GameObject previousSlideObject;
        public GameObject nextSlideObject;
        public ApplicationView appView;

        private void Awake()
        {
        }

        private void Start()
        {
        }

        // OnEnable is called when the script/object is enabled
        private void OnEnable()
        {
        }

        public void onPreviousSlide()
        {
            gameObject.SetActive(false);
            previousSlideObject.SetActive(true);
        }
    
        public void onNextSlide()
        {
            gameObject.SetActive(false);
            nextSlideObject.SetActive(true);
        }

        public void onReturnToMainMenu()
        {
            gameObject.SetActive(false);
            mainMenuObject.SetActive(true);
        }

        public void onClose()
        {
            gameObject.SetActive(false);
            // appView may be left unassigned; the slide still closes.
            if (appView != null)
                appView.SetHelpCenterIsDone(true);
        }
    }
}

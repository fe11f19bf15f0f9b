/*
 * Shows a modal overlay with a main and a sub message over a translucent background, with an
 * optional wait animation. Each time the component is enabled it clears and centres both labels,
 * hides the animation and turns off the orbit camera found in Awake; disabling turns that camera
 * back on. Messages are stored as keys and resolved through Localization, with the key text as
 * fallback, and OnLocalize resolves them again after refreshing the label fonts.
 */
using UnityEngine;

namespace UnitySense
{
    public class ModalWaitEffect : MonoBehaviour
    {
        /// <summary>
        /// Each value maps onto one NGUI label alignment in the two alignment setters; any other
        /// value leaves the label unchanged.
        /// </summary>
        public enum AlignmentType
        {
            Left = 1,
            Right = 2,
            Center = 3,
        }

        // Disable the orbit camera while modal panel is up.
        public GameObject mModalPanel;
        public GameObject mCameraObj;

        public UILabel label;
        public UILabel subLabel;
        public GameObject modalBackground;
        public GameObject waitAnimationSprint;

        /// <summary>
        /// Stays null when mCameraObj is unset or has no OrbitCamera, and then enabling and
        /// disabling leave the camera alone.
        /// </summary>
        private Syrevex.OrbitCamera mOrbitCamera = null;

        /// <summary>
        /// Keys rather than resolved text are kept so OnLocalize can translate them again.
        /// </summary>
        private string mMessageKey;
        private string mSubMessageKey;

        void Awake()
        {
            if (null != mCameraObj)
            {
                mOrbitCamera = mCameraObj.GetComponent<Syrevex.OrbitCamera>();
            }

            waitAnimationSprint.SetActive(false);
        }

        void OnEnable()
        {
            SetBackgroundOpacity(166); // ~65% opacity

            waitAnimationSprint.SetActive(false);
            
            // Clearing through the setters also empties the stored keys, so a later language
            // change does not bring back text from a previous showing.
            SetMessage(string.Empty);
            SetSubMessage(string.Empty);
            label.alignment = NGUIText.Alignment.Center;
            subLabel.alignment = NGUIText.Alignment.Center;

            if (null != mOrbitCamera)
            {
                mOrbitCamera.enabled = false;
            }
        }

        void OnDisable()
        {
            if (null != mOrbitCamera)
            {
                mOrbitCamera.enabled = true;
            }
        }

        public void EnableWaitAnimation(bool enableAnimation)
        {
            if (enableAnimation)
            {
                waitAnimationSprint.SetActive(true);
            }
            else
            {
                waitAnimationSprint.SetActive(false);
            }
        }

        public void SetMessage(string messageText)
        {
            mMessageKey = messageText;

            SetMessage_();
        }

        public void SetSubMessage(string messageText)
        {
            mSubMessageKey = messageText;

            SetSubMessage_();
        }

        public void SetMessageAlignment(ModalWaitEffect.AlignmentType alignType)
        {
            switch(alignType)
            {
                case ModalWaitEffect.AlignmentType.Left:
                    label.alignment = NGUIText.Alignment.Left;
                    break;
                case ModalWaitEffect.AlignmentType.Right:
                    label.alignment = NGUIText.Alignment.Right;
                    break;
                case ModalWaitEffect.AlignmentType.Center:
                    label.alignment = NGUIText.Alignment.Center;
                    break;
            }

        }

        public void SetSubMessageAlignment(ModalWaitEffect.AlignmentType alignType)
        {
            switch (alignType)
            {
                case ModalWaitEffect.AlignmentType.Left:
                    subLabel.alignment = NGUIText.Alignment.Left;
                    break;
                case ModalWaitEffect.AlignmentType.Right:
                    subLabel.alignment = NGUIText.Alignment.Right;
                    break;
                case ModalWaitEffect.AlignmentType.Center:
                    subLabel.alignment = NGUIText.Alignment.Center;
                    break;
            }

        }

        void SetMessage_()
        {
            // When Localization.Get yields null or empty text, the raw key is shown instead; an
            // empty key therefore leaves the label empty.
            label.text = Localization.Get(mMessageKey);

            if (string.IsNullOrEmpty(label.text))
            {
                label.text = mMessageKey;
            }
        }

        void SetSubMessage_()
        {
            subLabel.text = Localization.Get(mSubMessageKey);

            if (string.IsNullOrEmpty(subLabel.text))
            {
                subLabel.text = mSubMessageKey;
            }
        }

        /// <summary>
        /// Both labels need a UILocalizeFont component. Fonts are refreshed first, then only
        /// non-empty keys are looked up again, so empty labels stay as they are.
        /// </summary>
        void OnLocalize()
        {
            label.GetComponent<UILocalizeFont>().SetFont();
            if (!string.IsNullOrEmpty(mMessageKey))
            {
                SetMessage_();
            }

            subLabel.GetComponent<UILocalizeFont>().SetFont();
            if (!string.IsNullOrEmpty(mSubMessageKey))
            {
                SetSubMessage_();
            }
        }

        /// <summary>
        /// alphaValue is on a 0–255 scale and is divided by 255 to give Unity's 0–1 alpha, so 255
        /// is fully opaque and 0 invisible. The white RGB leaves the sprite's colours untinted.
        /// </summary>
        void SetBackgroundOpacity(float alphaValue)
        {
            UISprite sprite = modalBackground.GetComponent<UISprite>();
            sprite.color = new Color(1f, 1f, 1f, alphaValue/255f);
        }
    }
}

/*
 * Extends the modal wait overlay with two arrays of scan tip objects, and isSR300 chooses which
 * array SetScanTip works on. Awake makes every tip transparent and inactive and the sub label
 * transparent, so a tip activated later stays invisible until FadeTipsIn raises its alpha.
 * SetScanTip shows one tip, hides the rest of that array and puts the matching text key into the
 * sub message. The fade methods tween the tips of both arrays regardless of the flag. The main
 * intro message can be faded out and later reset to empty at full opacity.
 */
using UnityEngine;

namespace UnitySense
{
    public class ScanTipsWaitEffect : ModalWaitEffect
    {
        public bool isSR300;

        public GameObject[] scanTipsR200;

        public GameObject[] scanTipsSR300;

        /// <summary>
        /// Indexed in parallel with whichever tip array is in use; if this array is shorter, the
        /// sub message is left unchanged for the higher indices.
        /// </summary>
        public string[] scanTipsTextKeys;

        void Awake()
        {
            for (int i = 0; i < scanTipsR200.Length; ++i)
            {
                if(scanTipsR200[i] != null)
                {
                    scanTipsR200[i].transform.GetComponent<UIWidget>().alpha = 0;

                    scanTipsR200[i].SetActive(false);
                }
            }

            for (int i = 0; i < scanTipsSR300.Length; ++i)
            {
                if(scanTipsSR300[i] != null)
                {
                    scanTipsSR300[i].transform.GetComponent<UIWidget>().alpha = 0;

                    scanTipsSR300[i].SetActive(false);
                }
            }

            subLabel.alpha = 0;
        }

        public void SetScanTip(int tipIndex)
        {
            if (isSR300)
            {
                // An index at or past the array length does nothing. A negative index passes this
                // check but matches no element, so it hides every non-null tip and leaves the sub
                // message unchanged.
                if (tipIndex < scanTipsSR300.Length)
                {
                    for (int i = 0; i < scanTipsSR300.Length; ++i)
                    {
                        if (scanTipsSR300[i] != null)
                        {
                            if (i == tipIndex)
                            {
                                // Activating a tip does not change its alpha, so a tip still at 0
                                // from Awake or FadeTipsOut stays invisible.
                                scanTipsSR300[tipIndex].SetActive(true);

                                if(tipIndex < scanTipsTextKeys.Length)
                                {
                                    SetSubMessage(scanTipsTextKeys[tipIndex]);
                                }
                            }
                            else
                            {
                                scanTipsSR300[i].SetActive(false);
                            }
                        }
                    }
                }
            }
            else
            {
                // Example: with isSR300 false, three R200 tips and tipIndex 1, tip 1 is activated,
                // tips 0 and 2 are deactivated, and the sub message is set from
                // scanTipsTextKeys[1] if that entry exists.
                if (tipIndex < scanTipsR200.Length)
                {
                    for (int i = 0; i < scanTipsR200.Length; ++i)
                    {
                        if (scanTipsR200[i] != null)
                        {
                            if (i == tipIndex)
                            {
                                scanTipsR200[tipIndex].SetActive(true);

                                if (tipIndex < scanTipsTextKeys.Length)
                                {
                                    SetSubMessage(scanTipsTextKeys[tipIndex]);
                                }
                            }
                            else
                            {
                                scanTipsR200[i].SetActive(false);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The tips fade out over 1 s here and fade in over 2 s in FadeTipsIn; both methods act on
        /// both arrays, whatever isSR300 is set to.
        /// </summary>
        public void FadeTipsOut()
        {
            float fadeDuration = 1f;
            float endOpacity = 0f;

            for (int i = 0; i < scanTipsR200.Length; ++i)
            {
                if(scanTipsR200[i] != null)
                {
                    TweenAlpha.Begin(scanTipsR200[i], fadeDuration, endOpacity);
                    // The sub label tween starts inside the R200 loop, once for each non-null
                    // entry, so the sub label fades only when that array has at least one non-null
                    // tip.
                    TweenAlpha.Begin(subLabel.gameObject, fadeDuration, endOpacity);
                }
            }

            for (int i = 0; i < scanTipsSR300.Length; ++i)
            {
                if(scanTipsSR300[i] != null)
                {
                    TweenAlpha.Begin(scanTipsSR300[i], fadeDuration, endOpacity);
                }
            }
        }

        public void FadeTipsIn()
        {
            float fadeDuration = 2f;
            float endOpacity = 1f;

            for (int i = 0; i < scanTipsR200.Length; ++i)
            {
                if(scanTipsR200[i] != null)
                {
                    TweenAlpha.Begin(scanTipsR200[i], fadeDuration, endOpacity);
                    // As in FadeTipsOut, the sub label fades in only if the R200 array has a
                    // non-null entry.
                    TweenAlpha.Begin(subLabel.gameObject, fadeDuration, endOpacity);
                }
            }

            for (int i = 0; i < scanTipsSR300.Length; ++i)
            {
                if(scanTipsSR300[i] != null)
                {
                    TweenAlpha.Begin(scanTipsSR300[i], fadeDuration, endOpacity);
                }
            }
        }

        /// <summary>
        /// Only the main label fades. Its stored key is kept, so OnLocalize can still rewrite the
        /// text while the label is transparent.
        /// </summary>
        public void FadeIntroMessageOut()
        {
            float fadeDuration = 2f;
            float endOpacity = 0f;

            TweenAlpha.Begin(label.gameObject, fadeDuration, endOpacity);
        }

        /// <summary>
        /// Clears the message and sets its alpha back to 1 at once, undoing FadeIntroMessageOut.
        /// </summary>
        public void ResetIntroMessage()
        {
            SetMessage(string.Empty);
            this.label.transform.GetComponent<UIWidget>().alpha = 1;
        }
    }
}

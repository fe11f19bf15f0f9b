/*
 * Binds an advanced scan settings panel to a ScanApplication. On Start, and again when either tab
 * is selected, InitControls reads the application's voxel resolution, countdown duration, object
 * size and five on/off flags, then writes them into the sliders and toggles. Each slider is used
 * as a four-step control with positions 0, 0.333333, 0.666666 and 1.0. The OnChange handlers turn
 * a slider value back into a setting by threshold, and the toggle callbacks forward each switch
 * straight to the matching Scan method. SetApplication has to be called before Start so these
 * reads and writes reach an application.
 */
using UnityEngine;
using static Syrevex.ADPFusion2;
namespace UnitySense
{
    public class AdvancedSettingsDialog : MonoBehaviour
    {
        /// <summary>
        /// Set only through SetApplication; every handler below reads from or writes to it.
        /// </summary>
        private ScanApplication scanApplication;

        /// <summary>
        /// Each slider is placed by InitControls at one of four positions, and its OnChange handler
        /// reads the value back by the bands below 0.1, 0.4, 0.7 and up to 1.0.
        /// </summary>
        public UISlider         resolutionSlider;
        public UISlider         objectSizeSlider;
        public UISlider         countDownSlider;

        public ToggleButton trackAssistToggle;
        public ToggleButton brightnessCorrectionToggle;
        public ToggleButton advancedTrackingToggle;

        public GameObject       countdownToggleObject;
        public ToggleButton     countdownToggle;

        public GameObject       imagePromptToggleObject;
        public ToggleButton     imagePromptToggle;

        /// <summary>
        /// Unity runs Start once before the first frame, so the controls are filled from whatever
        /// application SetApplication stored by then.
        /// </summary>
        public void Start()
        {
            InitControls();
        }



        public void Awake()
        {
            
        }

        public void SetApplication(ScanApplication app)
        {
            scanApplication = app;
        }

        /// <summary>
        /// Copies every setting from the application into the controls, registers the toggle
        /// callbacks, then switches each toggle to match its flag.
        /// </summary>
        private void InitControls()
        {
            // With no application set, the three sliders keep whatever value they already had.
            if (scanApplication != null)
            {
                // Levels 0 to 3 map to the four slider positions, and any other value puts the
                // slider at 0. For example, 2 gives 0.666666, which OnChangeResolution reads back
                // as High because it lies between 0.4 and 0.7.
                int voxelResolution = scanApplication.ScanGetVoxelResolution();
                switch (voxelResolution)
                {
                    case 0:
                        resolutionSlider.value = 0.0f;
                        break;

                    case 1:
                        resolutionSlider.value = 0.333333f;
                        break;

                    case 2:
                        resolutionSlider.value = 0.666666f;
                        break;

                    case 3:
                        resolutionSlider.value = 1.0f;
                        break;

                    default:
                        resolutionSlider.value = 0.0f;
                        break;
                }

                // The known durations are 0, 3, 5 and 10, the same ones OnChangeCountDownTime
                // writes. An unknown duration falls back to the 3 position, 0.333333, whereas the
                // other two sliders fall back to 0.
                int countdownDuration = scanApplication.GetCountDownTimeDuration();
                switch (countdownDuration)
                {
                    case 0:
                        countDownSlider.value = 0.0f;
                        break;

                    case 3:
                        countDownSlider.value = 0.333333f;
                        break;

                    case 5:
                        countDownSlider.value = 0.666666f;
                        break;

                    case 10:
                        countDownSlider.value = 1.0f;
                        break;

                    default:
                        countDownSlider.value = 0.333333f;
                        break;
                }

                // The object size is cast to int and handled like resolution: 0 to 3 go to the
                // four positions, and anything else goes to 0.
                int objectSize = (int)scanApplication.GetObjectSize();

                switch (objectSize)
                {
                    case 0:
                        objectSizeSlider.value = 0.0f;
                        break;

                    case 1:
                        objectSizeSlider.value = 0.333333f;
                        break;

                    case 2:
                        objectSizeSlider.value = 0.666666f;
                        break;

                    case 3:
                        objectSizeSlider.value = 1.0f;
                        break;

                    default:
                        objectSizeSlider.value = 0.0f;
                        break;
                }
            }

            // Each toggle gets a localization key as its label, plus an on and an off callback
            // that forward to the application's enable and disable methods.
            trackAssistToggle.SetLabelText("AdvSettings_TrackAssist");
            trackAssistToggle.SetCallbackToggleOn(new ToggleButton.OnToggleOnEvent(OnTrackAssistEnable));
            trackAssistToggle.SetCallbackToggleOff(new ToggleButton.OnToggleOffEvent(OnTrackAssistDisable));

            brightnessCorrectionToggle.SetLabelText("AdvSettings_BrightnessCorrection");
            brightnessCorrectionToggle.SetCallbackToggleOn(new ToggleButton.OnToggleOnEvent(OnBrightnessCorrectionEnable));
            brightnessCorrectionToggle.SetCallbackToggleOff(new ToggleButton.OnToggleOffEvent(OnBrightnessCorrectionDisable));

            advancedTrackingToggle.SetLabelText("AdvSettings_ColorTracking");
            advancedTrackingToggle.SetCallbackToggleOn(new ToggleButton.OnToggleOnEvent(OnAdvancedTrackingEnable));
            advancedTrackingToggle.SetCallbackToggleOff(new ToggleButton.OnToggleOffEvent(OnAdvancedTrackingDisable));

            countdownToggle.SetLabelText("AdvSettings_ThreeSecondDelay");
            countdownToggle.SetCallbackToggleOn(new ToggleButton.OnToggleOnEvent(OnCountdownEnable));
            countdownToggle.SetCallbackToggleOff(new ToggleButton.OnToggleOffEvent(OnCountdownDisable));

            imagePromptToggle.SetLabelText("AdvSettings_PromptForImageCapture");
            imagePromptToggle.SetCallbackToggleOn(new ToggleButton.OnToggleOnEvent(OnImagePromptEnable));
            imagePromptToggle.SetCallbackToggleOff(new ToggleButton.OnToggleOffEvent(OnImagePromptDisable));

            // Each toggle is switched to mirror the application's current flag, so the panel shows
            // settings changed elsewhere whenever a tab is reselected.
            if (scanApplication.IsTrackAssistEnabled())
            {
                trackAssistToggle.SetToggleOn();
            }
            else
            {
                trackAssistToggle.SetToggleOff();
            }
            if (scanApplication.IsBrightnessCorrectionEnabled())
            {
                brightnessCorrectionToggle.SetToggleOn();
            }
            else
            {
                brightnessCorrectionToggle.SetToggleOff();
            }
            if (scanApplication.IsAdvancedTrackingEnabled())
            {
                advancedTrackingToggle.SetToggleOn();
            }
            else
            {
                advancedTrackingToggle.SetToggleOff();
            }
            if (scanApplication.IsCountdownTimerEnabled())
            {
                countdownToggle.SetToggleOn();
            }
            else
            {
                countdownToggle.SetToggleOff();
            }
            if (scanApplication.IsImagePromptEnabled())
            {
                imagePromptToggle.SetToggleOn();
            }
            else
            {
                imagePromptToggle.SetToggleOff();
            }
        }

        public void OnAdvancedTrackingEnable()
        {
            scanApplication.ScanAdvancedTrackingEnable();
        }

        public void OnAdvancedTrackingDisable()
        {
            scanApplication.ScanAdvancedTrackingDisable();
        }

        public void OnImagePromptEnable()
        {
            scanApplication.ScanImagePromptEnable();
        }

        public void OnImagePromptDisable()
        {
            scanApplication.ScanImagePromptDisable();
        }

        public void OnCountdownEnable()
        {
            scanApplication.ScanCountdownTimerEnable();
        }

        public void OnCountdownDisable()
        {
            scanApplication.ScanCountdownTimerDisable();
        }

        public void OnTrackAssistEnable()
        {
            scanApplication.ScanTrackAssistEnable();
        }

        public void OnTrackAssistDisable()
        {
            scanApplication.ScanTrackAssistDisable();
        }

        public void OnBrightnessCorrectionEnable()
        {
            scanApplication.ScanBrightnessCorrectionEnable();
        }

        public void OnBrightnessCorrectionDisable()
        {
            scanApplication.ScanBrightnessCorrectionDisable();
        }

        /// <summary>
        /// Monochrome is treated as the opposite of colour fill, so enabling it disables fill and
        /// disabling it enables fill.
        /// </summary>
        public void OnMonoChromeEnable()
        {
            scanApplication.ScanColorScanFillDisable();
        }

        public void OnMonoChromeDisable()
        {
            scanApplication.ScanColorScanFillEnable();
        }

        /// <summary>
        /// Thresholds 0.1, 0.4 and 0.7 fall between the four slider positions, so each position
        /// picks one size; for example, 0.333333 is under 0.4 and gives Medium. A value above 1.0
        /// matches no branch and leaves the size unchanged.
        /// </summary>
        public void OnChangeScanVolume()
        {
            if (objectSizeSlider.value < 0.1)
            {
                scanApplication.SetObjectSize(ObjectSize.ObjectSizeSmall);
            }
            else if (objectSizeSlider.value < 0.4)
            {
                scanApplication.SetObjectSize(ObjectSize.ObjectSizeMedium);
            }
            else if (objectSizeSlider.value < 0.7)
            {
                scanApplication.SetObjectSize(ObjectSize.ObjectSizeLarge);
            }
            else if (objectSizeSlider.value <= 1.0)
            {
                scanApplication.SetObjectSize(ObjectSize.ObjectSizeExtraLarge);
            }
        }

        /// <summary>
        /// Uses the same bands as OnChangeScanVolume: 0 gives Low, 0.333333 gives Medium, 0.666666
        /// gives High and 1.0 gives VeryHigh.
        /// </summary>
        public void OnChangeResolution()
        {
            if (resolutionSlider.value < 0.1)
            {
                scanApplication.ScanSetVoxelResolution(Syrevex.ADPFusion2.Resolution.ResolutionLow);
            }
            else if (resolutionSlider.value < 0.4)
            {
                scanApplication.ScanSetVoxelResolution(Syrevex.ADPFusion2.Resolution.ResolutionMedium);
            }
            else if (resolutionSlider.value < 0.7)
            {
                scanApplication.ScanSetVoxelResolution(Syrevex.ADPFusion2.Resolution.ResolutionHigh);
            }
            else if (resolutionSlider.value <= 1.0)
            {
                scanApplication.ScanSetVoxelResolution(Syrevex.ADPFusion2.Resolution.ResolutionVeryHigh);
            }
        }

        /// <summary>
        /// Maps the same four bands to 0, 3, 5 and 10 seconds, the values InitControls recognises;
        /// for example, 0.666666 is below 0.7 and sets 5.
        /// </summary>
        public void OnChangeCountDownTime()
        {
            if (countDownSlider.value < 0.1)
            {
                scanApplication.SetCountDownTimeDuration(0);
            }
            else if (countDownSlider.value < 0.4)
            {
                scanApplication.SetCountDownTimeDuration(3);
            }
            else if (countDownSlider.value < 0.7)
            {
                scanApplication.SetCountDownTimeDuration(5);
            }
            else if (countDownSlider.value <= 1.0)
            {
                scanApplication.SetCountDownTimeDuration(10);
            }
        }

        /// <summary>
        /// Both tab handlers rebuild the controls from the application, which also registers the
        /// toggle callbacks again.
        /// </summary>
        public void OnSelextTab1()
        {
            InitControls();
        }

        public void OnSelectTab2()
        {
            InitControls();
        }
    }
}

/*
 * Binds the settings menu's toggle switches to a ScanApplication and lays the menu out for the
 * connected scanner model. SetApplication must supply the application before Start. Start labels
 * each toggle, wires its on and off callbacks to one application call each, and sets each toggle
 * from the application's current state. InitControls then places anchors, dividers and the
 * portrait row by product name, and enables advanced settings only when a scanner type is
 * reported. OnEnable repeats that layout each time the menu is shown.
 */
using UnityEngine;

namespace UnitySense
{
    public class SettingsMenuView : MonoBehaviour
    {
        /// <summary>
        /// Supplied by SetApplication. Start, InitControls and every toggle callback dereference
        /// it.
        /// </summary>
        private ScanApplication scanApplication;

        public GameObject settingsMenu;

        public ToggleButton targetRingToggle;
        public ToggleButton objectRecognitionToggle;
        public ToggleButton displayWireframeToggle;
        public ToggleButton displayTextureToggle;
        public ToggleButton displayPortraitToggle;

        public GameObject portraitToggleObject;
        public GameObject menuDividerObject2;
        public GameObject menuDividerObject3;

        public UIWidget settingsMenuWidget;

        public UIWidget advancedSettingsWidget;
        public UIButton advancedSettingsButton;
        public UILabel advancedSettingsLabel;

        public GameObject advancedSettingsDialog;
        private string scannerType;
        public AdvancedSettingsDialog advancedSettingsDialogScript;
        /// <summary>
        /// Set at the end of Start. Unity calls OnEnable before Start on first activation, so this
        /// flag keeps InitControls from laying out the menu until Start has finished once.
        /// </summary>
        private bool initialized;

        // Use this for initialization
        public void Start()
        {
            // add callback for target ring toggle switch
            targetRingToggle.SetLabelText("Target Ring");
            // Each toggle's on and off callbacks are the matching handler pairs further below.
            targetRingToggle.SetCallbackToggleOn(OnTargetRingEnable);
            targetRingToggle.SetCallbackToggleOff(OnTargetRingDisable);

            // add callback for object recognition toggle switch
            objectRecognitionToggle.SetLabelText("Object Recognition");
            objectRecognitionToggle.SetCallbackToggleOn(OnObjectRecognitionEnable);
            objectRecognitionToggle.SetCallbackToggleOff(OnObjectRecognitionDisable);

            // add callback for display wireframe toggle switch
            displayWireframeToggle.SetLabelText("Display Wireframe");
            displayWireframeToggle.SetCallbackToggleOn(OnWireframeEnable);
            displayWireframeToggle.SetCallbackToggleOff(OnWireframeDisable);

            // add callback for display texture toggle switch
            displayTextureToggle.SetLabelText("Display Color");
            displayTextureToggle.SetCallbackToggleOn(OnTextureEnable);
            displayTextureToggle.SetCallbackToggleOff(OnTextureDisable);

            // add callback for portrait toggle switch
            displayPortraitToggle.SetLabelText("Portrait Orientation");
            displayPortraitToggle.SetCallbackToggleOn(OnPortraitEnable);
            displayPortraitToggle.SetCallbackToggleOff(OnPortraitDisable);

            // sync toggle state for display wireframe
            ScanApplication.RenderingStates renderingMode = scanApplication.GetRenderingMode();
            // Modes other than NORMAL and WIREFRAME fall to the default, which shows the toggle
            // off and puts the application back into NORMAL, so the toggle and the mode agree.
            switch (renderingMode)
            {
                case ScanApplication.RenderingStates.NORMAL:
                    displayWireframeToggle.SetToggleOff();
                    scanApplication.SetRenderingMode(ScanApplication.RenderingStates.NORMAL);
                    break;

                case ScanApplication.RenderingStates.WIREFRAME:
                    displayWireframeToggle.SetToggleOn();
                    scanApplication.SetRenderingMode(ScanApplication.RenderingStates.WIREFRAME);
                    break;

                default:
                    displayWireframeToggle.SetToggleOff();
                    scanApplication.SetRenderingMode(ScanApplication.RenderingStates.NORMAL);
                    break;
            }

            // sync toggle state for display texture
            if (scanApplication.IsTextureVisible())
            {
                displayTextureToggle.SetToggleOn();
            }
            else
            {
                displayTextureToggle.SetToggleOff();
            }

            // sync toggle state for object target ring
            if (scanApplication.IsTargetRingEnabled())
            {
                targetRingToggle.SetToggleOn();
            }
            else
            {
                targetRingToggle.SetToggleOff();
            }

            // sync toggle state for object recognition
            if (scanApplication.IsObjectRecognitionEnabled())
            {
                objectRecognitionToggle.SetToggleOn();
            }
            else
            {
                objectRecognitionToggle.SetToggleOff();
            }

            // sync toggle state for portrait (F250 and PRIMESENSE only)
            if ((scanApplication.GetProductName() == "F250") ||
                (scanApplication.GetProductName() == "PRIMESENSE"))
            {
                // For other products the portrait toggle keeps whatever state it had, and
                // InitControls hides its row for R200 and F200.
                if (scanApplication.ScanGetPortrait())
                {
                    displayPortraitToggle.SetToggleOn();
                }
                else
                {
                    displayPortraitToggle.SetToggleOff();
                }
            }

            // initialized must be set before this call, otherwise InitControls would return at
            // once.
            initialized = true;
            InitControls();
        }

        public void OnEnable()
        {
            InitControls();
        }

        //! @brief  Initializes the controls for each individual scanner type.
        //! 
        //! @param  none
        //! @return void
        public void InitControls()
        {
            if (!initialized)
                return;

            // These defaults apply before the product checks. A product matching none of them
            // keeps bottom anchor -460 with divider 2 hidden, and leaves the portrait row, divider
            // 3 and the advanced settings anchors as they were.
            settingsMenuWidget.bottomAnchor.absolute = -460;
            menuDividerObject2.SetActive(false);

            if (scanApplication.GetProductName() == "R200")
            {
                portraitToggleObject.SetActive(false);
                settingsMenuWidget.bottomAnchor.absolute = -386;
                menuDividerObject3.SetActive(false);
                menuDividerObject2.SetActive(true);
                advancedSettingsWidget.bottomAnchor.absolute = -293;
                advancedSettingsWidget.topAnchor.absolute = -245;
            }
            else if (scanApplication.GetProductName() == "F200")
            {
                portraitToggleObject.SetActive(false);
                settingsMenuWidget.bottomAnchor.absolute = -386;
                menuDividerObject2.SetActive(true);
                menuDividerObject3.SetActive(false);
                advancedSettingsWidget.bottomAnchor.absolute = -293;
                advancedSettingsWidget.topAnchor.absolute = -245;
            }
            else if (scanApplication.GetProductName() == "F250")
            {
                // F250 and PRIMESENSE keep the portrait row, both dividers and the full -460
                // height. Their advanced settings anchors sit at -360 and -312, which is 67 units
                // from the shorter layout.
                portraitToggleObject.SetActive(true);
                settingsMenuWidget.bottomAnchor.absolute = -460;
                menuDividerObject2.SetActive(true);
                menuDividerObject3.SetActive(true);
                advancedSettingsWidget.bottomAnchor.absolute = -360;
                advancedSettingsWidget.topAnchor.absolute = -312;
            }
            else if (scanApplication.GetProductName() == "PRIMESENSE")
            {
                portraitToggleObject.SetActive(true);
                settingsMenuWidget.bottomAnchor.absolute = -460;
                menuDividerObject2.SetActive(true);
                menuDividerObject3.SetActive(true);
                advancedSettingsWidget.bottomAnchor.absolute = -360;
                advancedSettingsWidget.topAnchor.absolute = -312;
            }

            // Re-read on every call, so the advanced settings button follows the scanner type each
            // time the menu opens.
            scannerType = scanApplication.GetScannerType();

            if (string.IsNullOrEmpty(scannerType))
            {
                // A null or empty type disables the button and greys its label to (128,128,128);
                // otherwise the button is enabled and the label is black.
                advancedSettingsButton.enabled = false;
                advancedSettingsLabel.color = new Color32(128, 128, 128, 255);
            }
            else
            {
                advancedSettingsButton.enabled = true;
                advancedSettingsLabel.color = new Color32(0, 0, 0, 255);
            }
        }

        public void SetApplication(ScanApplication app)
        {
            scanApplication = app;
        }

        /// <summary>
        /// Each toggle handler forwards exactly one call to the application.
        /// </summary>
        public void OnTargetRingEnable()
        {
            scanApplication.ScanTargetRingEnable();
        }

        public void OnTargetRingDisable()
        {
            scanApplication.ScanTargetRingDisable();
        }

        public void OnObjectRecognitionEnable()
        {
            scanApplication.ScanObjectRecognitionEnable();
        }

        public void OnObjectRecognitionDisable()
        {
            scanApplication.ScanObjectRecognitionDisable();
        }

        public void OnWireframeEnable()
        {
            scanApplication.SetRenderingMode(ScanApplication.RenderingStates.WIREFRAME);
        }

        public void OnWireframeDisable()
        {
            scanApplication.SetRenderingMode(ScanApplication.RenderingStates.NORMAL);
        }

        public void OnTextureEnable()
        {
            scanApplication.ShowTextures();
        }

        public void OnTextureDisable()
        {
            scanApplication.HideTextures();
        }

        public void OnPortraitEnable()
        {
            scanApplication.ScanSetPortrait(true);
        }

        public void OnPortraitDisable()
        {
            scanApplication.ScanSetPortrait(false);
        }

        public void OnAdvancedSettings()
        {
            // Hands the same application to the advanced settings dialog and hides this menu, so
            // only one of the two is shown.
            advancedSettingsDialog.SetActive(true);
            advancedSettingsDialogScript.SetApplication(scanApplication);
            settingsMenu.SetActive(false);
        }
    }
}

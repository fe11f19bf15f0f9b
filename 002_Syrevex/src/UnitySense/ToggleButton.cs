namespace UnitySense
{
using UnityEngine;

/**
 * @brief Manages a toggle button with a child label
 * 
 * You can found in the scans - settings - toggle button prefab and to make easier
 * to change the text label you will find a function to pass a code and if that
 * code is in the localization file it will give you back the entry in the current
 * language
 */
public class ToggleButton : MonoBehaviour {

    //! The child buttons and label that make up the toggle
    public GameObject toggleOnButton;
    public UIButton toggleOnButtonScript;
    public GameObject toggleOffButton;
    public UIButton toggleOffButtonScript;
    public GameObject toggleLabel;
    public UILabel toggleLabelScript;
    public bool toggleOn = false;
    public string toggleLabelTextKey;

    //The on and off delegates for sending the button press from the GUI and from the parent object can use these delegates to do work.
    public delegate void OnToggleOnEvent();
    private OnToggleOnEvent ToggleOnCallBackFunction;
    public delegate void OnToggleOffEvent();
    private OnToggleOffEvent ToggleOffCallBackFunction;
    private bool mStarted = false; ///< check before updating label font


	/**
	 *	find the child buttons and label, hook up the click handlers and start in the off state
	 */
    public void Awake() {
        // The children ToggleOnButton, ToggleOffButton and ToggleLabel must exist under this
        // object; if one is missing, its lookup throws here.
        toggleOnButton = this.transform.Find("ToggleOnButton").gameObject;
        if (toggleOnButton != null) {

            toggleOnButtonScript = toggleOnButton.transform.GetComponent<UIButton>();
            // Clicking the visible on button switches to off, and clicking the off button switches
            // to on, so only one of the two is active at a time.
            EventDelegate.Set(toggleOnButtonScript.onClick, SetToggleOff);
        }
        toggleOffButton = this.transform.Find("ToggleOffButton").gameObject;
        if (toggleOffButton != null) {
            toggleOffButtonScript = toggleOffButton.transform.GetComponent<UIButton>();
            EventDelegate.Set(toggleOffButtonScript.onClick, SetToggleOn);
        }
        toggleLabel = this.transform.Find("ToggleLabel").gameObject;
        if (toggleLabel != null) {
            toggleLabelScript = toggleLabel.transform.GetComponent<UILabel>();
        }
        // Fires the off callback only if one was registered before this Awake ran.
        SetToggleOff();
        SetLabelText(string.Empty);
        // Clears any key set in the Inspector, so OnEnable re-translates only keys later passed to
        // SetLabelText.
        toggleLabelTextKey = string.Empty;

    }

    public void Start()
    {
        mStarted = true;
    }

    public void OnEnable()
    {
        if (toggleLabelTextKey != string.Empty)
        {
            SetLabelText(toggleLabelTextKey);

            UILocalizeFont localizeFont = GetComponent<UILocalizeFont>();
            // Before Start, font setup is left to UILocalizeFont's own Start.
            if (mStarted && localizeFont)
            {
                localizeFont.OnLocalize();
            }
        }
    }

    public void SetCallbackToggleOn(OnToggleOnEvent callbackFunction)
    {
        ToggleOnCallBackFunction = callbackFunction;
    }

    public void SetCallbackToggleOff(OnToggleOffEvent callbackFunction)
    {
        ToggleOffCallBackFunction = callbackFunction;
    }

    /**
     *	@brief Set the label text
     *
     *	@param labelText A string code to use in the language file
     	
     *	Try to find a string in the localization file by key, if not use the code
     */
    public void SetLabelText(string labelText) {
        if (!string.IsNullOrEmpty(labelText)) {
            // Keeps the key so OnEnable can translate again after a language change; an empty
            // translation falls back to showing the key itself.
            toggleLabelTextKey = labelText;
            toggleLabelScript.text = Localization.Get(labelText);

            if (string.IsNullOrEmpty(toggleLabelScript.text))
            {
                toggleLabelScript.text = labelText;
            }
        }
        else {
            // Null or empty clears the label and keeps the previous key.
            toggleLabelScript.text = labelText;
        }
    }

	/**
	 *	Shows the on button and hides the off button
     *
     * sets the toggle on flag to true
	 */
    public void SetToggleOn()
    {
        toggleOn = true;
        toggleOnButton.SetActive(true);
        toggleOffButton.SetActive(false);
        // Callbacks are optional; without one, only the visible state changes.
        if(ToggleOnCallBackFunction != null)
        {
            ToggleOnCallBackFunction();
        }
    }

	/**
	 *	Shows the off button and hides the on button
	 */
    public void SetToggleOff()
    {
        toggleOn = false;
        toggleOnButton.SetActive(false);
        toggleOffButton.SetActive(true);
        if(ToggleOffCallBackFunction != null)
        {
            ToggleOffCallBackFunction();
        }
    }

    /**
     *	Returns the state of the button
     */
    public bool IsToggleOn() {
        return toggleOn;
    }

}
}

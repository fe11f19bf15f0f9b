/*
 * Sets a label's font for the current localization language, using per-language fonts from a
 * shared application view, and can override font size and style per language. Start records the
 * label's own font, size and style as defaults, finds the view, then localizes. OnEnable and
 * SetFont localize again later. When nothing matches, the label falls back to the recorded
 * defaults.
 */
namespace UnitySense
{
using UnityEngine;

/// <summary>
/// Localize labels with appropriate fonts.
/// </summary>
[RequireComponent(typeof(UIWidget))]
[AddComponentMenu("NGUI/UI/LocalizeFont")]
public class UILocalizeFont : MonoBehaviour
{
	bool mStarted = false;
    public string[] overrideLanguages;
    public int[] overrideFontSizes;
    public FontStyle[] overrideFontStyles;

    /// <summary>
    /// Captured in Start before any localization changes them, so they can restore the label when
    /// no font or override matches.
    /// </summary>
    int defaultFontSize;
    FontStyle defaultFontStyle;
    Font defaultFont;

    /// <summary>
    /// Static, so the first instance to start looks up the view and every instance shares it.
    /// </summary>
    private static ApplicationView appView = null;

    /// <summary>
    /// Localize the text on start.
    /// </summary>
    void Start ()
    {
        mStarted = true;

        UILabel thisLabel = GetComponent<UILabel>();
        if (thisLabel)
        {
            defaultFontSize = thisLabel.fontSize;
            defaultFontStyle = thisLabel.fontStyle;
            defaultFont = thisLabel.ambigiousFont;
        }

        if (!appView)
        {
            GameObject mainViewGameObject = GameObject.Find("UserInterface/UI Root/ApplicationShellInterface");
            appView = mainViewGameObject.GetComponent<ApplicationView>();
        }
        OnLocalize();
    }

    void OnEnable()
    {
        // Skipped before Start, since the defaults and the view are not set up yet.
        if (mStarted)
            OnLocalize();
    }

    /// <summary>
    /// Set the required font.
    /// </summary>

    public void SetFont()
    {
       OnLocalize();        
    }

    /// <summary>
    /// Localize the label.
    /// </summary>
    public void OnLocalize ()
    {
        UILabel thisLabel = GetComponent<UILabel>();

        if (thisLabel != null && appView != null)
        {
            // find correct font
            bool foundFont = false;
            // There is no break, so if a language is listed twice, the last entry that has a font
            // wins; the fonts array is indexed in parallel with the languages.
            for (int i = 0; i < appView.localizationLanguages.Length; i++)
            {
                if (Localization.language == appView.localizationLanguages[i])
                {
                    if (appView.localizationFonts[i])
                    {
                        thisLabel.ambigiousFont = appView.localizationFonts[i];
                        foundFont = true;
                    }
                }
            }

            if (!foundFont)
                thisLabel.ambigiousFont = defaultFont;

            if(overrideLanguages.Length > 0)
                ApplyOverrides(thisLabel);
        }
    }
    
    void ApplyOverrides(UILabel thisLabel)
    {
        bool foundOverride = false;
        for (int i = 0; i < overrideLanguages.Length; i++)
        {
            if (Localization.language == overrideLanguages[i])
            {
                // Sizes apply only when this array lines up with overrideLanguages, and a size of
                // zero or less is not applied.
                if(overrideFontSizes.Length == overrideLanguages.Length)
                {
                    if (overrideFontSizes[i] > 0)
                    {
                        thisLabel.fontSize = overrideFontSizes[i];
                        foundOverride = true;
                    }
                }
                
                if(overrideFontStyles.Length == overrideLanguages.Length)
                {
                    thisLabel.fontStyle = overrideFontStyles[i];
                    foundOverride = true;
                }
            }
        }

        // Example: the language matches but both arrays are shorter than overrideLanguages, so
        // nothing applies and the default size and style come back.
        if(!foundOverride)
        {
            thisLabel.fontSize = defaultFontSize;
            thisLabel.fontStyle = defaultFontStyle;
        }
    }
}
}

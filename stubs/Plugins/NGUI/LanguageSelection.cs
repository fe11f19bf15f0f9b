// Stands in for NGUI's LanguageSelection: its UIPopupList shows the current language; a choice sets
// Localization.language.
using UnityEngine;

[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour {
	void Awake() {
		UIPopupList list = GetComponent<UIPopupList>();
		list.value = Localization.language;
		EventDelegate.Set(list.onChange, delegate { Localization.language = UIPopupList.current.value; });
	}
}

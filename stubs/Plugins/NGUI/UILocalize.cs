// Stands in for NGUI's UILocalize: sets its label's text to Localization.Get(key) on start, on enable and on OnLocalize.
using UnityEngine;

public class UILocalize : MonoBehaviour {
	/// The localisation key; when empty, the label's text is taken as the key.
	public string key;

	bool mStarted;

	/// Writes the label's text.
	public string value {
		set {
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) lbl.text = value;
		}
	}

	void OnEnable() {
		if (mStarted) OnLocalize();
	}

	void Start() {
		mStarted = true;
		OnLocalize();
	}

	void OnLocalize() {
		if (string.IsNullOrEmpty(key)) {
			UILabel lbl = GetComponent<UILabel>();
			if (lbl != null) key = lbl.text;
		}
		if (!string.IsNullOrEmpty(key)) value = Localization.Get(key);
	}
}

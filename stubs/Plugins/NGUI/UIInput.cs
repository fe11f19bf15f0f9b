// Stands in for NGUI's UIInput: an input field's text, and which field has the focus (one at a time).
using UnityEngine;

public class UIInput : MonoBehaviour {
	/// The field that has the focus, if any.
	public static UIInput selection;

	string mValue = "";

	public string value {
		get { return mValue; }
		set { mValue = value ?? ""; }
	}

	/// The older name of value.
	public string text {
		get { return value; }
		set { this.value = value; }
	}

	public bool isSelected {
		get { return selection == this; }
		set {
			if (value) selection = this;
			else if (selection == this) selection = null;
		}
	}
}

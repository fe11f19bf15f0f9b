// Stands in for NGUI's UIPopupList: a drop-down list; choosing an item sets value, which runs onChange
// with UIPopupList.current set to this list.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour {
	/// The list whose onChange is running.
	public static UIPopupList current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mValue;

	public string value {
		get { return mValue; }
		set {
			if (mValue == value) return;
			mValue = value;
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}
}

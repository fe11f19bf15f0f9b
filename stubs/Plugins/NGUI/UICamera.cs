// Stands in for NGUI's UICamera: the UI event camera. With no renderer to raycast against, nothing is ever hit,
// so the hovered object is the fall-through object unless someone set it.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour {
	static List<UICamera> list = new List<UICamera>();
	static GameObject mHover;

	/// Receives the events that hit nothing.
	public static GameObject fallThrough;

	public static GameObject hoveredObject {
		get { return mHover != null ? mHover : fallThrough; }
		set { mHover = value; }
	}

	/// The camera of the first enabled UICamera.
	public static Camera mainCamera {
		get {
			list.RemoveAll(c => c == null);
			return list.Count > 0 ? list[0].GetComponent<Camera>() : null;
		}
	}

	void OnEnable() {
		list.Add(this);
	}

	void OnDisable() {
		list.Remove(this);
	}

	public void ProcessMouse() { }

	public void ProcessTouch(bool pressed, bool released) { }
}

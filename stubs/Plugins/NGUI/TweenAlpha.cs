// Stands in for NGUI's TweenAlpha: fades the alpha of the object's widget or panel over a duration.
using UnityEngine;

public class TweenAlpha : MonoBehaviour {
	public float from = 1f;
	public float to = 1f;
	public float duration = 1f;

	float mFactor;

	UIRect rect {
		get {
			UIRect r = GetComponent<UIRect>();
			return r != null ? r : GetComponentInChildren<UIRect>();
		}
	}

	float value {
		get { UIRect r = rect; return r != null ? r.alpha : 1f; }
		set { UIRect r = rect; if (r != null) r.alpha = value; }
	}

	/// Starts fading go's alpha from its current value to alpha; a duration of 0 or less sets it at once.
	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha tw = go.GetComponent<TweenAlpha>();
		if (tw == null) tw = go.AddComponent<TweenAlpha>();
		tw.from = tw.value;
		tw.to = alpha;
		tw.duration = duration;
		tw.mFactor = 0f;
		if (duration <= 0f) {
			tw.value = alpha;
			tw.enabled = false;
		} else {
			tw.enabled = true;
		}
		return tw;
	}

	void Update() {
		mFactor += Time.deltaTime / duration;
		if (mFactor >= 1f) {
			value = to;
			enabled = false;
		} else {
			value = Mathf.Lerp(from, to, mFactor);
		}
	}
}

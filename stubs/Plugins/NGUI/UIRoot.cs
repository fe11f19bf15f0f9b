// Stands in for NGUI's UIRoot: scales its transform so that the UI's height in pixels spans 2 world units.
using UnityEngine;

public class UIRoot : MonoBehaviour {
	public enum Scaling {
		Flexible,
		Constrained,
		ConstrainedOnMobiles
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight = 720;

	void Start() {
		UpdateScale();
	}

	void Update() {
		UpdateScale();
	}

	void UpdateScale() {
		int h = scalingStyle == Scaling.Constrained ? manualHeight : Screen.height;
		float size = 2f / Mathf.Max(1, h);
		transform.localScale = new Vector3(size, size, size);
	}
}

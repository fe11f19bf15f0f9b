// Stands in for NGUI's UIPanel: a group of widgets with an alpha and an optional clip region (nothing is drawn).
using UnityEngine;

public class UIPanel : UIRect {
	/// Clip region: centre x, y and size z (width), w (height); a zero size means no clipping.
	public Vector4 baseClipRegion;

	float mAlpha = 1f;

	public override float alpha {
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// The clip region's size, or the screen's when the panel does not clip.
	public Vector2 GetViewSize() {
		if (baseClipRegion.z > 0f && baseClipRegion.w > 0f) return new Vector2(baseClipRegion.z, baseClipRegion.w);
		return new Vector2(Screen.width, Screen.height);
	}

	/// Rebuilds the draw calls in NGUI; here there are none.
	public void Invalidate(bool includeChildren) { }
}

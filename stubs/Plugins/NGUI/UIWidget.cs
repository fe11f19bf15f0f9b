// Stands in for NGUI's UIWidget: a rectangle of width x height centred on its transform, with a colour.
using UnityEngine;

public class UIWidget : UIRect {
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public override float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	/// Bottom-left, top-left, top-right, bottom-right, in world space.
	public Vector3[] worldCorners {
		get {
			float x = width * 0.5f;
			float y = height * 0.5f;
			Transform t = transform;
			return new Vector3[] {
				t.TransformPoint(new Vector3(-x, -y, 0f)),
				t.TransformPoint(new Vector3(-x, y, 0f)),
				t.TransformPoint(new Vector3(x, y, 0f)),
				t.TransformPoint(new Vector3(x, -y, 0f))
			};
		}
	}

	/// The widget's bounds in its own space.
	public Bounds CalculateBounds() {
		return new Bounds(Vector3.zero, new Vector3(width, height, 0f));
	}
}

using UnityEngine;

namespace Syrevex
{
	public class NGUI
	{
		/// <summary>
		/// Resizes the viewport given camera to the specified UI widget.  This source uses the bottom and left edge of the widget.
		/// </summary>
		public static void SnapCameraToWidget(Camera camera3D, Camera cameraUI, UIWidget widget)
		{
			Vector3[] corners = widget.worldCorners;
			Vector3 bottomLeft = cameraUI.WorldToViewportPoint(corners[1]);
			Vector3 topRight = cameraUI.WorldToViewportPoint(corners[3]);

			float w = topRight.x - bottomLeft.x;
			float h = bottomLeft.y - topRight.y;

			Rect rect = new Rect(bottomLeft.x, topRight.y, w, h);
			camera3D.rect = rect;
		}

	}
}

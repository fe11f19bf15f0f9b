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
			Vector3 topLeft = cameraUI.WorldToViewportPoint(corners[1]);
			Vector3 bottomRight = cameraUI.WorldToViewportPoint(corners[3]);

			float w = bottomRight.x - topLeft.x;
			float h = topLeft.y - bottomRight.y;

			Rect rect = new Rect(topLeft.x, bottomRight.y, w, h);
			camera3D.rect = rect;
		}

	}
}

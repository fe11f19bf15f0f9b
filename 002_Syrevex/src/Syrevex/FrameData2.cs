using System;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.IO;


namespace Syrevex
{
	public class FrameData2 	{

		FrameData2 otherFrame;
		int frameID;
		int scanDataWidth;
		int fullScanDataHeight;

		double scanFrameXMin;
		double scanFrameYMin;
		double scanFrameXMax;
		double scanFrameYMax;

		int flipImageOrientation = 1;
		double transmission;

		Color32[] textureBuffer;

		int lastScanDataWidth;
		int lastScanDataFullHeight;
		Rect lastViewRect;

		Texture2D texture;
		Sprite sprite;
		SpriteRenderer spriteRenderer;
		int copyCount;
		GCHandle frameData_handle;
		bool flipFramePortrait = true;
		bool flipFrameLandscape = true;

		bool forceUpdate = false;
		int forceUpdateFrameCount = 0;

		public FrameData2(int id, SpriteRenderer renderer) {
			frameID = id;
			spriteRenderer = renderer;
			spriteRenderer.color = new Color(1,1,1,0);
		}

		public void SetFrameIndex(int index) {
			frameID = index;
		}

		public void FlipImage(bool value) {
			flipFramePortrait = true;
			flipFrameLandscape = true;
			if (value) {
				flipImageOrientation = -1;
			} else {
				flipImageOrientation = 1;
			}
		}

		public void SetPortrait(bool value) {
		}

		[DllImport("UnityADP", EntryPoint = "ADP_Fusion2_Background_GetFrameData", CallingConvention = CallingConvention.Cdecl)]
		static extern void ADP_Fusion2_Background_GetFrameData(System.IntPtr frameData);

		[DllImport("UnityADP", EntryPoint = "ADP_Fusion2_Ref_GetFrameData", CallingConvention = CallingConvention.Cdecl)]
		static extern void ADP_Fusion2_Ref_GetFrameData(System.IntPtr frameData);

		[DllImport("UnityADP", EntryPoint = "ADP_Fusion2_Color_GetFrameData", CallingConvention = CallingConvention.Cdecl)]
		static extern void ADP_Fusion2_Color_GetFrameData(System.IntPtr frameData);

		public void OnDestroy() {
			if (frameData_handle.IsAllocated) {
				frameData_handle.Free();
			}
		}

		void CopyFrame() {
			texture.filterMode = FilterMode.Point;
			texture.SetPixels32(textureBuffer);
			texture.Apply(false);
			++copyCount;
			if (10 < copyCount) {
				spriteRenderer.color = new Color(1,1,1,(float)transmission);
			}
		}

		void AdjustBufferSizes() {
			if (lastScanDataWidth != scanDataWidth || lastScanDataFullHeight != fullScanDataHeight) {
				texture = new Texture2D(scanDataWidth, fullScanDataHeight, TextureFormat.RGBA32, false);
				sprite = Sprite.Create(texture, new Rect(0, 0, scanDataWidth, fullScanDataHeight), new Vector2(0, 0), 1);
				spriteRenderer.sprite = sprite;
				lastScanDataWidth = scanDataWidth;
				lastScanDataFullHeight = fullScanDataHeight;

				if (frameData_handle.IsAllocated) {
					frameData_handle.Free();
				}
				textureBuffer = texture.GetPixels32();
				frameData_handle = GCHandle.Alloc(textureBuffer, GCHandleType.Pinned);
			}
		}

		FrameData2 GetBackgroundFrame() {
			return 0 == frameID ? this : otherFrame;
		}

		FrameData2 GetRefFrame() {
			return 1 == frameID ? this : otherFrame;
		}

		void AdjustSprite(Rect viewRect) {
			if (null == otherFrame) {
				return;
			}
			if (viewRect == lastViewRect && !forceUpdate) {
				return;
			}

			if (forceUpdate) {
				forceUpdateFrameCount += 1;
				if (forceUpdateFrameCount > 10) {
					forceUpdate = false;
				}
			}

			//These two numbers together can scale the transform from the view aspect ratio to any scan aspect ratio.
			float widthScale;		//mult to scale scan aspect ratio relative to the width component
			float heightScale;		//mult to scale scan aspect ratio relative to the height component

			FrameData2 backgroundFrame = GetBackgroundFrame();

			if (backgroundFrame.scanDataWidth > backgroundFrame.fullScanDataHeight) {
				widthScale = (float)backgroundFrame.scanDataWidth / (float)backgroundFrame.fullScanDataHeight;
				heightScale = widthScale;
			} else {
				heightScale = (float)backgroundFrame.scanDataWidth / (float)backgroundFrame.fullScanDataHeight;
				widthScale = Math.Max(3.0f / 4.0f, heightScale);
			}

			lastViewRect = viewRect;

			GameObject viewGameObject = GameObject.Find("UserInterface/UI Root/3DView").gameObject;
			UIWidget viewWidget = viewGameObject.GetComponent<UIWidget>();
			Vector3 viewPosition = new Vector3(0, 0, 0);	//set to the default values that will cover the entire view

			if (viewWidget)
			{
				GameObject topToolBarGameObject = GameObject.Find("UserInterface/UI Root/ApplicationShellInterface/TopToolbarPanel/TopToolBar").gameObject;
				UIWidget topToolBarWidget = topToolBarGameObject.GetComponent<UIWidget>();

				GameObject messageBarGameObject = GameObject.Find("UserInterface/UI Root/ApplicationShellInterface/MessagePanel/MessageBar").gameObject;
				UIWidget messageWidget = messageBarGameObject.GetComponent<UIWidget>();

				Vector3[] viewWidgetCorner = viewWidget.worldCorners;
				Vector3[] topToolBarCorners = topToolBarWidget.worldCorners;
				Vector3[] messageBarCorners = messageWidget.worldCorners;

				float topToolBarHeight = topToolBarCorners[1].y - topToolBarCorners[0].y;
				float topYMax = topToolBarCorners[0].y + 0.6f * topToolBarHeight;
				float messageBarHeight = messageBarCorners[1].y - messageBarCorners[0].y;
				float bottomYMin = messageBarCorners[1].y - 0.3f * messageBarHeight;
				float leftXMin = topToolBarCorners[0].x;
				float rightXMax = topToolBarCorners[3].x;

				float yMax = 1.0f;	float yMin = viewWidgetCorner[0].y;
				if (topYMax < yMax) {
					yMax = topYMax;
				}

				if (bottomYMin > yMin) {
					yMin = bottomYMin;
				}

				float xMax = rightXMax;	
				float xMin = leftXMin;

				float viewWidth = xMax - xMin;
				float viewHeight = yMax - yMin;
				float viewAspect = viewWidth / viewHeight;

				float scaledScanWidth;	float scaledScanHeight;
				if (viewAspect > widthScale) {
					//view is relatively wider than the scan
					//the scan height is fitted to the view height
					scaledScanWidth = widthScale * viewHeight;
					scaledScanHeight = scaledScanWidth / heightScale;
				} else {
					//view is relatively taller than the scan
					//the scan width matches the view width
					scaledScanWidth = viewWidth;
					scaledScanHeight = viewWidth / widthScale;
				}


				float scaledXMin = xMin + (viewWidth - scaledScanWidth) * 0.5f;
				float scaledYMin = yMin + (viewHeight - scaledScanHeight) * 0.5f;


				//Find the smallest scan rect to draw to the view
				Rect scanCropRect = new Rect();

				float left_coordX;		//left edge of the texture to draw
				float right_coordX;		//right edge of the texture to draw
				float top_coordY;		//top edge of the texture to draw
				float bottom_coordY;	//bottom edge of the texture to draw

				//Don't allow Left and Down flips right now, can't work with search for minimum crop rectangle renderer
				bool flipLeftRight = false;
				bool flipUpDown = (backgroundFrame.scanDataWidth > backgroundFrame.fullScanDataHeight) ? flipFrameLandscape : flipFramePortrait;
				double scanRectXMin = flipLeftRight ? 1.0 - scanFrameXMax : scanFrameXMin;
				double scanRectXMax = flipLeftRight ? 1.0 - scanFrameXMin : scanFrameXMax;
				double scanRectYMin = flipUpDown ? 1.0 - scanFrameYMax : scanFrameYMin;
				double scanRectYMax = flipUpDown ? 1.0 - scanFrameYMin : scanFrameYMax;

				if (0.0 <= scanRectXMin) {
					//The minimum scan rect x coordinate is not the left scan edge, image needs leftward anchor point
					scanCropRect.xMin = 0;
					left_coordX = scaledXMin + (float)scanRectXMin * scaledScanWidth;
				} else {
					//The minimum scan rect x coordinate is partially covered by the left scan edge
					//find the width and ratio necessary to not include this edge
					double croppedWidth = scanRectXMax - scanRectXMin;
					double croppedNewLeft = -scanRectXMin / croppedWidth;

					scanCropRect.xMin =  (int)(croppedNewLeft * scanDataWidth);
					left_coordX = scaledXMin;
				}

				if (1.0 >= scanRectXMax) {
					//The maximum scan rect x coordinate is not the right scan edge, image needs rightward anchor point
					scanCropRect.xMax = scanDataWidth;
					right_coordX = scaledXMin + (float)scanRectXMax * scaledScanWidth;
				} else {
					//The maximum scan rect x coordinate is partially covered by the right scan edge
					//find the width and ratio necessary to not include this edge
					double croppedWidth = scanRectXMax - scanRectXMin;
					double croppedNewRight = (scanRectXMax - 1.0) / croppedWidth;

					scanCropRect.xMax = scanDataWidth - (int)(croppedNewRight * scanDataWidth);
					right_coordX = scaledXMin + scaledScanWidth;
				}

				//Y is flipped to adjust for different assumption about top/botton (bottom origin instead of top)
				if (0.0 <= scanRectYMin) {
					//The max scan rect y coordinate should be the top edge of the texture, but it is bottom flipped
					scanCropRect.yMax = lastScanDataFullHeight;
					top_coordY = scaledYMin + (float)scanRectYMin * scaledScanHeight;
				} else {
					//The maximum scan rect y coordinate is partially covered by the bottom scan edge
					//find the width and ratio necessary to not include this edge
					double croppedHeight = scanRectYMax - scanRectYMin;
					double croppedNewBottom = -scanRectYMin / croppedHeight;

					scanCropRect.yMax = fullScanDataHeight - (int)(croppedNewBottom * fullScanDataHeight);
					top_coordY = scaledYMin;
				}

				if (1.0 >= scanRectYMax) {
					//The minimum scan rect y coordinate should be the bottom edge of the texture, but it is bottom flipped
					scanCropRect.yMin = 0;
					bottom_coordY = scaledYMin + (float)scanRectYMax * scaledScanHeight;
				} else {
					//The minimum scan rect y coordinate is partially covered by the top scan edge
					//find the width and ratio necessary to not include this edge
					double croppedHeight = scanRectYMax - scanRectYMin;
					double croppedNewTop = (scanRectYMax  - 1.0) / croppedHeight;

					scanCropRect.yMin =  (int)(croppedNewTop * fullScanDataHeight);
					bottom_coordY = scaledYMin + scaledScanHeight;
				}

				//Calculate the position from the left and bottom edges in UI space
				viewPosition.x = flipImageOrientation * left_coordX;
				viewPosition.y = bottom_coordY;
				viewPosition.z = 1.0f;


				float scaleModX = (right_coordX - left_coordX) / scanCropRect.width;
				float scaleModY = (top_coordY - bottom_coordY) / scanCropRect.height;

				Vector3 viewScaleVector = new Vector3(flipImageOrientation * scaleModX, scaleModY, 1.0f);
				spriteRenderer.transform.localScale = viewScaleVector;
				spriteRenderer.transform.localPosition = viewPosition;

				if (sprite.textureRect.xMin != scanCropRect.xMin || 
					sprite.textureRect.xMax != scanCropRect.xMax ||
					sprite.textureRect.yMin != scanCropRect.yMin ||
					sprite.textureRect.yMax != scanCropRect.yMax) {
					//On small movements it does snapping and jumpiness
					sprite = Sprite.Create(texture, scanCropRect, new Vector2(0, 0), 1);
					spriteRenderer.sprite = sprite;
				}
			}

		}

		public void ForceScanImageRectUpdate() {
			forceUpdate = true;
			forceUpdateFrameCount = 0;
		}

		public bool Update(Rect viewRect) {
			bool success = ADPFusion2.GetFrameInfo(frameID,
				out scanDataWidth, out fullScanDataHeight, out transmission,
				out scanFrameXMin, out scanFrameYMin, out scanFrameXMax, out scanFrameYMax);

			if (!success) {
				spriteRenderer.color = new Color(1,1,1,0);
				return false;
			}

			AdjustBufferSizes();
			AdjustSprite(viewRect);

			if (0 == frameID) {
				ADP_Fusion2_Background_GetFrameData(frameData_handle.AddrOfPinnedObject());
			} else {
				ADP_Fusion2_Ref_GetFrameData(frameData_handle.AddrOfPinnedObject());
			}
			CopyFrame();
			return true;
		}

		public bool transformCoordinates(int scanX, int scanY, out int worldX, out int worldY) {
			worldX = (int)(((float)scanX) * spriteRenderer.transform.localScale.x + spriteRenderer.transform.position.x);
			worldY = (int)(((float)scanY) * spriteRenderer.transform.localScale.y + spriteRenderer.transform.position.y);
			return true;
		}

		public void SetOtherFrameData(FrameData2 other) {
			otherFrame = other;
		}
	}
}

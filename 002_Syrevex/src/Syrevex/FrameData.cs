/*
 * Shows native scan frames as a sprite and captures the color frame as a PNG. Update asks
 * ADPFusion for the frame's size, position and transparency, rebuilds the texture and pinned pixel
 * buffer when the size changes, lays out the sprite within the 3D view's UI region, has native
 * code write pixels into the pinned buffer and then uploads them to the texture. The pinned buffer
 * lives until OnDestroy frees it, and the sprite stays fully transparent until more than ten
 * frames have been copied.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;


namespace Syrevex {
		public class FrameData {
			int frameID;
			int scanDataWidth;
			int scanDataHeight;
			double scanFrameXMin;
			double scanFrameYMin;
			double scanFrameXMax;
			double scanFrameYMax;
			double transmission;
			Color32[] textureBuffer;
			int lastScanDataWidth;
			int lastScanDataHeight;
			Rect lastViewRect;
			Texture2D texture;
			Sprite sprite;
			SpriteRenderer spriteRenderer;
			/// <summary>
			/// Counts uploaded frames; the sprite is made visible only after this passes ten.
			/// </summary>
			int copyCount;
			/// <summary>
			/// Pins textureBuffer so native code can write into it across many Update calls;
			/// reallocated whenever the frame size changes.
			/// </summary>
			GCHandle frameData_handle;


            [DllImport("UnityADP", EntryPoint = "ADP_Fusion_Background_GetFrameData", CallingConvention = CallingConvention.Cdecl)]
            private static extern void ADP_Fusion_Background_GetFrameData(IntPtr frameData);

            [DllImport("UnityADP", EntryPoint = "ADP_Fusion_Ref_GetFrameData", CallingConvention = CallingConvention.Cdecl)]
            private static extern void ADP_Fusion_Ref_GetFrameData(IntPtr frameData);

            [DllImport("UnityADP", EntryPoint = "ADP_Fusion_Color_GetFrameData", CallingConvention = CallingConvention.Cdecl)]
            private static extern void ADP_Fusion_Color_GetFrameData(IntPtr frameData);


            /// <summary>
            /// The renderer starts fully transparent so nothing shows before frames arrive.
            /// </summary>
            public FrameData(int id, SpriteRenderer renderer)
			{
				frameID = id;
				spriteRenderer = renderer;
				renderer.color = new Color(1, 1, 1, 0);
			}

			/// <summary>
			/// FrameData is not a MonoBehaviour, so its owner must call this to release the pinned
			/// buffer.
			/// </summary>
			public void OnDestroy()
			{
				if (frameData_handle.IsAllocated)
					frameData_handle.Free();
			}

			/// <summary>
			/// Uploads the buffer that native code just filled; point filtering keeps texels sharp
			/// when scaled.
			/// </summary>
			void CopyFrame()
			{
					texture.filterMode = FilterMode.Point;
					texture.SetPixels32(textureBuffer);
					texture.Apply(false);
				copyCount++;
				// Once more than ten frames have been copied, alpha is set from the native
				// transmission value, e.g. 0.5 for a half-transparent overlay.
				if(copyCount > 10)
				{
					spriteRenderer.color = new Color(1, 1, 1,(float)transmission);
				}
			}

			/// <summary>
			/// Runs before every native write: the pinned buffer must match the current frame size
			/// or the native copy would write the wrong number of pixels.
			/// </summary>
			void AdjustBufferSizes()
			{
				if(lastScanDataWidth != scanDataWidth || lastScanDataHeight != scanDataHeight)
				{
					texture = new Texture2D(scanDataWidth, scanDataHeight, TextureFormat.RGBA32, false);
					sprite = Sprite.Create(texture, new Rect(0, 0, scanDataWidth, scanDataHeight), new Vector2(0,0), 1);
					spriteRenderer.sprite = sprite;

				lastScanDataWidth = scanDataWidth;
				lastScanDataHeight = scanDataHeight;
				   
				// The old pin is freed before textureBuffer is replaced, and the new array from
				// GetPixels32 is then pinned.
				if (frameData_handle.IsAllocated)
					frameData_handle.Free();
				textureBuffer = texture.GetPixels32();
					frameData_handle = GCHandle.Alloc(textureBuffer, GCHandleType.Pinned);				
				}
			}


			/// <summary>
			/// Skipped when viewRect is unchanged; otherwise the sprite is fitted into the 3D view
			/// area between the toolbar and message bar.
			/// </summary>
			void AdjustSprite(Rect viewRect)
			{
				if(viewRect == lastViewRect) return;
				lastViewRect = viewRect;

				GameObject view3DObject = GameObject.Find("UserInterface/UI Root/3DView").gameObject;
				UIWidget view3DWidget = view3DObject.GetComponent<UIWidget>();

				Vector3 spritePosition = new Vector3(0f,0f,0f);
				float scale = 1.0f;
				// Without a UIWidget on the 3D view, scale stays 1 and the sprite goes to the
				// origin.
				if(view3DWidget)
				{
					GameObject headerObject = GameObject.Find("UserInterface/UI Root/ApplicationShellInterface/TopToolBar").gameObject;
					UIWidget headerWidget = headerObject.GetComponent<UIWidget>();
					GameObject messageObject = GameObject.Find("UserInterface/UI Root/ApplicationShellInterface/MessageBar").gameObject;
					UIWidget messageWidget = messageObject.GetComponent<UIWidget>();

					Vector3[] viewCorners = view3DWidget.worldCorners;
					Vector3[] headerCorners = headerWidget.worldCorners;
					Vector3[] messageCorners = messageWidget.worldCorners;
					// The usable top sits 60% up the toolbar and the usable bottom 30% below the
					// message bar's top.
					float headerHeight = (headerCorners[1].y-headerCorners[0].y);
					float headerBottom = headerCorners[0].y + 0.6f*headerHeight;
					float messageHeight = (messageCorners[1].y-messageCorners[0].y);
					float messageBottom = messageCorners[1].y - 0.3f*messageHeight;

			float windowLeft = headerCorners[0].x;
					float windowRight = headerCorners[3].x;
					// The top is capped at 1 and the bottom is at least the 3D view's lower edge.
					float windowTop = 1;
					if(headerBottom < windowTop)
						windowTop = headerBottom;
					float windowBottom = viewCorners[0].y;
					if(messageBottom > windowBottom)
						windowBottom = messageBottom;
					float windowWidth = windowRight - windowLeft;
					float windowHeight = windowTop-windowBottom;
					// scanFrame values are fractions of the usable region; e.g. width 2 with XMin
					// 0.25 and XMax 0.75 gives a region one unit wide starting half a unit in.
					windowRight = windowLeft + (float)scanFrameXMax*windowWidth;
					windowLeft += (float)scanFrameXMin*windowWidth;
					windowTop = windowBottom + (float)scanFrameYMax*windowHeight;
					windowBottom += (float)scanFrameYMin*windowHeight;
					windowWidth = windowRight - windowLeft;
					windowHeight = windowTop-windowBottom;
					float scaleX = windowWidth/scanDataWidth;
					float scaleY = windowHeight/scanDataHeight;
					// The smaller scale wins so the whole frame fits: for a 1x1 region and a
					// 100x50 frame, scaleX 0.01 beats scaleY 0.02, the frame fills the width and
					// is centred vertically with newHeight 0.5, shifting y down by 0.25.
					if(scaleX < scaleY)
					{
						scale = scaleX;
						spritePosition.x = windowLeft;
						float heightRatio = ((float)scanDataHeight)/((float)scanDataWidth);
						float newHeight = heightRatio*windowWidth;
						spritePosition.y = windowTop - (windowHeight-newHeight)*0.5f;
					}
					else
					{
						scale = scaleY;
						float widthRatio = ((float)scanDataWidth)/((float)scanDataHeight);
						float newWidth = widthRatio*windowHeight;
						spritePosition.x = windowLeft + (windowWidth-newWidth)*0.5f;
						spritePosition.y = windowTop;
					}
					spritePosition.z = 1;
			}

				// The sprite is one unit per texel with a bottom-left pivot; the negative y scale
				// flips it so it hangs down from spritePosition, which is why y is set to the top
				// edge.
				Vector3 vscale = new Vector3(scale,-scale,1);
				spriteRenderer.transform.localScale = vscale;
				spriteRenderer.transform.localPosition = spritePosition;
		}

    /// <summary>
    /// Returns null when no color frame info is available; otherwise a PNG of the current color
    /// frame.
    /// </summary>
    public byte[] CaptureFrame()
    {
        int colorWidth, colorHeight;
        double colorRight;
        bool success = ADPFusion.GetColorFrameInfo(out colorWidth, out colorHeight, out colorRight);
        if (!success)
            return null;
        
        var colorTexture = new Texture2D(colorWidth, colorHeight, TextureFormat.RGBA32, false);
        var colorData = colorTexture.GetPixels32();
        // A temporary texture's pixel array is pinned, filled by native code, uploaded, encoded,
        // and then both texture and pin are released.
        GCHandle colorData_handle = GCHandle.Alloc(colorData, GCHandleType.Pinned);
        ADP_Fusion_Color_GetFrameData(colorData_handle.AddrOfPinnedObject());
        
        colorTexture.filterMode = FilterMode.Point;
        colorTexture.SetPixels32(colorData);
        colorTexture.Apply(false);
        
        var bytes = colorTexture.EncodeToPNG();
        UnityEngine.Object.Destroy(colorTexture);
        if (colorData_handle.IsAllocated)
            colorData_handle.Free();
        return bytes;
    }

    /// <summary>
    /// Returns false and hides the sprite when ADPFusion has no frame for this ID.
    /// </summary>
    public bool Update(Rect viewRect)
    {
        bool hasFrame = ADPFusion.GetFrameInfo(frameID, out scanDataWidth, out scanDataHeight, out transmission,
            out scanFrameXMin, out scanFrameYMin, out scanFrameXMax, out scanFrameYMax);
        
        if (!hasFrame)
        {
            spriteRenderer.color = new Color(1, 1, 1, 0);
            return false;
        }

        // Sizing must come first: AdjustSprite uses the new dimensions, and the native copy needs
        // a buffer of the current size.
        AdjustBufferSizes();
        AdjustSprite(viewRect);

        // Frame ID 0 reads the background frame; any other ID reads the reference frame.
        if (frameID == 0)
            ADP_Fusion_Background_GetFrameData(frameData_handle.AddrOfPinnedObject());
        else
            ADP_Fusion_Ref_GetFrameData(frameData_handle.AddrOfPinnedObject());

			CopyFrame();
			
			return true;
		}


        /// <summary>
        /// Maps scan pixel coordinates with the sprite's scale and position, truncating to int;
        /// e.g. scale 0.01 and x position -1 map scanX 50 to -0.5, giving 0. It always returns
        /// true.
        /// </summary>
        public bool transformCoordinates(int scanX, int scanY, out int worldX, out int worldY)
		{
			
			worldX = (int)(scanX*spriteRenderer.transform.localScale.x + spriteRenderer.transform.position.x);
			worldY = (int)(scanY*spriteRenderer.transform.localScale.y + spriteRenderer.transform.position.y);
			
			return true;
		}
    }
}

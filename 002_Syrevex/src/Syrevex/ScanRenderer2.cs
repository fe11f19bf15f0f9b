/*
 * Adds a SpriteRenderer in Awake and hands frame index, flipping, orientation and per-frame
 * updates to a FrameData2 that fills the sprite. The sorting properties pass straight through to
 * the renderer.
 */
using UnityEngine;

namespace Syrevex
{
	// Shows one scanner frame (0 = background, 1 = reference) as a sprite, through FrameData2.
	public class ScanRenderer2 : MonoBehaviour {

		SpriteRenderer spriteRenderer;
		FrameData2 frameData;
		int mFrameID;

		void Awake() {
			spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
			// mFrameID is still 0 here, so frameData starts on frame 0 until frameID is set. The
			// setter must not run before Awake, because frameData is null until then.
			frameData = new FrameData2(mFrameID, spriteRenderer);
		}

		public string sortLayer {
			get { return spriteRenderer.sortingLayerName; }
			set { spriteRenderer.sortingLayerName = value; }
		}

		public int sortingOrder {
			get { return spriteRenderer.sortingOrder; }
			set { spriteRenderer.sortingOrder = value; }
		}

		public int frameID {
			get { return mFrameID; }
			set {
				mFrameID = value;
				frameData.SetFrameIndex(value);
			}
		}

		public void SetOtherScanRenderer(ScanRenderer2 other) {
			frameData.SetOtherFrameData(other.frameData);
		}

		public void FlipImage(bool value) {
			frameData.FlipImage(value);
		}

		public void ForceScanImageRectUpdate() {
			frameData.ForceScanImageRectUpdate();
		}

		public void SetPortrait(bool value) {
			frameData.SetPortrait(value);
		}

		public void Show() {
			spriteRenderer.enabled = true;
		}

		public void Hide() {
			spriteRenderer.enabled = false;
		}

		// True when a frame was copied into the sprite.
		public bool UpdateScanData() {
			// The whole screen in pixels is passed as the target rectangle on every call.
			return frameData.Update(new Rect(0, 0, Screen.width, Screen.height));
		}

		void OnDestroy() {
			frameData.OnDestroy();
		}
	}
}

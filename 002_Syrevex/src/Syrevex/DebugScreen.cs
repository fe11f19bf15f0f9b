/*
 * Writes text to the UILabel on the scene object named DebugWindow, finding that label on the
 * first setText call and reusing it afterwards.
 */
using UnityEngine;

namespace Syrevex
{
	public class DebugScreen  {
		private string mDebugText;
		private UILabel debugLabel;

		
		public DebugScreen() {
		}
		
		public void setText(string debugText) {
			if (debugLabel == null)
				FindUILabel();
			mDebugText = debugText;
			debugLabel.text = mDebugText;
		}
		
		private void FindUILabel() {
			mDebugText = string.Empty;
			GameObject go  = GameObject.Find("DebugWindow");
			debugLabel = go.GetComponent("UILabel") as UILabel;
		}
		
		public void Update() {
			
		}
	}
}

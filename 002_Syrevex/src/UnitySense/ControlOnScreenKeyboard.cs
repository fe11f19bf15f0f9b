/*
 * Opens the platform on-screen keyboard on click, but only while a touch is in progress.
 */
using UnityEngine;
using UnitySense;

namespace UnitySense
{
	public class ControlOnScreenKeyboard : MonoBehaviour {
		 void OnEnable() {
		}
		 void OnClick () {
			if(Input.touchCount > 0)
			{
				Syrevex.OnScreenKeyboard.Show ();
			}
		}
	}
}

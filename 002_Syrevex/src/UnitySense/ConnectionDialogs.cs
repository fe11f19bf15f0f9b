/*
 * Shows and hides the login dialog objects for three services by switching each object's active
 * state. The awake, start and application hooks do nothing, and the Cubify dialog has only a show
 * method here.
 */
using UnityEngine;

namespace UnitySense
{
	public class ConnectionDialogs : MonoBehaviour {

		public GameObject facebookConnectionDialog;
		public GameObject sketchfabConnectionDialog;
		public GameObject cubifyConnectionDialog;
		
		public void Awake (){}
		
		public void Start () {}
		
		public void SetApplication (ScanApplication app) {}
		
		public void ShowFacebookLogin()
		{
			facebookConnectionDialog.SetActive(true);
		}

		public void HideFacebookLogin()
		{
			facebookConnectionDialog.SetActive(false);
		}

		public void ShowSketchfabLogin()
		{
			sketchfabConnectionDialog.SetActive(true);
		}

		public void HideSketchfabLogin()
		{
			sketchfabConnectionDialog.SetActive(false);
		}

		public void ShowCubifyLogin()
		{
			cubifyConnectionDialog.SetActive(true);
		}
	}
}

/*
 * Unity component that keeps the ScanApplication handed to it by SetApplication.
 */
using UnityEngine;

namespace UnitySense
{
	public class AboutDialogView : MonoBehaviour
	{
		private ScanApplication scanApplication;

		public void SetApplication(ScanApplication app)
		{
			scanApplication = app;
		}
	}
}

/*
 * Holds a file-save callback; ShowDialog is virtual and empty here, and SetFileSaveCallback
 * replaces any earlier callback.
 */
using System.Windows.Forms;

namespace Syrevex
{
	public class FileSaveDialog
	{
		private string selectedFilePath = null;
		public OnFileSaveEvent FileSaveCallBackFunction = null;

		public delegate void OnFileSaveEvent(string filePath);

		public virtual void ShowDialog(string initialFolder)
		{
		}

		public void SetFileSaveCallback(OnFileSaveEvent callbackFunction) {
			FileSaveCallBackFunction = callbackFunction;
		}
	}
}

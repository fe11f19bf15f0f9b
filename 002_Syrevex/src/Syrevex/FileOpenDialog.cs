/*
 * Holds a file-open callback; ShowDialog is virtual and empty here, and SetFileOpenCallback
 * replaces any earlier callback.
 */
using System.Windows.Forms;

namespace Syrevex
{
	public class FileOpenDialog
	{
		private string selectedFilePath = null;
		public OnFileOpenEvent FileOpenCallBackFunction = null;

		public delegate void OnFileOpenEvent(string filePath);

		public virtual void ShowDialog(string initialFolder)
		{
		}

		public void SetFileOpenCallback(OnFileOpenEvent callbackFunction) {
			FileOpenCallBackFunction = callbackFunction;
		}
	}
}

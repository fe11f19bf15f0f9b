using System.IO;
using System.Windows.Forms;

namespace Syrevex
{
	public static class WinFileDialog
	{
		/// <summary>
		/// Blocking save dialog. filter is a Win32 list ("OBJ Files\0*.obj\0..."), defExt "*.obj".
		/// Returns the full path with the chosen extension, or null on cancel.
		/// </summary>
		public static string GetSaveFileName(string dir, string defName, string filter, string defExt) {
			using (SaveFileDialog dialog = new SaveFileDialog()) {
				dialog.InitialDirectory = dir.Replace('\\', Path.DirectorySeparatorChar);
				dialog.FileName = defName;
				dialog.Filter = filter.TrimEnd('\0').Replace('\0', '|');
				dialog.DefaultExt = defExt.TrimStart('*', '.');
				// The dialog adds the chosen filter's extension to a name typed without one.
				return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
			}
		}
	}
}

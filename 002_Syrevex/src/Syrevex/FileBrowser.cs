/*
 * Lists the subdirectories and files of the directory in currentDirectory; each list call queries
 * the file system again and also stores its result in the public dia or fia array.
 */
using UnityEngine;
using System.IO;
//	Displays the contents of a directory.
namespace Syrevex
{
	public class FileBrowser
	{
		protected DirectoryInfo currentDirectory;
		public string searchPattern = "*";
		public System.IO.DirectoryInfo[] dia;
		public System.IO.FileInfo[] fia;
		
		public FileBrowser (string directory)
		{
			currentDirectory = new DirectoryInfo (directory);
		}
		
		public void setDirectory (string dir)
		{
			currentDirectory = new DirectoryInfo (dir);			
		}
		
		public DirectoryInfo[] getDirectoryList ()
		{
			dia = currentDirectory.GetDirectories ();
			return dia;
		}
		
		public FileInfo[] getFileList (string filter)
		{
			searchPattern = filter;
			fia = currentDirectory.GetFiles (searchPattern);
			return fia;
		}
	}
}

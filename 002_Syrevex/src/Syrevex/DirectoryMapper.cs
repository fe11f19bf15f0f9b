/*
 * Supplies folder locations: the user's documents folder, read from the environment, and a fixed
 * vendor subpath.
 */
using System;
using UnityEngine;

namespace Syrevex
{
	public static class DirectoryMapper
	{
		private static string documentExtension = "/Example Vendor/Sense";

		public static string GetDocumentsFolder()
		{
			string retString = Application.persistentDataPath;
			retString = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			return retString;
		}

		/// <summary>
		/// Returns a relative fragment that begins with a slash, so it can be appended directly to
		/// a folder path.
		/// </summary>
		public static string GetSenseDocumentExtensionPath()
		{
			return documentExtension;
		}
	}
}

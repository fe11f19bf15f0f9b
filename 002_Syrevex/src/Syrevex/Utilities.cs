using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

namespace Syrevex
{
	public static class Utilities
	{
		// Texture maps taken off each object's materials, kept for restoreTextures.
		private static Dictionary<GameObject, Dictionary<Material, Texture>> removedTextures = new Dictionary<GameObject, Dictionary<Material, Texture>>();

		/// <summary>
		/// The system language if the localisation data has it, else English (its first column).
		/// </summary>
		public static string GetValidLanguage(string sysLang)
		{
			if (Array.IndexOf(Localization.knownLanguages, sysLang) >= 0)
			{
				return sysLang;
			}
			return "English";
		}

		public static void CreateDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public static void DeleteFile(string path)
		{
			if (File.Exists(path))
			{
				File.Delete(path);
			}
		}

		public static string GetFileNameWithoutExtension(string fileName)
		{
			return Path.GetFileNameWithoutExtension(fileName);
		}

		/// <summary>
		/// The texture files named in the model's material file, relative to the model's folder.
		/// mtlPath becomes the material file that the OBJ names, when it names one.
		/// </summary>
		public static List<string> GetAllTextureFileNames(ref string mtlPath, string objPath)
		{
			List<string> textureFileNames = new List<string>();

			if (File.Exists(objPath))
			{
				foreach (string line in File.ReadAllLines(objPath))
				{
					string entry = line.Trim();
					if (entry.StartsWith("mtllib "))
					{
						mtlPath = Path.Combine(Path.GetDirectoryName(objPath), entry.Substring(7).Trim());
						break;
					}
				}
			}

			if (File.Exists(mtlPath))
			{
				foreach (string line in File.ReadAllLines(mtlPath))
				{
					string entry = line.Trim();
					int separator = entry.IndexOfAny(new char[] { ' ', '\t' });
					if (entry.StartsWith("map_") && separator > 0)
					{
						string textureFileName = entry.Substring(separator).Trim();
						if (!textureFileNames.Contains(textureFileName))
						{
							textureFileNames.Add(textureFileName);
						}
					}
				}
			}
			return textureFileNames;
		}

		/// <summary>
		/// The thumbnail that ScanApplication.SaveMesh writes for a model of the Sense folder.
		/// </summary>
		public static string GetThumbnailPath(string objFileName)
		{
			string senseFolder = DirectoryMapper.GetDocumentsFolder() + DirectoryMapper.GetSenseDocumentExtensionPath();
			return senseFolder + "/" + Path.GetFileNameWithoutExtension(objFileName) + "_thumbnail.png";
		}

		/// <summary>
		/// The centre of the image, cropped to the aspect of width x height and scaled to that
		/// size; null when the file is absent or unreadable.
		/// </summary>
		public static Texture2D LoadUnityCroppedThumbnailTexture(string path, int width, int height)
		{
			if (!File.Exists(path))
			{
				return null;
			}

			Texture2D source = new Texture2D(2, 2);
			if (!source.LoadImage(File.ReadAllBytes(path)))
			{
				return null;
			}

			int cropWidth = source.width;
			int cropHeight = source.height;
			if (cropWidth * height > cropHeight * width)
			{
				cropWidth = cropHeight * width / height;
			}
			else
			{
				cropHeight = cropWidth * height / width;
			}
			int xMin = (source.width - cropWidth) / 2;
			int yMin = (source.height - cropHeight) / 2;

			Color[] pixels = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					pixels[y * width + x] = source.GetPixel(xMin + x * cropWidth / width, yMin + y * cropHeight / height);
				}
			}
			Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		public static Texture2D GetNewScanThumbnailTexture()
		{
			return CreateBlankTexture(Color.white);
		}

		public static Texture2D GetDefaultThumbnailTexture()
		{
			return CreateBlankTexture(Color.gray);
		}

		// Gallery thumbnails are 200 x 200.
		private static Texture2D CreateBlankTexture(Color color)
		{
			Texture2D texture = new Texture2D(200, 200, TextureFormat.RGBA32, false);
			Color[] pixels = new Color[200 * 200];
			for (int p = 0; p < pixels.Length; p++)
			{
				pixels[p] = color;
			}
			texture.SetPixels(pixels);
			texture.Apply();
			return texture;
		}

		/// <summary>
		/// Takes the texture maps off the object's materials and keeps them for restoreTextures.
		/// </summary>
		public static void removeTextures(GameObject meshObject)
		{
			Dictionary<Material, Texture> previous;
			if (!removedTextures.TryGetValue(meshObject, out previous))
			{
				previous = new Dictionary<Material, Texture>();
			}

			Dictionary<Material, Texture> removed = new Dictionary<Material, Texture>();
			foreach (Renderer renderer in meshObject.GetComponentsInChildren<Renderer>())
			{
				foreach (Material material in renderer.sharedMaterials)
				{
					if (material == null)
						continue;
					if (previous.ContainsKey(material))
					{
						removed[material] = previous[material];
					}
					else if (material.mainTexture != null)
					{
						removed[material] = material.mainTexture;
						material.mainTexture = null;
					}
				}
			}
			removedTextures[meshObject] = removed;
		}

		public static void restoreTextures(GameObject meshObject)
		{
			Dictionary<Material, Texture> removed;
			if (removedTextures.TryGetValue(meshObject, out removed))
			{
				foreach (KeyValuePair<Material, Texture> entry in removed)
				{
					entry.Key.mainTexture = entry.Value;
				}
				removedTextures.Remove(meshObject);
			}
		}
	}
}

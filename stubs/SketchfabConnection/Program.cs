// Stand-in for the outside program SketchfabConnection.exe: given the path of SketchfabInfo.xml (spaces as %20),
// it checks the account's API token with Sketchfab, uploads the named model, and writes AccountVerified and ModelUID back.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SketchfabConnection
{
	static class Program
	{
		static int Main(string[] args)
		{
			string path = string.Join(" ", args).Replace("%20", " ");
			if (!File.Exists(path)) {
				Console.Error.WriteLine("SketchfabConnection: no such file " + path);
				return 1;
			}
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.PreserveWhitespace = true;
			doc.Load(path);
			string email = Read(doc, "AccountInfo/AccountUserEmail");
			string token = Read(doc, "AccountInfo/AccountUserApitoken");
			bool verified = Verify(email, token);
			Write(doc, "AccountInfo/AccountVerified", verified ? "Yes" : "No");
			string file = Read(doc, "ModelInfo/ModelUploadfile");
			if (file != "") {
				string uid = verified && File.Exists(file) ? Upload(token, Read(doc, "ModelInfo/ModelName"), Read(doc, "ModelInfo/ModelDesc"), Read(doc, "ModelInfo/ModelTags"), file) : "";
				Write(doc, "ModelInfo/ModelUID", uid);
			}
			doc.Save(path);
			return 0;
		}

		static string Read(XmlDocument doc, string name)
		{
			XmlNode node = doc.SelectSingleNode("/SketchfabConfiguration/" + name);
			return node != null ? node.InnerText.Trim() : "";
		}

		static void Write(XmlDocument doc, string name, string value)
		{
			XmlNode node = doc.DocumentElement;
			if (node == null)
				node = doc.AppendChild(doc.CreateElement("SketchfabConfiguration"));
			foreach (string part in name.Split('/')) {
				XmlNode child = node.SelectSingleNode(part);
				node = child ?? node.AppendChild(doc.CreateElement(part));
			}
			node.InnerText = value;
		}

		// The token is good when Sketchfab knows it and it belongs to the e-mail given.
		static bool Verify(string email, string token)
		{
			if (email == "" || token == "")
				return false;
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://sketchfab.com/v2/users/me");
				request.Headers.Add(HttpRequestHeader.Authorization, "Token " + token);
				Match m = Regex.Match(Send(request), "\"email\"\\s*:\\s*\"([^\"]*)\"");
				return m.Success && string.Equals(m.Groups[1].Value, email, StringComparison.OrdinalIgnoreCase);
			}
			catch (WebException e) {
				Console.Error.WriteLine("SketchfabConnection: " + e.Message);
				return false;
			}
		}

		static string Upload(string token, string name, string description, string tags, string file)
		{
			string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
			MemoryStream body = new MemoryStream();
			Action<string> put = s => { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); };
			string[,] fields = { { "token", token }, { "name", name }, { "description", description }, { "tags", tags } };
			for (int i = 0; i < fields.GetLength(0); i++)
				put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fields[i, 0] + "\"\r\n\r\n" + fields[i, 1] + "\r\n");
			put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"modelFile\"; filename=\"" + Path.GetFileNameWithoutExtension(file) + ".zip\"\r\nContent-Type: application/zip\r\n\r\n");
			byte[] data = File.ReadAllBytes(file);
			body.Write(data, 0, data.Length);
			put("\r\n--" + boundary + "--\r\n");
			try {
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://api.sketchfab.com/v2/models");
				request.Method = "POST";
				request.ContentType = "multipart/form-data; boundary=" + boundary;
				byte[] bytes = body.ToArray();
				request.ContentLength = bytes.Length;
				using (Stream s = request.GetRequestStream())
					s.Write(bytes, 0, bytes.Length);
				Match m = Regex.Match(Send(request), "\"uid\"\\s*:\\s*\"([^\"]*)\"");
				return m.Success ? m.Groups[1].Value : "";
			}
			catch (WebException e) {
				Console.Error.WriteLine("SketchfabConnection: " + e.Message);
				return "";
			}
		}

		static string Send(HttpWebRequest request)
		{
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}
	}
}

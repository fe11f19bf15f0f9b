/*
 * Sends a multipart form POST synchronously with HttpWebRequest, builds the body with
 * Secure.Net.WWWForm, and returns the raw response for the caller to read and dispose.
 */
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace Syrevex
{
	public static class ModelUpload {

		public class FileParameter {
			public byte[] File;
			public string FileName;
			public string ContentType;

			public FileParameter(byte[] file, string fileName, string contentType) {
				File = file;
				FileName = fileName;
				ContentType = contentType;
			}
		}

		/// <summary>
		/// POSTs fields as multipart/form-data: strings become form fields, FileParameters become files.
		/// </summary>
		public static HttpWebResponse MultipartFormDataPost(string url, string userAgent, Dictionary<string, object> fields) {
			Secure.Net.WWWForm form = new Secure.Net.WWWForm();
			foreach (KeyValuePair<string, object> field in fields) {
				FileParameter file = field.Value as FileParameter;
				if (file != null) {
					form.AddBinaryData(field.Key, file.File, file.FileName, file.ContentType);
				} else {
					// Any value that is not a FileParameter is cast to string, so values of other
					// types throw InvalidCastException here.
					form.AddField(field.Key, (string)field.Value);
				}
			}
			byte[] body = form.Build();

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			// This boundary must match the one the form used to build the body, or the parts
			// cannot be split.
			request.ContentType = "multipart/form-data; boundary=" + form.Boundary;
			request.UserAgent = userAgent;
			request.ContentLength = body.Length;
			using (Stream stream = request.GetRequestStream()) {
				stream.Write(body, 0, body.Length);
			}
			return (HttpWebResponse)request.GetResponse();
		}
	}
}

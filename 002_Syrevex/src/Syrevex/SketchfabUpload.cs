/*
 * Posts a model file to the Sketchfab v2 models endpoint as multipart form data, with the token,
 * name and description, and returns the raw response body.
 */
using System.Net;
using System.IO;
using System.Collections.Generic;

namespace Syrevex
{
	public class SketchfabUpload {
		
		public SketchfabUpload () {	 }
	
		public string Upload( string userToken, string modelTitle, string filePath, string description ) {

			// The whole file is read into memory before the request is built.
			FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read); 
			byte[] fileBytes = new byte[fileStream.Length]; 
			fileStream.Read(fileBytes, 0, fileBytes.Length); 
			fileStream.Close(); 

		  	// The upload name keeps the source's base name but always ends in .zip, so scan.obj is
		  	// sent as scan.zip with an application/zip type.
		  	string nameWithExtension = Path.GetFileNameWithoutExtension(filePath) + ".zip";
		
		    var formData = new Dictionary<string, object>();
			formData.Add("token", userToken);
			formData.Add("name", modelTitle);
			formData.Add("description", description);
		
			formData.Add("modelFile", new ModelUpload.FileParameter(fileBytes, nameWithExtension, "application/zip"));
		
		  HttpWebResponse webResponse = ModelUpload.MultipartFormDataPost("https://api.sketchfab.com/v2/models", "Someone", formData);
		
		  StreamReader stream = new StreamReader(webResponse.GetResponseStream());
		  string fullresponse = stream.ReadToEnd();
		  webResponse.Close();
		
		  return fullresponse;
		}	
	};
}

/*
 * Talks to the Sketchfab v2 web API for a signed-in OAuth2 user. GetUserData trades the inherited
 * access token for the user's id and API token, which UploadModelFile and GetUploadStatus then
 * send, so GetUserData must succeed before those calls have a token to use. Uploads go through
 * SketchfabUpload and return the new model's uid. Status checks return either the processing field
 * or the error text. Both HTTP methods install ValidateServerCertificate as the process-wide
 * certificate callback before connecting.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Syrevex
{
	public class SketchfabConnection : OAuth2Connection {
	
		public SketchfabConnection(){	}

		public string UploadModel(string fileName, string description){
			// The description fills both the model name and the description, while fileName is
			// used as the file path.
			return UploadModelFile(description, fileName, description);
		}
		
		public string UploadModelFile(string name, string filePath, string description){
			string result = string.Empty;
			// When not connected, this returns an empty string without contacting the server.
			if( IsConnected() ){
				SketchfabUpload su = new SketchfabUpload();
				
				// The name argument is sent as both the title and the description, so the
				// description parameter is not passed on.
				string responseText = su.Upload(apiToken, name, filePath, name);
				
				SimpleJSON.JSONNode jsonResponse = SimpleJSON.JSON.Parse(responseText);		
				result = jsonResponse["uid"].Value;
			}
			return result;
		}
		
		private void ParseUserData( string userData )
		{
			SimpleJSON.JSONNode jsonResponse = SimpleJSON.JSON.Parse(userData);		
			
			userId = jsonResponse["uid"].Value;
			apiToken = jsonResponse["apiToken"].Value;
		}
	
		public override void GetUserData()
		{
		    string url = "https://sketchfab.com/v2/users/me";
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
           
            try
            {
				// The callback is set on ServicePointManager, so it applies to every later HTTPS
				// request in the process, not just this one.
				System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
				
                webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "GET";
                webRequest.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                // The response is decoded with the charset the server declares.
                Encoding enc = System.Text.Encoding.GetEncoding(webResponse.CharacterSet);
                Stream responseStream = webResponse.GetResponseStream();
                StreamReader loResponseStream = new StreamReader(responseStream, enc);
                string responseText = loResponseStream.ReadToEnd();
                webResponse.Close();
			
				ParseUserData(responseText);
           }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                // Only HTTP errors that carry a response are rethrown with their status code.
                // Failures with no response, such as a refused connection, are swallowed, so
                // userId and apiToken keep their earlier values.
                if (response != null)
                {
                    throw new ApplicationException(string.Format("HTTP error {0} {1}.", response.StatusCode, response.StatusDescription), e);
                }
            }
		}

		public string GetUploadStatus(string modelId)
		{
			string result = string.Empty;
			
		    // This endpoint takes the API token in the query string, not the Bearer header that
		    // GetUserData uses.
		    string url = string.Format("https://api.sketchfab.com/v2/models/{0}/status?token={1}", modelId, apiToken);
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
			
            try
            {
				System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
				
                webRequest = WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = "GET";
                webResponse = (HttpWebResponse)webRequest.GetResponse();
                Encoding enc = System.Text.Encoding.GetEncoding(webResponse.CharacterSet);
                Stream responseStream = webResponse.GetResponseStream();
                StreamReader loResponseStream = new StreamReader(responseStream, enc);
                string responseText = loResponseStream.ReadToEnd();
                webResponse.Close();
				
				Debug.Log( "SketchfabConnection::GetUploadStatus responseText = " + responseText);
				
				SimpleJSON.JSONNode jsonResponse = SimpleJSON.JSON.Parse(responseText);		
				string errorMessage = jsonResponse["error"].Value;
				
				// An empty error field means the model is known, so the processing value is
				// returned. Otherwise the error text is returned in the same string.
				if( errorMessage == string.Empty ) {
				  result = jsonResponse["processing"].Value;
				} else {
					result = jsonResponse["error"].Value;
				}
	      		
           }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    throw new ApplicationException(string.Format("HTTP error {0} {1}.", response.StatusCode, response.StatusDescription), e);
                }
            }
			// A swallowed network failure returns an empty string, the same as when the server
			// reports no processing value.
			return result;
		}
		
		  public static bool ValidateServerCertificate(
			  object sender,
			  X509Certificate certificate,
			  X509Chain chain,
			  SslPolicyErrors sslPolicyErrors)
		  {
			  // A certificate with no policy errors is accepted at once.
			  if (sslPolicyErrors == SslPolicyErrors.None) {
			    return true;
			  }
			  // A name mismatch, a missing certificate, or a missing chain rejects the
			  // certificate, whatever the chain holds. Only chain errors go on to the loop below.
			  if ((sslPolicyErrors & ~SslPolicyErrors.RemoteCertificateChainErrors) != 0 || chain == null) {
			    Debug.Log("Cert Check" + false );
			    return false;
			  }
			  Boolean chainValid = true;
			  // Each chain status is checked. Only unknown or offline revocation status is
			  // tolerated. For example, a chain with just OfflineRevocation passes, but
			  // UntrustedRoot makes the result false.
			  for (int i = 0; i < chain.ChainStatus.Length; i++) {
			    Console.Write("cert error: " + chain.ChainStatus[i].StatusInformation);
			 
			    if ((chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown) ||
			        (chain.ChainStatus[i].Status == X509ChainStatusFlags.OfflineRevocation))
			    {
			      //it is ok
			      continue;
			    } else {
			      //do cert check
			      chainValid = false;
			    }
			  }
				Debug.Log("Cert Check" + chainValid );
			  return chainValid;
		  }
		
	};
}

/*
 * Runs one HTTP request per instance using WebRequest's asynchronous callbacks, and exposes the
 * outcome through properties that a caller polls. The GET constructor goes straight to
 * BeginGetResponse. Both POST constructors first pass through RequestCallback, which writes the
 * body in chunks and then asks for the response. ResponseCallback records the response length in
 * size and starts reading. ReadCallBack then re-arms itself for each chunk until the body is
 * complete, and publishes text. An exception caught in a constructor or callback is stored in
 * error and sets isDone, so isDone is the flag to wait on. The static constructor installs
 * ValidateServerCertificate for the whole process.
 */
using UnityEngine;
using System;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace Secure.Net
{
    public class WWW
    {
        /// <summary>
        /// Chunk size for each upload write and the byte count asked of every response read;
        /// ReadCallBack also sizes its char buffer with it.
        /// </summary>
        public const int BUFFER_SIZE = 32767;

        #region private_members
        /// <summary>
        /// Expected response length. The form constructor stores the body length here, but
        /// ResponseCallback overwrites it with the response's ContentLength, which is -1 when the
        /// server gives no length. ReadCallBack picks its progress formula from this value.
        /// </summary>
        private long size;
        /// <summary>
        /// Set by Dispose and read only between upload chunks in RequestCallback.
        /// </summary>
        private bool abort = false;
        static Dictionary<string,int> cp;
        #endregion

        /// <summary>
        /// Posts a raw byte body with caller-supplied headers. A null url, data or Headers throws
        /// inside the try, so the failure shows up as error with isDone already true rather than as
        /// an exception to the caller.
        /// </summary>
        public WWW( string url, byte[] data, Dictionary<string,string> Headers )
        {
            try
            {
                WebRequest request = WebRequest.Create(new Uri(url));
                request.Method = "POST";

                foreach (KeyValuePair<string,string> kv in Headers)
                {
                    // Content-Type is routed to the ContentType property because HttpWebRequest
                    // rejects it as a restricted header in Headers.Add. Names are compared after
                    // ToLower, so any casing of it is caught.
                    switch (kv.Key.ToLower())
                    {
                        case "content-type":
                            request.ContentType = kv.Value;
                            break;
                        default:
                            request.Headers.Add(kv.Key,kv.Value);
                            break;
                    }
                }

                this.uploadProgress = 0;
                this.progress       = 0;

                // ContentLength has to be fixed before the request stream is obtained;
                // RequestCallback then writes exactly data.Length bytes.
                request.ContentLength = data.Length;

                RequestState state = new RequestState();
                state.Request = request;
                state.Post    = data;
                

                // Returns at once; the body is written later in RequestCallback with this state.
                request.BeginGetRequestStream(new AsyncCallback(RequestCallback), state);  

            }
            catch( System.Exception e )
            {
                this.error = e.Message;
                this.isDone = true;
		        System.Console.Write(  "WWW SOAP:" + url + "ERROR: " + e.Message );
            }

        }

        /// <summary>
        /// A GET has no body, so it skips RequestCallback and goes straight to the response phase.
        /// </summary>
        public WWW( string url )
        {
            try
            {
                this.uploadProgress = 0;
                this.progress       = 0;

                WebRequest request = WebRequest.Create(new Uri(url));
                request.Method = "GET";

                RequestState state = new RequestState();
                state.Request       = request;

                request.BeginGetResponse(new AsyncCallback(ResponseCallback), state);  
            }
            catch( System.Exception e )
            {
                this.error = e.Message;
		        System.Console.Write(  "WWW GET:" + url + "ERROR: " + e.Message );
                this.isDone = true;
            }

        }

        /// <summary>
        /// Posts a WWWForm as multipart/form-data. The header's boundary comes from post.Boundary,
        /// and Build reads the same property, so the two match as long as Boundary is not changed
        /// in between. If Build returned null, postData.Length throws and the catch records it in
        /// error.
        /// </summary>
        public WWW( string url, WWWForm post )
        {
            try
            {
                this.uploadProgress = 0;
                this.progress       = 0;

                WebRequest request = WebRequest.Create(new Uri(url));
                request.ContentType = "multipart/form-data;  boundary=" + post.Boundary;
                request.Method = "POST";
                
                byte[] postData = post.Build();
                this.size = postData.Length;
                request.ContentLength =  postData.Length;

                RequestState state = new RequestState();
                state.Request       = request;
                state.Post          = postData;

                request.BeginGetRequestStream(new AsyncCallback(RequestCallback), state);  
            }
            catch( System.Exception e )
            {
                this.error = e.Message;
                this.isDone = true;
            }
        }

        /// <summary>
        /// Runs once before WWW is first used, including through a call to Initialize. It replaces
        /// ServicePointManager's validation callback for every connection in the process that
        /// relies on it, WebClient included.
        /// </summary>
        static WWW()
        {
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback( ValidateServerCertificate );
        }

        /// <summary>
        /// Becomes true when the request ends: after text and progress on success, or after error
        /// in a catch.
        /// </summary>
        public bool isDone
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays null when the response body is empty.
        /// </summary>
        public string text
        {
            get;
            private set;
        }

        public string error
        {
            get;
            private set; 
        }

        public float uploadProgress
        {
            get;
            set; 
        }

        public float progress 
        {
            get;
            set; 
        }

        public int bytesDownloaded
        {
            get;
            private set; 
        }

        /// <summary>
        /// Only sets a flag that is read between upload chunks; it does not stop a GET or a
        /// response that is already being read.
        /// </summary>
        public void Dispose()
        {
            this.abort = true;
        }

        #region callback

        private void RequestCallback( IAsyncResult result )
        {
            try
            {
                RequestState state = (RequestState)result.AsyncState;
                WebRequest  request = state.Request;

                // The using block disposes the request stream before BeginGetResponse, since
                // HttpWebRequest expects the body to be complete and closed before the response is
                // requested.
                using (Stream postStream = request.EndGetRequestStream(result) )
                {
                    int offset    = 0;
                    int remaining = state.Post.Length;
                    while( 0 < remaining )
                    {
                        // For a 100000-byte body the writes are 32767, 32767, 32767 and 1699
                        // bytes, and uploadProgress moves through about 0.328, 0.655, 0.983 and
                        // 1.0.
                        int n = remaining > BUFFER_SIZE ? BUFFER_SIZE : remaining;
                        postStream.Write(state.Post, offset, n);

                        remaining -= n;
                        offset    += n;
                        this.uploadProgress = (float)offset / (float)state.Post.Length;

                        // An abort returns after the current chunk; the using block still closes
                        // the stream, and no response is requested.
                        if( true == abort )
                            return;
                    }
                    this.uploadProgress = 1.0f;
                }
                // The same state object carries the request into ResponseCallback.
                request.BeginGetResponse(new AsyncCallback(ResponseCallback), state);
            }
            catch( System.Exception e )
            {
                this.error = e.Message;
                this.isDone = true;
		        System.Console.Write( "RequestStreamCallback " + this.error );
            }
        }


        /// <summary>
        /// Handles one completed read. It decodes the bytes, appends the characters to
        /// state.RequestData, updates progress, and then either starts the next read or finishes.
        /// Every read reuses state.BufferRead, which works because the next read is started only
        /// after these bytes are decoded.
        /// </summary>
        private void ReadCallBack( IAsyncResult result )
        {
            RequestState state = (RequestState)result.AsyncState;
            Stream responseStream = state.ResponseStream;
            try
            {
                int read = responseStream.EndRead(result);
                bool done = false;
                // A read of 0 bytes means the stream has ended.
                if ( read > 0 )
                {
                    char[] charBuffer = new char[BUFFER_SIZE];
                    int charCount = state.StreamDecode.GetChars(state.BufferRead,0,read,charBuffer,0);
                    bytesDownloaded += read;

                    // With no known length, progress creeps up by 0.001 per read until it passes
                    // 0.99 (about 990 reads), then by 0.00001 per read, so it keeps moving without
                    // claiming completion.
                    if ( size == -1 )
                    {
                        if (progress < 0.99)
                            progress += 0.001f;
                        else
                            progress += 0.00001f;
					}
					else
                        if(    (size>0)
                            && (bytesDownloaded <= size)
                            )
                            progress = (float)bytesDownloaded/(float)size;
                            
                    state.RequestData.Append(charBuffer,0,charCount);
                    // With a known length of 50000 bytes, a first read of 32767 gives progress
                    // 0.655 and reading goes on; once bytesDownloaded reaches 50000, progress is
                    // 1.0 and the loop ends without waiting for a 0-byte read. A size of 0 leaves
                    // progress at 0, so reading continues until the stream reports its end.
                    if (progress < 1.0f || size == -1)
                        responseStream.BeginRead(state.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), state);
                    else
                        done = true;
                }
                else
                {
                    done = true;
                }
                // Pollers depend on this order: text and progress are written before isDone
                // becomes true.
                if( done )
                {
                    if (state.RequestData.Length > 0)
                        text = state.RequestData.ToString();

                    responseStream.Close();

                    progress = 1.0f;
                    uploadProgress = 1.0f;
                    isDone = true;
                }
            }
            catch( System.Exception e )
            {
                this.error = e.Message;
                responseStream.Close();
                this.isDone = true;
		        System.Console.Write(  "ReadCallBack " + this.error );
            }
        }

        /// <summary>
        /// Response phase. EndGetResponse throws for a failed request, and with HttpWebRequest also
        /// for an error status, so both cases end in the catch with error set.
        /// </summary>
        private void ResponseCallback( IAsyncResult result )
        {
            RequestState state = (RequestState)result.AsyncState;
            WebRequest  request = state.Request;
            try
            {
                WebResponse response = request.EndGetResponse(result);
                // ContentLength is -1 when the server sends no length, which makes ReadCallBack
                // use its creeping progress.
                size = response.ContentLength;
                Stream responseStream = response.GetResponseStream();

                state.ResponseStream = responseStream;

                responseStream.BeginRead(state.BufferRead, 0, BUFFER_SIZE, new AsyncCallback(ReadCallBack), state);

            }
            catch( System.Exception e )
            {
                // ResponseStream is set only after GetResponseStream succeeds, so a failure before
                // then has nothing to close.
                if ( state.ResponseStream != null )
                    state.ResponseStream.Close();
                this.error = e.Message;
                this.isDone = true;
		        System.Console.Write(  "ResponseCallback " + this.error );
            }
        }
        #endregion

        #region cert_mess ...

        /// <summary>
        /// Rejects the certificate on a name mismatch or when none was sent. Otherwise it writes
        /// every chain status to the console and rejects on any status other than
        /// RevocationStatusUnknown or OfflineRevocation. An empty status list passes.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, 
            X509Certificate certificate, 
            X509Chain chain, 
            SslPolicyErrors sslPolicyErrors)
        {
            if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                return false;

            bool result = true;

            for (int i=0;i<chain.ChainStatus.Length;++i)
            {
                System.Console.Write(  "cert error: "+chain.ChainStatus[i].StatusInformation );
                if (    chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown
                     || chain.ChainStatus[i].Status == X509ChainStatusFlags.OfflineRevocation )
                    continue;
                result = false;
            }
            return result;
        }
#endregion

        /// <summary>
        /// Has no body; calling it forces the static constructor to run, so callers use it to make
        /// sure ValidateServerCertificate is installed before their requests.
        /// </summary>
        public static  void Initialize()
        {
        }

		/// <summary>
		/// Dumps certificates from every store to the Unity log.
		/// </summary>
		private static void DebugCert()
		{
			ListAllCertsForAllStores();
		}

		/// <summary>
		/// Opens one named store read-only and logs the issuer and hash of each certificate in it.
		/// </summary>
		private static void ListAllCertificatesByStore(string storeName, StoreLocation location)
		{
			X509Store store = new X509Store(storeName, location);

			if (store != null)
			{
				store.Open(OpenFlags.ReadOnly);

				var certs = store.Certificates;

				Debug.Log(string.Format("-------------- Find by {0} -------------- ", storeName));

				foreach (X509Certificate cert in certs)
				{

					Debug.Log(string.Format("cert.Issuer = {0}", cert.Issuer));
					Debug.Log(string.Format("cert.Hash = {0}", cert.GetCertHashString()));


				}
				store.Close();
			}

		}

		/// <summary>
		/// Like ListAllCertificatesByStore, but logs only certificates whose Issuer contains
		/// issuerSubString, compared case-sensitively.
		/// </summary>
		private static void ListAllCertificatesByStoreAndIssuer(string storeName, StoreLocation location, string issuerSubString)
		{
			X509Store store = new X509Store(storeName, location);

			if (store != null)
			{
				store.Open(OpenFlags.ReadOnly);

				var certs = store.Certificates;

				Debug.Log(string.Format("-------------- Find by {0} -------------- ", storeName));

				foreach (X509Certificate2 cert in certs)
				{
					if(cert.Issuer.Contains(issuerSubString))
					{
					Debug.Log(string.Format("cert.Issuer = {0}", cert.Issuer));
					Debug.Log(string.Format("cert.Hash = {0}", cert.GetCertHashString()));
					}
				}
				store.Close();
			}

		}

		/// <summary>
		/// Walks every StoreName value with the single-argument X509Store constructor, which opens
		/// the current user's location, and logs many fields of each certificate. An empty
		/// issuerNameSubString matches all certificates.
		/// </summary>
		private static void ListAllCertsForAllStores(string issuerNameSubString = "")
		{
                foreach(StoreName sn in Enum.GetValues(typeof(StoreName)))
                {
                    X509Store x509Store = new X509Store(sn);
                    x509Store.Open(OpenFlags.ReadOnly);

                    Debug.Log(string.Format("-------------- {0} -------------- ", x509Store.Name));
                    Debug.Log(string.Format("store location = {0}", x509Store.Location.ToString()));

                    var certs = x509Store.Certificates;
                    foreach (X509Certificate2 cert in certs)
                    {
                        if (issuerNameSubString == string.Empty || cert.Issuer.Contains(issuerNameSubString))
                        {
                            Debug.Log(string.Format("cert.Subject = {0}", cert.Subject));
                            Debug.Log(string.Format("cert.IssuerName = {0}", cert.IssuerName));
                            Debug.Log(string.Format("cert.Issuer = {0}", cert.Issuer));
                            Debug.Log(string.Format("cert.Hash = {0}", cert.GetCertHashString()));
                            Debug.Log(string.Format("cert.SerialNumber = {0}", cert.SerialNumber));
                            Debug.Log(string.Format("cert.Thumbprint = {0}", cert.Thumbprint));
                            Debug.Log(string.Format("cert.Version = {0}", cert.Version));
                            Debug.Log(string.Format("cert.SubjectName = {0}", cert.SubjectName));
                            Debug.Log(string.Format("cert.GetCertHashByte = {0}", cert.GetCertHash().ToString()));
                            Debug.Log(string.Empty);
                        }
                    }
                    Debug.Log(string.Empty);
                }
        }

        /// <summary>
        /// Writes each chain element and then authCertificate to a text file at a fixed path,
        /// replacing any earlier contents. Verify builds a fresh chain for each certificate it is
        /// called on.
        /// </summary>
        private static void ShowChains( X509Chain chain, X509Certificate2 authCertificate )
        {
			StreamWriter writer = new StreamWriter("c:\\Temp\\SenseCertificateChain.txt");

			writer.WriteLine("----------- Show Chain Certificate -----------");

			writer.WriteLine(string.Empty);

            foreach(X509ChainElement element in chain.ChainElements)
            {
				writer.WriteLine("----------- Begin Chain Certificate -----------");
				writer.WriteLine("Element issuer name: " + element.Certificate.Issuer);
				writer.WriteLine("Element certificate valid until:" + element.Certificate.NotAfter);
				writer.WriteLine("Element certificate is valid: " + element.Certificate.Verify() );
				writer.WriteLine("Element error status length: " + element.ChainElementStatus.Length);
				writer.WriteLine("Element information: " + element.Information);
				writer.WriteLine("Number of element extensions: " + element.Certificate.Extensions.Count + Environment.NewLine);
				writer.WriteLine("Element Hash String: " + element.Certificate.GetCertHashString());
				writer.WriteLine("Element Effective Date: " + element.Certificate.GetEffectiveDateString());
				writer.WriteLine("Element Expiration Date: " + element.Certificate.GetExpirationDateString());
                String cert_data = Convert.ToBase64String(element.Certificate.RawData);
				writer.WriteLine("Element Cert Data Base64String: " + cert_data);
				writer.WriteLine(string.Empty);
				writer.WriteLine("    ----------- Begin  Chain Status List-----------");

                // Per-element statuses are written only when the chain as a whole reports more
                // than one status.
                if(chain.ChainStatus.Length > 1)
                {
                    for(int i = 0; i<element.ChainElementStatus.Length; ++i)
                    {
						writer.WriteLine("    "  + element.ChainElementStatus[i].Status);
						writer.WriteLine("     " + element.ChainElementStatus[i].StatusInformation);

					}
                }

				writer.WriteLine("----------- End Chain Certificate -----------");
				writer.WriteLine(string.Empty);
				writer.WriteLine(string.Empty);
            }

			writer.WriteLine(string.Empty);
			writer.WriteLine(string.Empty);

			writer.WriteLine("----------- Begin Auth Certificate -----------");
			writer.WriteLine("Element issuer name: " + authCertificate.Issuer);
			writer.WriteLine("Element certificate valid until:" + authCertificate.NotAfter);
			writer.WriteLine("Element certificate is valid: " + authCertificate.Verify());
			writer.WriteLine("Element Hash String: " + authCertificate.GetCertHashString());
			writer.WriteLine("Element Effective Date: " + authCertificate.GetEffectiveDateString());
			writer.WriteLine("Element Expiration Date: " + authCertificate.GetExpirationDateString());
			String authCertData = Convert.ToBase64String(authCertificate.RawData);
			writer.WriteLine("Element Cert Data Base64String: " + authCertData);
			writer.WriteLine("----------- End Auth Certificate -----------");
			writer.WriteLine(string.Empty);
			writer.WriteLine(string.Empty);


			writer.Close();
        }
    }

}

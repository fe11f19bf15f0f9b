/*
 * Collects form fields and binary files in the order they are added, and serializes them with
 * Build into a multipart/form-data body. The parts are delimited by Boundary, which WWW also
 * copies into the request's Content-Type, so both must see the same value. Build can be called
 * more than once and writes every entry each time.
 */
namespace Secure.Net
{
    using UnityEngine;
    using System;
    using System.Collections;
    using System.IO;
    using System.Text;

    public sealed class WWWForm
    {

		/// <summary>
		/// Plain holders for the two kinds of entry kept in Posts.
		/// </summary>
		private class Field {
			public Field(){
			}
			public string Name {
				get;set;
			}
			public string Value{
				get;set;
			}
		}
		private class File {
			public File(){
			}
			public string Key {
				get;set;
			}
			public byte[] Contents{
				get;set;
			}
			public string Name{
				get;set;
			}
			public string MimeType{
				get;set;
			}
		}

        /// <summary>
        /// Holds File and Field objects in insertion order, and Build writes them in that order.
        /// </summary>
        private System.Collections.ArrayList Posts = new System.Collections.ArrayList();

        public WWWForm()
        {
            // The boundary is a run of dashes followed by the current tick count in hex.
            this.Boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            this.BoundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + Boundary + "\r\n");
        }

        public string Boundary { get; set; }
        private byte[] BoundaryBytes { get; set; }

        private string ContentType
        {
            get
            {
                return "multipart/form-data; boundary=" + Boundary;
            }
        }

        /// <summary>
        /// Without a file name, the field name doubles as the filename in the part header, and the
        /// content type falls back to application/octet-stream.
        /// </summary>
        public void AddBinaryData(System.String fieldName, System.Byte[] contents)
        {
            {
                Posts.Add(new File { Key=fieldName, Contents=contents, Name=fieldName });
            }
        }

        public void AddBinaryData(System.String fieldName, System.Byte[] contents, System.String fileName)
        {
            {
                Posts.Add(new File { Key=fieldName, Contents=contents, Name=fileName } );
            }
        }


        public void AddBinaryData(System.String fieldName, System.Byte[] contents, System.String fileName, System.String mimeType)
        {
            {
                Posts.Add(new File { Key=fieldName, Contents=contents, Name=fileName, MimeType=mimeType });
            }
        }


        /// <summary>
        /// The integer is stored as its ToString text.
        /// </summary>
        public void AddField(System.String fieldName, System.Int32 i)
        {
            {
                Posts.Add(new Field { Name=fieldName, Value=i.ToString() });
            }
        }

        public void AddField(System.String fieldName, System.String value)
        {
            {
                Posts.Add(new Field { Name=fieldName, Value=value });
            }
        }

		private void WriteField(System.IO.Stream stream, Field field)
		{
			// For name a, value 1 and boundary B, this writes CRLF, --B, CRLF, the disposition
			// line with name="a", a blank line, and then 1. The value ends where the next part's
			// leading CRLF begins.
			var value = string.Format("\r\n--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", 
				this.Boundary,
				field.Name,
				field.Value);
			stream.Write(Encoding.UTF8.GetBytes(value), 0, Encoding.UTF8.GetByteCount(value));
		}

		private void WriteFile(System.IO.Stream stream, File file)
		{
			// MimeType is null unless the four-argument AddBinaryData was used; in that case
			// application/octet-stream is written.
			var header = string.Format("\r\n--{0}\r\nContent-Disposition: form-data; name=\"{1}\"; filename=\"{2}\"\r\nContent-Type: {3}\r\n\r\n", new object[]
				{
					this.Boundary, 
					file.Key, 
					file.Name, 
					file.MimeType ?? "application/octet-stream"
				});

			stream.Write(Encoding.UTF8.GetBytes(header), 0, Encoding.UTF8.GetByteCount(header));
			// The raw bytes follow the header unchanged, and the next part's or the trailer's
			// leading CRLF ends them.
			stream.Write(file.Contents, 0, file.Contents.Length);
		}


		/// <summary>
		/// Returns the whole body, or null if any write throws (for example on null Contents). The
		/// exception is dropped here; WWW's form constructor then fails on postData.Length and
		/// reports that failure as error.
		/// </summary>
		public  byte[] Build()
        {
			byte[] final = null;

			try{
				System.IO.Stream stream = new System.IO.MemoryStream ();
				foreach (object p in Posts) {
					
	                // Types are compared exactly, so only File and Field entries are written.
	                if (typeof(File)==p.GetType()) {
						WriteFile(stream,p as File);
					} else if (typeof(Field)==p.GetType()) {
						WriteField(stream,p as Field);
					}
				}
				// The closing delimiter adds -- after the boundary and ends the body.
				var trailer = "\r\n--" + this.Boundary + "--\r\n";
				stream.Write(Encoding.UTF8.GetBytes(trailer), 0, Encoding.UTF8.GetByteCount(trailer));
				
				// The MemoryStream is rewound and copied into an array sized to its full length.
				final = new byte[stream.Length];
				stream.Flush();
				stream.Seek (0, SeekOrigin.Begin);
				stream.Read (final, 0, final.Length);
				stream.Close (); 

			} catch(Exception){
			}
			return final;
		}
    }
}

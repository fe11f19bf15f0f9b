/*
 * Bundles the state of one web request: the request object, optional post bytes, a 32767-byte read
 * buffer, a response stream, a string builder and a UTF-8 decoder.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Secure.Net
{
	public class RequestState
	{
        public StringBuilder RequestData;
		public byte[]        Post;
		public byte[]        BufferRead;
		public WebRequest    Request;
		public Stream        ResponseStream;

		public Decoder StreamDecode = Encoding.UTF8.GetDecoder();

		public RequestState()
		{
			BufferRead = new byte[32767];

			RequestData    = new StringBuilder(String.Empty);
			Post    = null;
			Request = null;
			ResponseStream = null;
		}
	}
}

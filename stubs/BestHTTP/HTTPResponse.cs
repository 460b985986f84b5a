// Stand-in for BestHTTP's HTTPResponse: the status, headers and body of a finished request.
using System;
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
	public class HTTPResponse
	{
		public int StatusCode { get; private set; }
		public byte[] Data { get; private set; }
		public Dictionary<string, List<string>> Headers { get; private set; }

		public bool IsSuccess
		{
			get { return StatusCode >= 200 && StatusCode < 300; }
		}

		public string DataAsText
		{
			get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
		}

		public HTTPResponse(int statusCode, byte[] data)
		{
			StatusCode = statusCode;
			Data = data;
			Headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		}

		public string GetFirstHeaderValue(string name)
		{
			List<string> values;
			return Headers.TryGetValue(name, out values) && values.Count > 0 ? values[0] : null;
		}
	}
}

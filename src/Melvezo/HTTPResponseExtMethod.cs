using System;
using System.Globalization;
using BestHTTP;

namespace Melvezo
{
	public static class HTTPResponseExtMethod
	{
		// The Last-Modified header in UTC; DateTime.MinValue when absent or unreadable.
		public static DateTime GetLastModified(this HTTPResponse self) {
			DateTime time;
			string value = self.GetFirstHeaderValue("last-modified");
			if(value == null || !DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time)) {
				return DateTime.MinValue;
			}
			return time;
		}

		// The Content-Length header, else the length of the data.
		public static int GetContentLength(this HTTPResponse self) {
			int length;
			string value = self.GetFirstHeaderValue("content-length");
			if(value != null && int.TryParse(value, out length)) {
				return length;
			}
			return self.Data == null ? 0 : self.Data.Length;
		}
	}
}

// Stand-in for BestHTTP's HTTPRequest: sends the request with System.Net.Http (file:// read from disk) on a worker task;
// the callback runs on the main thread from HTTPManager.OnUpdate.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	/// <summary>
	/// Only GET and HEAD exist here; BestHTTP's HTTPMethods also has Post, Put, Delete and others.
	/// </summary>
	public enum HTTPMethods
	{
		Get,
		Head
	}

	public class HTTPRequest
	{
		public Uri Uri { get; private set; }
		public HTTPMethods MethodType { get; private set; }
		public OnRequestFinishedDelegate Callback { get; set; }
		public bool DisableCache { get; set; }
		public HTTPResponse Response { get; private set; }
		public Exception Exception { get; private set; }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			Callback = callback;
		}

		public HTTPRequest Send()
		{
			HTTPManager.EnsureUpdater();
			Task.Run(async () =>
			{
				try
				{
					Response = Uri.IsFile ? ReadFile() : await Fetch();
				}
				catch (Exception e)
				{
					Exception = e;
				}
				HTTPManager.Enqueue(() =>
				{
					if (Callback != null)
						Callback(this, Response);
				});
			});
			return this;
		}

		async Task<HTTPResponse> Fetch()
		{
			var message = new HttpRequestMessage(MethodType == HTTPMethods.Head ? HttpMethod.Head : HttpMethod.Get, Uri);
			if (DisableCache)
				message.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
			using (HttpResponseMessage answer = await HTTPManager.Client.SendAsync(message))
			{
				var response = new HTTPResponse((int)answer.StatusCode, await answer.Content.ReadAsByteArrayAsync());
				foreach (var header in answer.Headers)
					response.Headers[header.Key] = new System.Collections.Generic.List<string>(header.Value);
				foreach (var header in answer.Content.Headers)
					response.Headers[header.Key] = new System.Collections.Generic.List<string>(header.Value);
				return response;
			}
		}

		HTTPResponse ReadFile()
		{
			string path = Uri.LocalPath;
			if (!File.Exists(path))
				return new HTTPResponse(404, new byte[0]);
			byte[] data = File.ReadAllBytes(path);
			var response = new HTTPResponse(200, MethodType == HTTPMethods.Head ? new byte[0] : data);
			response.Headers["Content-Length"] = new System.Collections.Generic.List<string> { data.Length.ToString() };
			response.Headers["Last-Modified"] = new System.Collections.Generic.List<string> { File.GetLastWriteTimeUtc(path).ToString("r") };
			return response;
		}
	}
}

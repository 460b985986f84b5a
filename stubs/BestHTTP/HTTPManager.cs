// Stand-in for BestHTTP's HTTPManager: the shared client and the queue of finished requests.
// The host calls OnUpdate once a frame on the main thread; that is where request callbacks run.
using System;
using System.Collections.Concurrent;
using System.Net.Http;

namespace BestHTTP
{
	public static class HTTPManager
	{
		// BestHTTP's choice of TLS implementation; System.Net.Http has one, so this is only held.
		public static bool UseAlternateSSL { get; set; }

		internal static readonly HttpClient Client = new HttpClient();

		static readonly ConcurrentQueue<Action> finished = new ConcurrentQueue<Action>();

		internal static void Enqueue(Action callback)
		{
			finished.Enqueue(callback);
		}

		public static void OnUpdate()
		{
			Action callback;
			while (finished.TryDequeue(out callback))
			{
				try
				{
					callback();
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogError("BestHTTP callback: " + e);
				}
			}
		}
	}
}

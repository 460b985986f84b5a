// Stand-in for BestHTTP's HTTPManager: the shared client and the queue of finished requests.
// As in BestHTTP, a hidden updater object calls OnUpdate once a frame on the main thread; request callbacks run there.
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

		static UnityEngine.GameObject updater;

		internal static void Enqueue(Action callback)
		{
			finished.Enqueue(callback);
		}

		// Made on the main thread when a request is sent.
		internal static void EnsureUpdater()
		{
			if (updater == null)
				updater = new UnityEngine.GameObject("HTTPUpdateDelegator", typeof(HTTPUpdateDelegator));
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

	public class HTTPUpdateDelegator : UnityEngine.MonoBehaviour
	{
		void Update()
		{
			HTTPManager.OnUpdate();
		}
	}
}

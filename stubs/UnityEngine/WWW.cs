// Stand-in for UnityEngine.WWW: fetches its url on a worker with System.Net.Http (a file:// url is read
// from disk); holds bytes, text, error and a Texture2D of the bytes; a coroutine may yield it.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable, IAwaitable
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		byte[] data;
		string err;

		public WWW(string url)
		{
			this.url = url;
			task = Task.Run(async () =>
			{
				try
				{
					var uri = new Uri(url);
					if (uri.IsFile) data = File.ReadAllBytes(uri.LocalPath);
					else
					{
						using (var resp = await client.GetAsync(uri).ConfigureAwait(false))
						{
							data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
							if (!resp.IsSuccessStatusCode) err = (int)resp.StatusCode + " " + resp.ReasonPhrase;
						}
					}
				}
				catch (Exception e) { err = e.Message; data = new byte[0]; }
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get { return isDone ? err : null; } }
		public byte[] bytes { get { return isDone ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { var t = new Texture2D(0, 0); t.LoadImage(bytes); return t; } }
		public Texture2D textureNonReadable { get { return texture; } }
		public void Dispose() { }
		bool IAwaitable.IsDone { get { return isDone; } }
	}
}

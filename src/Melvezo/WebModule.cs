using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Melvezo
{
	// Downloads with WWW, polled every frame; a request with a FileName is cached under persistentDataPath.
	public class WebModule : Module
	{
		public class DownloadRequest : MessageBase
		{
			public delegate void Callback(bool okay, WWW www);

			public string Url;
			public string FileName;
			public Callback Listeners;
		}

		public class StopAllDownload : MessageBase
		{
		}

		class Job
		{
			public WWW www;
			public string cachePath;
			public DownloadRequest.Callback callback;
		}

		List<Job> m_downloads = new List<Job>();

		public void Download(string url, DownloadRequest.Callback callback)
		{
			Start(url, null, callback);
		}

		[Handler]
		public void Handler_DownloadRequest(DownloadRequest msg)
		{
			Start(msg.Url, msg.FileName, msg.Listeners);
		}

		[Handler]
		public void Handler_StopAllDownload(StopAllDownload msg)
		{
			// Pending callbacks are dropped.
			foreach (var d in m_downloads)
				d.www.Dispose();
			m_downloads.Clear();
		}

		public override void Update()
		{
			// The index moves on only when the job stays; RemoveAt(i) shifts the next job into
			// slot i, so it is checked in the same pass.
			for (int i = 0; i < m_downloads.Count; )
			{
				Job d = m_downloads[i];
				if (!d.www.isDone)
				{
					++i;
					continue;
				}
				// The job is removed before its callback runs. A callback that calls Download
				// appends a job that this same loop reaches later.
				m_downloads.RemoveAt(i);

				// A null or empty error counts as success.
				bool okay = string.IsNullOrEmpty(d.www.error);
				if (okay && d.cachePath != null)
				{
					ResourcesEx.AssureDirectory(d.cachePath);
					File.WriteAllBytes(d.cachePath, d.www.bytes);
				}
				if (d.callback != null)
					d.callback(okay, d.www);
			}
		}

		void Start(string url, string fileName, DownloadRequest.Callback callback)
		{
			// cachePath stays null for plain URLs and for reads of an existing cache file, so
			// Update writes only fresh downloads.
			string cachePath = null;
			if (!string.IsNullOrEmpty(fileName))
			{
				string path = Path.Combine(Application.persistentDataPath, "WebCache", fileName);
				// A cached file is read back instead of fetched again.
				if (File.Exists(path))
					url = new System.Uri(path).AbsoluteUri;
				else
					cachePath = path;
			}
			m_downloads.Add(new Job { www = new WWW(url), cachePath = cachePath, callback = callback });
		}
	}
}

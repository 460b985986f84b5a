using System;
using System.IO;
using UnityEngine;

using BestHTTP;

namespace Melvezo
{
	/// <summary>
	/// Fetches one file into a local path. It sends HEAD first if a local copy exists, and GET
	/// otherwise. Each Execute reports to EndHandler exactly once.
	/// </summary>
	public class DownloadTask
	{
		//================================================================================
		// Const
		//================================================================================
        private const int LAST_MODIFIED_GAP = 2; // 2Sec

		//================================================================================
		// Public Variables
		//================================================================================
		public string LocalPath;
        public Uri    URI;
        public bool   LocalFileExist;
        public DateTime LocalFileTime;

        public DateTime ServerFileTime;

        public bool UpToDate;

        public bool Completed;

        public int ContentLength;

		public Action<DownloadTask, HTTPRequest, HTTPResponse> EndHandler;

		//================================================================================
		// Constructor
		//================================================================================
		private DownloadTask( string inLocalPath, string inURL, Action<DownloadTask, HTTPRequest, HTTPResponse> inEndHandler )
		{
			LocalPath     = inLocalPath;
            URI           = new Uri( inURL );
			EndHandler    = inEndHandler;
		}

		//================================================================================
		// Function
		//================================================================================
		public static void Execute( 
			string inLocalPath, 
			string inURL, 
			Action<DownloadTask, HTTPRequest, HTTPResponse> inEndHandler )
		{
			DownloadTask TASK = new DownloadTask( inLocalPath, inURL, inEndHandler );
			TASK.Run();
		}

		//--------------------------------------------------------------------------------
		private void Run()
		{
			if ( File.Exists( LocalPath ) )
            {
                LocalFileExist = true;
                // The UTC time is compared against the server's Last-Modified.
                LocalFileTime  = File.GetLastWriteTimeUtc( LocalPath );
            }

            HTTPRequest Request;
			if ( LocalFileExist )
			{
				Request = new HTTPRequest( URI, HTTPMethods.Head, HeadCallback );
			}
			else // Once
			{
				Request = new HTTPRequest( URI, HTTPMethods.Get, GetCallback );
			}
            // Caching is disabled so the local copy's timestamp is judged against the live server.
            Request.DisableCache = true;
			Request.Send();
		}

		//--------------------------------------------------------------------------------
		private void HeadCallback( HTTPRequest inRequest, HTTPResponse inResponse )
		{
			// RefreshTaskServer에 오는데 간헐적으로 FAILED가 오는 경우가 있다.
			//
            if ( inResponse == null || inRequest.Exception != null || !inResponse.IsSuccess )
            {
                // Web Read 중 실패한 경우 inResponse에 null이 넘어오고 request.Exception에 예외가 있다.
                UnityEngine.Debug.Log( "DownloadTask.HeadCallback(): " + inRequest.Exception );
                Completed = false;
                EndHandler( this, inRequest, inResponse );
                return;
            }

            ServerFileTime = inResponse.GetLastModified();
            ContentLength  = inResponse.GetContentLength();

            // 약간의 차이가 있을 수 있다.
            // 따라서 2초 정도의 시간 간격은 틀린 것으로 보지 않고 같은 파일로 본다.
            //
            if ( LocalFileTime + TimeSpan.FromSeconds( LAST_MODIFIED_GAP ) < ServerFileTime )
            {
                HTTPRequest Request;
                // This GET does not set DisableCache, unlike the first request.
                Request = new HTTPRequest( URI, HTTPMethods.Get, GetCallback );
                Request.Send();
                return;
            }

            // UpToDate is set only on this path. A fresh download leaves it false.
            Completed = true;
            UpToDate = true;
            EndHandler( this, inRequest, inResponse );
        }

		//--------------------------------------------------------------------------------
		private void GetCallback( HTTPRequest inRequest, HTTPResponse inResponse )
		{
            if ( inResponse == null || inRequest.Exception != null || !inResponse.IsSuccess )
            {
                // Web Read 중 실패한 경우 inResponse에 null이 넘어오고 request.Exception에 예외가 있다.
                UnityEngine.Debug.Log( "DownloadTask.GetCallback(): " + inRequest.Exception );

                Completed = false;
                EndHandler( this, inRequest, inResponse );
                return;
            }

            ServerFileTime = inResponse.GetLastModified();
            ContentLength  = inResponse.GetContentLength();

            ResourcesEx.AssureDirectory( LocalPath );
            File.WriteAllBytes( LocalPath, inResponse.Data );
            Helper.SetNoBackupFlag( LocalPath );

            try
            {
                // The server time is stamped onto the file so the next HEAD compares like with
                // like. A failure here is logged but still counts as completed.
                File.SetLastWriteTimeUtc( LocalPath, ServerFileTime );
            }
            catch ( Exception E )
            {
                UnityEngine.Debug.Log( "LocalPath: " + LocalPath + " / Time: " + ServerFileTime + " / Exist: " + File.Exists( LocalPath ) );
                UnityEngine.Debug.Log( "DownloadTask.GetCallback(): " + E.Message );
            }

            Completed = true; // 결과를 기다리지 않고 참으로 돌린다.
			EndHandler( this, inRequest, inResponse );
        }
    }
}

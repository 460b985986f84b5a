using System.Collections.Generic;
using BestHTTP;

namespace Melvezo
{
    /// <summary>
    /// Runs queued pack downloads one at a time. Only the head of DownloadTaskList is ever active.
    /// </summary>
    public class DLCModule : Module
    {
        //================================================================================
        // Local Variables
        //================================================================================
        private List<DLCModule.DLCDownloadTask> DownloadTaskList = new List<DLCModule.DLCDownloadTask>();

        //================================================================================
        // Public Variables
        //================================================================================
        private string pvWebBasePath;

        public List<DLC> DLCList = new List<DLC>();

        //================================================================================
        // Variable
        //================================================================================
        public string WebBasePath { get => pvWebBasePath; set => pvWebBasePath = value; }

        //================================================================================
        // Function
        //================================================================================
        public override void Update()
        {
            // Each pack starts its list-file download from Update. The head item stays in the
            // queue until FinishDownload removes it.
            if ( DownloadTaskList.Count == 0 ) return;

            DLCModule.DLCDownloadTask DLCTask = DownloadTaskList[ 0 ];
            if ( DLCTask.Started == false ) StartTask( DLCTask );
        }
        //--------------------------------------------------------------------------------
        public override void OnRegistered()
        {
            // This applies process-wide to all BestHTTP requests once the module is registered.
            HTTPManager.UseAlternateSSL = true;
        }

        //================================================================================
        // Handler
        //================================================================================
        [Handler]
        public void Handler_DownloadProgress( Downloading inMessage )
        {
        }

        //--------------------------------------------------------------------------------
        [Handler]
        public void Handler_DownloadCompleted( DownloadCompleted inMessage )
        {
        }

        //================================================================================
        // Local Functions
        //================================================================================
        private void ListFileDownloaded( DownloadTask inTask, HTTPRequest inRequest, HTTPResponse inResponse )
        {
            // Callbacks assume the active task is still the head of the queue.
            DLCModule.DLCDownloadTask DLCTask = this.DownloadTaskList[ 0 ];

            if (inTask.Completed == false )
            {
                // 중간에 NetworkFail이 발생할 수 있다.
                this.FinishDownload( false );
                return;
            }

            // 리스트 파일이 최신이고 Loaded되어 있는 상태라면 끝낸다. Loaded가 안되어 있으면 로딩을 시도한다.
            //
            if ( inTask.UpToDate && DLCTask.DLC.Loaded )
            {
                this.FinishDownload( true );
                return;
            }

            // This forces a re-read of the new list. Its result is ignored, because missing files
            // are exactly what the following downloads fetch.
            DLCTask.DLC.Load( true ); // 알수 없는 오류로 ReadListFile()이 실패한다.

            // 네트워크는 연결된 상태지만 파일을 구할 수 없는 경우로서
            // LocalFile에 이미 무엇이 있거나 WebPath의 List.txt 파일이 무엇인가 잘못 만들어진 상태이다.
            // ListFile의 내용이 전혀 없으면 완료로 처리한다.
            //
            if ( DLCTask.DLC.FileList.Count == 0 )
            {
                UnityEngine.Debug.LogError( "DLCModule.ListFileDownloaded(): ListFile is Empty. Something Wrong" );
                this.FinishDownload( true );
                return;
            }

            // 하나라도 받아야 될 파일이 있으므로 시작한다.
            //
            DLCTask.DLC.DownloadFileIndex = 0;
            string LocalPath = DLCTask.DLC.GetFileLocalPath( DLCTask.DLC.DownloadFileIndex );
            string URI       = DLCTask.DLC.GetFileWebPath( DLCTask.DLC.DownloadFileIndex );

            // Every file gets a request. Up-to-date files answer HEAD and are skipped without a
            // body download.
            DownloadTask.Execute( LocalPath, URI, this.FileDownloaded );
        }

        //--------------------------------------------------------------------------------
        private void FileDownloaded( DownloadTask inTask, HTTPRequest inRequest, HTTPResponse inResponse )
        {
            DLCModule.DLCDownloadTask DLCTask = this.DownloadTaskList[ 0 ];

            if ( inTask.Completed == false )
            {
                // 중간에 NetworkFail이 발생할 수 있다.
                this.FinishDownload( false );
                return;
            }

            // After the last file, the pack is marked loaded without re-checking the disk.
            if ( DLCTask.DLC.DownloadFileIndex == DLCTask.DLC.FileList.Count - 1 )
            {
                DLCTask.DLC.Loaded = true;
                this.FinishDownload( true );
                return;
            }

            // This reports the next index, which is 1-based relative to DownloadFileIndex, before
            // that file starts.
            GameSystem.Dispatch( new Downloading { DLC = DLCTask.DLC, FileIndex = DLCTask.DLC.DownloadFileIndex + 1, FileCount = DLCTask.DLC.FileList.Count } );

            DLCTask.DLC.DownloadFileIndex++;
            string LocalPath = DLCTask.DLC.GetFileLocalPath( DLCTask.DLC.DownloadFileIndex );
            string URI       = DLCTask.DLC.GetFileWebPath( DLCTask.DLC.DownloadFileIndex );

            DownloadTask.Execute( LocalPath, URI, this.FileDownloaded );
        }

        //================================================================================
        public DLC FindDLC( string inDLCKey )
        {
            for ( int i = 0; i < DLCList.Count; i++ )
            {
                if ( DLCList[ i ].Name == inDLCKey ) return ( DLCList[ i ] );
            }
            return ( null );
        }

        //--------------------------------------------------------------------------------
        // 실패하면 null이 리턴된다.
        // 리턴된 DLC가 존재하는 클래스인지 체크하는 것이 중요하다.
        //
        public DLC Load( string inDLCKey, bool inDownload = false )
        {
            // Nothing can be built or fetched without a web base.
            if ( WebBasePath.IsNullOrEmpty() )
            {
                UnityEngine.Debug.LogError( "DLCModule.Load(): Invalid WebBasePath: " + WebBasePath );
                return ( null );
            }

            DLC TargetDLC = this.FindDLC( inDLCKey );
            if ( TargetDLC == null )
            {
                // Packs are cached by name, so later calls reuse the same instance.
                TargetDLC = new DLC( inDLCKey, WebBasePath );
                this.DLCList.Add( TargetDLC );
            }
            TargetDLC.Load();
            // Downloaded is set only by a finished download, so a fresh instance always reaches
            // the inDownload check.
            if ( TargetDLC.Loaded && TargetDLC.Downloaded ) return ( TargetDLC );

            if ( inDownload )
            {
                // Repeated calls queue duplicate tasks for the same pack. Each one rechecks the
                // files on the server.
                DLCModule.DLCDownloadTask DLCTask = new DLCModule.DLCDownloadTask();
                DLCTask.DLC = TargetDLC;
                this.DownloadTaskList.Add( DLCTask );
            }
            return ( TargetDLC );
        }

        //--------------------------------------------------------------------------------
        public void DeleteAllDLC()
        {
            // 파일 삭제를 다른 스레드에서 처리해 보았지만 차이가 없었다. 디스크의 속도 문제라서 바이패스가 불가능한듯.
            //
            for ( int i = 0; i < this.DLCList.Count; i++ )
            {
                this.DLCList[ i ].Delete();
            }
        }

        //================================================================================
        private void StartTask( DLCModule.DLCDownloadTask inDLCTask )
        {
            // Guards against starting twice, since Update calls this every frame while the head
            // task is pending.
            if ( inDLCTask.Started ) return; // 일단 리엔트런시 문제는 해경한다.

            DownloadTask.Execute( inDLCTask.DLC.ListFileLocalPath, inDLCTask.DLC.ListFileWebPath, this.ListFileDownloaded );

            inDLCTask.Started = true;
        }

        //--------------------------------------------------------------------------------
        private void FinishDownload( bool inResult )
        {
            // Downloaded records the last result, including false after a network failure.
            DLCModule.DLCDownloadTask DLCTask = this.DownloadTaskList[ 0 ];

            DLCTask.DLC.Downloaded = inResult;

            this.DownloadTaskList.RemoveAt( 0 );

            // The task is dequeued before dispatch so that handlers can queue new loads safely.
            GameSystem.Dispatch( new DownloadCompleted { DLC = DLCTask.DLC, Result = inResult } );
        }

        //================================================================================
        public class DownloadCompleted : MessageBase
        {
            public bool Result;
            public DLC DLC;
        }

        //--------------------------------------------------------------------------------
        public class Downloading : MessageBase
        {
            public DLC DLC;

            // Index는 Zero-based이고 Count는 One-based이다.
            public int FileIndex;
            public int FileCount;
        }

        //--------------------------------------------------------------------------------
        private class DLCDownloadTask
        {
            public DLC DLC;
            public bool Started;
        }
    }
}

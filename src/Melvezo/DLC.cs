using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using BestHTTP;

namespace Melvezo
{
    /// <summary>
    /// A content pack stored under persistentDataPath/DLC/&lt;Name&gt; and mirrored at &lt;web
    /// base&gt;/DLC/&lt;Name&gt;, listed by List.txt.
    /// </summary>
    public class DLC
    {
        //================================================================================
        // Const
        //================================================================================
        public const string ListFileName = "List.txt";

        //================================================================================
        // Local Variables
        //================================================================================
        private string pvName;
        private string pvLocalBasePath;
        private string pvWebBasePath;
        private string pvListFileLocalPath;
        private string pvListFileWebPath;

        //================================================================================
        // Public Variables
        //================================================================================
        public List<string> FileList = new List<string>();
        public bool Loaded;
        public bool Downloaded;
        public int DownloadFileIndex;

        //================================================================================
        // Constructor
        //================================================================================
        public DLC( string inKey, string inWebBasePath )
        {
            // The key becomes a path segment for both the local and web locations.
            Name = inKey;

            Loaded = false;
            Downloaded = false;

            // Path.Combine is also used for the web path, so on platforms whose separator is a
            // backslash the URL would get one.
            LocalBasePath = Path.Combine( Application.persistentDataPath, "DLC/" + Name );
            WebBasePath   = Path.Combine( inWebBasePath, "DLC/" + Name );

            ListFileLocalPath = Path.Combine( LocalBasePath, ListFileName );
            ListFileWebPath   = Path.Combine( WebBasePath, ListFileName );
        }

        //================================================================================
        // Variable
        //================================================================================
        public string Name
        {
            get => pvName;
            private set => pvName = value;
        }

        public DateTime ListFileTime { get; private set; }

        public string LocalBasePath
        {
            get => pvLocalBasePath;
            private set => pvLocalBasePath = value;
        }

        public string WebBasePath
        {
            get => pvWebBasePath;
            private set => pvWebBasePath = value;
        }

        public string ListFileLocalPath
        {
            get => pvListFileLocalPath;
            private set => pvListFileLocalPath = value;
        }

        public string ListFileWebPath
        {
            get => pvListFileWebPath;
            private set => pvListFileWebPath = value;
        }

        //================================================================================
        // Function
        //================================================================================
        // Load는 ListFile을 메모리에 올리고 DownloadComplete 대상을 확인하기만 한다.
        // 따라서 List.txt 파일에 문제가 있거나 다운로드 되지 않은 것이 있으면 false를 반환한다.
        //
        public bool Load( bool inForce = false )
        {
            if ( inForce ) Loaded = false;

            // This skips all file checks while Loaded is set. Pass inForce to re-read the list.
            if ( Loaded ) return ( true );

            // The list is read before the existence check, so FileList reflects the disk even when
            // this returns false.
            if ( ReadListFile() == false ) return ( false );

            // 각파일이 존재하는지 확인한다.
            //
            for ( int i = 0; i < FileList.Count; i++ )
            {
                // A single missing file fails the load and leaves Loaded false.
                if ( File.Exists( GetFileLocalPath( i ) ) == false ) return ( false );
            }

            Loaded = true;
            // This is recorded only after a successful load.
            ListFileTime = File.GetLastWriteTimeUtc( ListFileLocalPath );
            return ( true );
        }

        //--------------------------------------------------------------------------------
        public string GetFileLocalPath( string inFile )
        {
            return ( Path.Combine( LocalBasePath, inFile ) );
        }

        public string GetFileLocalPath( int inIndex )
        {
            // The index must be within FileList. There is no bounds check here.
            return ( Path.Combine( LocalBasePath, FileList[ inIndex ] ) );
        }

        public string GetFileWebPath( int inIndex )
        {
            return ( Path.Combine( WebBasePath, FileList[ inIndex ] ) );
        }

        //--------------------------------------------------------------------------------
        public void Delete()
        {
            // This removes the whole pack folder, List.txt included.
            ResourcesEx.DeleteDirectory( LocalBasePath );
            Loaded = false; // ListFile제외 모두 삭제이므로 Loaded 를 false 로 한다.
        }

        //================================================================================
        // Local Functions
        //================================================================================
        // 간혹 실패하는 경우가 있다.
        //
        private bool ReadListFile()
        {
            // Clearing first means a missing list leaves FileList empty rather than stale.
            FileList.Clear();

            if ( File.Exists( ListFileLocalPath ) == false ) return ( false );

            using ( StreamReader SR = ResourcesEx.TextReaderFromHDD( ListFileLocalPath ) )

            // 자물쇠 생성, 파일명, CRC 정보 등은 여기선 다루지 않는다.
            //
            for ( ; ; )
            {
                string LineData = SR.ReadLine();
                // Reading stops at the first blank line or at the end of the file, so entries
                // after a blank line are ignored.
                if ( LineData.IsNullOrEmpty() ) break;
                string FileName = LineData.Trim();
                // Names that resolve outside the pack folder, such as ones containing "..", are
                // dropped.
                if ( IsInsideLocalBase( FileName ) == false ) continue;
                FileList.Add( FileName );
            }
            return ( true );
        }

        //--------------------------------------------------------------------------------
        private bool IsInsideLocalBase( string inFile )
        {
            // The trailing separator keeps a sibling such as "DLC/Pack2" from matching "DLC/Pack".
            string BasePath = Path.GetFullPath( LocalBasePath ).TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ) + Path.DirectorySeparatorChar;
            string FullPath = Path.GetFullPath( Path.Combine( LocalBasePath, inFile ) );
            return ( FullPath.StartsWith( BasePath, StringComparison.Ordinal ) );
        }
    }
}

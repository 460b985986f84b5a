/*
 * Draws the debug log and the watch values as two IMGUI windows that a key toggles. Update flips
 * EnableView on that key. OnGUI then opens each window only if its width and height are positive.
 * Each window function fits as many fixed-height label rows as its inner height allows. Log rows
 * stack upward from the bottom, with LatestLine(0) lowest. Watch rows run top-down in the
 * dictionary's enumeration order.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Melvezo
{
    /***************************************************/
	public class DebugSystemOnGUIView : MonoBehaviour
	{
        /// <summary>
        /// Extra top offset added to every watch row, on top of Padding.
        /// </summary>
        private const int TAB_SIZE = 10;
		/// <summary>
		/// Ids passed to GUI.Window; the two windows need distinct ids.
		/// </summary>
		private const int WINDOW_LOG = 1;
		private const int WINDOW_WATCH = 2;


        // 로그와 와치 창 윈도우의 위치 크기를 지정합니다. 기본값 사용
        public int LogWindowX = 0;
        public int LogWindowY = 0;
        public int LogWindowWidth = 200;
        public int LogWindowHeight = 100;

        public int WatchWindowX = 0;
        public int WatchWindowY = 0;
        /// <summary>
        /// A zero width or height keeps the watch window hidden, which is the default.
        /// </summary>
        public int WatchWindowWidth = 0;
        public int WatchWindowHeight = 0;

        public int LabelWidth = 80;
        public int LabelHeight = 20;
        public int Padding = 6;


        public bool EnableView = true;

        // 로그와 와치 창 숨기기/보기. 기본 / 키
        public KeyCode HideShowKey = KeyCode.Slash;





		/* MonoBehaviour 인터페이스 구현 */
        void Awake()
        {

        }


        void Start()
        {

        }


        void Update()
        {
            if (Input.GetKeyDown(HideShowKey))
            {
                // Toggles on each key press; OnGUI checks the flag every frame.
                EnableView = (EnableView == false);
            }
        }


		void LateUpdate()
		{

		}


		void FixedUpdate()
		{
		}


		void OnGUI()
		{
            if (!EnableView) return;

            // 설정된 경우에만 로그 창을 표시
            if (LogWindowWidth > 0 && LogWindowHeight > 0)
            {
                Rect LogWindowRect = new Rect(LogWindowX, LogWindowY, LogWindowWidth, LogWindowHeight);
                GUI.Window(WINDOW_LOG, LogWindowRect, LogWindow_Function, string.Empty);
            }

            // 설정된 경우에만 와치 창 표시
            if (WatchWindowWidth > 0 && WatchWindowHeight > 0)
            {
                Rect WatchWindowRect = new Rect(WatchWindowX, WatchWindowY, WatchWindowWidth, WatchWindowHeight);
                GUI.Window(WINDOW_WATCH, WatchWindowRect, WatchWindow_Function, string.Empty);
            }
        }


        void OnDestroy()
        {
        }





        /***************************************************/
        void LogWindow_Function(int id)
        {
            // With the defaults, (100 - 2*6) / 20 = 4 rows fit, since integer division drops the
            // remainder.
            int VisibleHeight = LogWindowHeight - Padding * 2;
            int VisibleCnt = VisibleHeight / LabelHeight;


            if (VisibleCnt <= 0)
                return;


            for (int i = 0; i < VisibleCnt && i < DebugSystem.Instance.LogCount; ++i)
            {
                string Log = DebugSystem.Instance.LatestLine(i);
                // The row y is counted up from the bottom: with the defaults, i=0 gives
                // 100-6-20=74 and i=3 gives 100-6-80=14.
                int LabelY = LogWindowHeight - Padding - LabelHeight * (i + 1);

                // 위치를 계산해 로그를 출력
                Rect LabelRect = new Rect(Padding, LabelY, LogWindowWidth - Padding * 2, LabelHeight);
                GUI.Label(LabelRect, Log);
            }
        }


        void WatchWindow_Function(int id)
        {
            int VisibleHeight = WatchWindowHeight - Padding * 2;
            // Uses the same row-count rule as the log window, but with the watch window's height.
            int VisibleCnt = VisibleHeight / LabelHeight;


            if (VisibleCnt <= 0)
                return;

            int Cnt = 0;
            foreach (KeyValuePair<string, string> Kvp in DebugSystem.Watches)
            {
                // With Padding 6 and TAB_SIZE 10, the first row sits at y=16 and each later row is
                // 20 lower.
                int LabelY = Padding + LabelHeight * Cnt + TAB_SIZE;

                // 키 출력
                Rect KeyRect = new Rect(Padding, LabelY, LabelWidth, LabelHeight);
                GUI.Label(KeyRect, Kvp.Key);

                // 값 출력
                int ValueX = Padding + LabelWidth + Padding;
                // The value column starts at 6+80+6=92; Max keeps a narrow window from giving a
                // negative label width.
                int ValueWidth = System.Math.Max(0, WatchWindowWidth - ValueX - Padding);
                Rect ValueRect = new Rect(ValueX, LabelY, ValueWidth, LabelHeight);
                GUI.Label(ValueRect, Kvp.Value);


                ++Cnt;


                // 주어진 높이에 수용 가능한 갯수 이상은 표시하지 않음
                if (Cnt == VisibleCnt)
                    break;
            }
        }
    }
}

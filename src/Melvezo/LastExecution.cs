using UnityEngine;

/************************************
* 모든 초기화가 끝나고 메인 루틴의 마지막에서 처리할 것들을 실행
*/
namespace Melvezo
{
    public class LastExecution : MonoBehaviour
    {
        public float AwakeTime = 0.0f;

        /// <summary>
        /// Logs the seconds since AwakeTime was stored. While AwakeTime is still 0, this equals the
        /// time since startup.
        /// </summary>
        private void Awake()
        {
            // 게임 엔진 시작시간
            float BootTime = Time.realtimeSinceStartup - AwakeTime;


            Debug.Log("LastExecution.Awake(): Entire AwakeTime: " + BootTime + "s Elapsed");
        }



        /* MonoBehaviour 인터페이스 구현 */
        void Update()
        {
            GameSystem.LastUpdate();
        }


        void LateUpdate()
        {
            GameSystem.LateUpdate();
        }
    }
}

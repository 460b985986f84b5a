using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Melvezo
{
    /************************************
	* 게임 어플리케이션의 최초 실행 단계, 
	* 각 씬 별로 처음 실행되는 유니티 빌트 인의 설정들에 영향을 미칩니다.
	*/
    public class InitialExecution : MonoBehaviour
    {
        /* 하위 클래스 */

        // 어웨이크 시켰다.
        public class Awaked : MessageBase
        {
        }

        // 스타트 시켰다. 
        public class Started : MessageBase
        {
        }

        // 파괴 시켰다. 파괴될 예정이다
        public class Destroying : MessageBase
        {
        }

        // 게임 창이 비활성화 되었다. 딱 비유하자면 바보같지만 일시정지 라고도 부를수 있겠다.
        public class Paused : MessageBase
        {
            /// <summary>
            /// Unity passes true when the app pauses and false when it resumes.
            /// </summary>
            public bool IsPaused = false;
        }

        // 게임창 포커스가 변화되었음
        public class Focused : MessageBase
        {
            public bool IsFocused = false;
        }

        // 종료 되었다.
        public class Quitting : MessageBase
        {
        }


        // 코루틴 전용 자식 게임 오브젝트를 하나 두고, 요청마다 그 위에 컴포넌트를 붙여 돌려줍니다.
        private GameObject CoroutineObject = null;

        private class CoroutineProcessor : MonoBehaviour
        {
        }

        public MonoBehaviour AllocateCoroutineProcessor()
        {
            if (CoroutineObject == null)
            {
                CoroutineObject = gameObject.CreateChild("Coroutines");
            }

            return CoroutineObject.AddComponent<CoroutineProcessor>();
        }

        /* MonoBehaviour 구현 */
        public virtual void Awake()
        {
            // Errors are logged and then rethrown, so Awaked is never dispatched after a failed
            // setup.
            try
            {
                // 순서 중요. 메인 게임오브젝트에 붙어서 실행해야 함
                InitializeExecution();

                // Runs before FirstAwake, so DebugSystem is already initialized when those
                // callbacks run.
                InitializeSystem();
                InitializeFirstAwake();

                InitializeModule();
            }
            catch (System.Exception e)
            {
                DebugSystem.Log(e.Message);
                DebugSystem.Log(e.StackTrace);

                throw;
            }

            // 모듈들도 돌아가는 통로에 제대로 등록이되었을것이므로 마지막에 이벤트를 날리자
            GameSystem.Dispatch(new Awaked(), null, null);
        }


        protected virtual void Start()
        {
            GameSystem.Dispatch(new Started(), null, null);
        }


        protected virtual void Update()
        {
            GameSystem.Update();
        }


        protected virtual void FixedUpdate()
        {
            GameSystem.FixedUpdate();
        }


        protected virtual void OnDestroy()
        {
            GameSystem.Dispatch(new Destroying(), null, null);
        }


        protected virtual void OnApplicationPause(bool IsPause)
        {
            GameSystem.Dispatch(new Paused() { IsPaused = IsPause }, null, null);
        }


        // 포커스 조절시 시점을 알림.
        protected virtual void OnApplicationFocus(bool IsFocus)
        {
            GameSystem.Dispatch(new Focused() { IsFocused = IsFocus }, null, null);
        }


        protected virtual void OnApplicationQuit()
        {
            GameSystem.Dispatch(new Quitting(), null, null);

            // Quitting is dispatched before modules are unregistered, so they still receive it.
            GameSystem.UnregisterAllModules();
        }









        /***************************************************/
		protected virtual void InitializeExecution()
		{
            // Set before any other startup step runs.
            GameSystem.coroutineProcessor = this;

            LastExecution Obj = GetComponent<LastExecution>();
            if (Obj == null)
            {
                UnityEngine.Debug.Log("InitialExecution.InitializeExecution(): There is No LastExecution");

                Obj = gameObject.AddComponent<LastExecution>();
            }

            // LastExecution measures boot time from this moment.
            Obj.AwakeTime = Time.realtimeSinceStartup;
		}


		protected virtual void InitializeSystem()
		{
            DebugSystem.Initialize(200);


            // Unity log capture is installed only outside the editor.
            if (!Application.isEditor)
                DebugSystem.InstallUnityLogHandler();
		}


        protected virtual void InitializeFirstAwake()
        {
            // FirstAwake 기능이 있는 모든 스크립트를 찾은 다음 우선순위에 따라 정렬, 수행
            Object[] Objs = FindObjectsOfType(typeof(MonoBehaviour));
            List<IFirstAwake> Targets = EnumerableExtMethod.Castable<IFirstAwake>(Objs).ToList();


            // Ascending order, so a lower FirstAwakePriority runs first. List.Sort is unstable, so
            // equal priorities run in no fixed order.
            Targets.Sort((IFirstAwake A, IFirstAwake B) => { return A.FirstAwakePriority - B.FirstAwakePriority; });


            foreach (IFirstAwake Target in Targets)
            {
                Target.FirstAwake();
            }
        }


		protected virtual void InitializeModule()
		{

		}
	}
}

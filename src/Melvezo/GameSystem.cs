using UnityEngine;
using System;
using System.Collections.Generic;

namespace Melvezo
{
	// 게임 코어
	public class GameSystem
	{
		// 모듈 정보
		private class ModuleInfo
		{
			public IModule module;
			public int priority;
			public bool unregistered;
		}


		// 레이트 업데이트 모듈 정보
		private class LateUpdateModuleInfo
		{
			public ILateUpdate lateUpdateModule;
			public int priority;
			public bool unregistered;
		}


		// 코루틴 처리기
		public static InitialExecution coroutineProcessor;

		// 설정
		public static Config config = new Config();
		
		// 동기 메시지 큐
		public static SyncMessageQueue syncMessageQueue = new SyncMessageQueue();
		
		// 디스패처
		public static Dispatcher dispatcher = new Dispatcher();
		
		// 지연 메시지 큐
		public static DelayedMessageQueue delayedMessageQueue = new DelayedMessageQueue();


		// 모든 모듈의 타입 테이블
		public static TypeRegister typeRegister = new TypeRegister();
		
		
		// 모듈 리스트
		private static List<ModuleInfo> moduleList = new List<ModuleInfo>();
		
		// 레이트 업데이트 모듈 리스트
		private static List<LateUpdateModuleInfo> lateUpdateModuleList = new List<LateUpdateModuleInfo>();


		// 변경됨?
		private static bool changed;


		// 초기화
		public static bool Initialize() {
			return true;
		}
		

		// 씬 컨피그를 읽어들인다.
		public static bool LoadSceneConfig() {
			SceneConfigFile[] sceneConfigFiles = UnityEngine.Object.FindObjectsOfType(typeof(SceneConfigFile)) as SceneConfigFile[];
			// False when no SceneConfigFile exists in the scene; the config is left untouched.
			if(sceneConfigFiles.Length == 0) {
				return false;
			}


			for(int i = 0; i < sceneConfigFiles.Length; i++) {
				SceneConfigFile sceneConfigFile = sceneConfigFiles[i];
				for(int j = 0; j < sceneConfigFile.dataList.Count; j++) {
					SceneConfigFile.KeyValue keyValue = sceneConfigFile.dataList[j];
					config.Add(keyValue.key, keyValue.value);
				}
			}

			return true;
		}


		// XML 컨피그를 읽어들인다.
		public static bool LoadXMLConfig(string url) {
			string text = null;
			if(ResourcesEx.Exists(url))  {
				text = ResourcesEx.LoadText(url);
			}

			
			if(text != null) {
				XMLConfig xmlConfig = new XMLConfig();
				xmlConfig.Parse(text);
				// Merges over existing entries; the true flag is passed to MergeTo.
				xmlConfig.MergeTo(config, true);
				return true;
			}

			Debug.LogError("GameSystem.Initialize(): Can't find the config: " + url);
			return false;
		}
		

		// 모듈을 삽입한다.
		public static void RegisterModule(IModule module, ModulePriority priority = ModulePriority.Default) {
			RegisterModule(module, (int)priority);
		}


		// 모듈을 삽입한다.
		public static void RegisterModule(IModule module, int priority) {
			// typeRegister에 등록
			typeRegister.Register(module, null);
            
			AddModule(module, priority);
			AddLateUpdateModule(module);

			// Injection runs after the module is in the list, so it can see itself and earlier
			// modules through typeRegister.
			typeRegister.Inject(module);
            SceneInjector.Inject(module);

			dispatcher.RegisterMethods(module);
			// OnRegistered runs last, once injection and message handlers are ready.
			module.OnRegistered();

            // Tells a running update loop that the list changed so it re-finds its position.
            changed = true;
        }


		// 모듈을 제거한다.
		public static bool UnregisterModule(IModule module) {
			IModule m = module;
			// Returning false for an unknown module makes a second unregister of the same module a
			// no-op, including a module already flagged but not yet purged.
			int index = moduleList.FindIndex((ModuleInfo i) => { return i.module == m && !i.unregistered; });
			if(index == -1) {
				return false;
			}

			changed = true;

			// The module is notified while its handlers and injections are still in place, and
			// these are torn down in reverse of RegisterModule's order.
			module.OnUnregistering();
            dispatcher.UnregisterMethods(module);
            SceneInjector.Uninject(module);
			typeRegister.Uninject(module);

			RemoveLateUpdateModule(module);
			RemoveModule(module);

			typeRegister.Unregister(module, null);
				return true;
		}


		// 모든 모듈을 제거한다.
		public static void UnregisterAllModules() {
			// Iterates backward, from highest priority down, so the reverse order of registration
			// priority is kept.
			for(int i = moduleList.Count - 1; 0 <= i; i--) {
				UnregisterModule(moduleList[i].module);
			}
		}



		// 모듈 획득
		// 반환값
		//	획득된 모듈, 없으면 null.
		public static TModule FindModule<TModule>() where TModule : class, IModule {
			// TModule에 대입 가능한 타입의 모듈을 찾는다.
			for(int i = 0; i < moduleList.Count; i++) {
				ModuleInfo info = moduleList[i];
				// First match in priority order wins; flagged but unpurged modules are skipped.
				if(info.unregistered) {
					continue;
				}
				TModule m = info.module as TModule;
				if(m != null) {
					return m;
				}
			}

			return null;
		}

		
		// 모듈을 반드시 얻어와야한다. 얻지 못하면 에러.
		public static TModule RequireModule<TModule>() where TModule : class, IModule {
			TModule m = FindModule<TModule>();
			if(m == null) {
				// Only logs; callers still receive null.
				Debug.LogError("GameSystem.RequieModule(): Fail to Acquire: " + typeof(TModule).Name);
			}

			return m;
		}



		// 인젝션
		public static void RegisterObject(object o) {
			typeRegister.Inject(o);
			SceneInjector.Inject(o);
			dispatcher.RegisterMethods(o);
		}


		// 언인젝션
		public static bool UnregisterObject(object o) {
			dispatcher.UnregisterMethods(o);
			SceneInjector.Uninject(o);
			typeRegister.Uninject(o);
			return true;
		}


		// 디스패치
		public static bool Dispatch(MessageBase message, object sender = null, object target = null) {
			return dispatcher.Dispatch(message, sender, target);
		}


		// 지정 시간 후 디스패치
		// 인수
		//	time		: 시간
		//	message	: 메시지
		//	sender	: 발신자
		//	target	: 수신자
		public static void ReserveDispatch(float time, MessageBase message, object sender = null, object target = null) {
			delayedMessageQueue.Enqueue(time, message, sender, target);
		}
		

		// 업데이트
		public static void Update() {
			// 동기 메시지 큐를 처리한다.
			syncMessageQueue.DispatchAll();

			// 지연 메시지 큐를 처리한다.
			delayedMessageQueue.Dispatch();

			
			// 모듈 업데이트
			changed = false;
			bool removeUnregisteredModules = false;
			for(int i = 0; i < moduleList.Count; i++) {
				ModuleInfo module = moduleList[i];
				// Modules unregistered earlier this frame stay in the list as tombstones until
				// RemoveUnregisteredModules, so indices stay stable during iteration.
				if(module.unregistered) {
					continue;
				}

				module.module.Update();

				if(changed) {
					// Update() may have registered or unregistered modules, shifting the list;
					// re-locate the current module so the loop resumes right after it instead of
					// skipping or repeating one.
					i = moduleList.FindIndex((ModuleInfo m) => { return m.module == module.module; });
					changed = false;
					removeUnregisteredModules = true;
				}
			}

			// Actual removal is deferred to after the loop; removing inside it would shift indices
			// under the running loop.
			if(removeUnregisteredModules) {
				RemoveUnregisteredModules();
			}
		}
		

		// 물리 업데이트
		public static void FixedUpdate() {
			changed = false;
			bool removeUnregisteredModules = false;
			for(int i = 0; i < moduleList.Count; i++) {
				ModuleInfo module = moduleList[i];
				if(module.unregistered) {
					continue;
				}

				module.module.FixedUpdate();

				if(changed) {
					i = moduleList.FindIndex((ModuleInfo m) => { return m.module == module.module; });
					changed = false;
					removeUnregisteredModules = true;
				}
			}

			if(removeUnregisteredModules) {
				RemoveUnregisteredModules();
			}
		}



		// 모듈 마무리
		public static void LastUpdate() {
			changed = false;
			bool removeUnregisteredModules = false;
			// Runs in reverse priority order, so modules that updated first finish last.
			for(int i = moduleList.Count - 1; 0 <= i; i--) {
				ModuleInfo module = moduleList[i];
				if(module.unregistered) {
					continue;
				}

				module.module.LastUpdate();

				if(changed) {
					i = moduleList.FindIndex((ModuleInfo m) => { return m.module == module.module; });
					changed = false;
					removeUnregisteredModules = true;
				}
			}

			if(removeUnregisteredModules) {
				RemoveUnregisteredModules();
			}
		}


		// 레이트 업데이트
		public static void LateUpdate() {
			changed = false;
			bool removeUnregisteredModules = false;
			for(int i = 0; i < lateUpdateModuleList.Count; i++) {
				LateUpdateModuleInfo module = lateUpdateModuleList[i];
				if(module.unregistered) {
					continue;
				}

				module.lateUpdateModule.LateUpdate();

				if(changed) {
					i = lateUpdateModuleList.FindIndex((LateUpdateModuleInfo m) => { return m.lateUpdateModule == module.lateUpdateModule; });
					changed = false;
					removeUnregisteredModules = true;
				}
			}

			if(removeUnregisteredModules) {
				RemoveUnregisteredModules();
			}
		}


		// 코루틴 처리기를 할당 받는다.
		public static MonoBehaviour AllocateCoroutineProcessor() {
			// Null until a coroutine processor has been assigned.
			if(coroutineProcessor == null) {
				return null;
			}

			return coroutineProcessor.AllocateCoroutineProcessor();
		}


		// 모듈을 추가한다.
		private static void AddModule(IModule module, int priority) {
			int p = priority;
			ModuleInfo info = new ModuleInfo();
			info.module = module;
			info.priority = p;
			// Inserts before the first entry with a strictly higher priority, so equal priorities
			// keep registration order; e.g. list [1000,2000], new 1000 lands between them.
			moduleList.InsertOrAdd(info, (ModuleInfo i) => { return i.priority > p; });
		}
		
		
		// 레이트 업데이트 모듈을 추가한다.
		private static void AddLateUpdateModule(object m) {
			// ILateUpdate가 아니면 그냥 무시
			ILateUpdate lateUpdateModule = m as ILateUpdate;
			if(lateUpdateModule == null) {
				return;
			}


			LateUpdateModuleInfo info = new LateUpdateModuleInfo();
			info.lateUpdateModule = lateUpdateModule;
			info.priority = lateUpdateModule.priority;
			// Same ordering rule as AddModule, but keyed on the module's own priority property
			// rather than the registration argument.
			lateUpdateModuleList.InsertOrAdd(info, (LateUpdateModuleInfo i) => { return i.priority > info.priority; });
		}


		// 모듈을 제거한다.
		private static void RemoveModule(IModule module) {
			IModule m = module;
			ModuleInfo info = moduleList.Find((ModuleInfo i) => { return i.module == m; });
			// Only marks the entry; the list shrinks later in RemoveUnregisteredModules, so a
			// module unregistered outside any update loop stays listed until some loop sets
			// removeUnregisteredModules.
			info.unregistered = true;
		}
		
		
		// 레이트 업데이트 모듈을 제거한다.
		private static void RemoveLateUpdateModule(object m) {
			object o = m;
			ILateUpdate lateUpdateModule = m as ILateUpdate;
			if(lateUpdateModule == null) {
				return;
			}


			LateUpdateModuleInfo info = lateUpdateModuleList.Find((LateUpdateModuleInfo i) => { return i.lateUpdateModule == o; });
			info.unregistered = true;
		}


		// 제거된 모듈들을 정리한다.
		private static void RemoveUnregisteredModules() {
			moduleList.RemoveAll((ModuleInfo module) => { return module.unregistered; });
			lateUpdateModuleList.RemoveAll((LateUpdateModuleInfo module) => { return module.unregistered; });
		}
	}
}

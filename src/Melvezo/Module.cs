using UnityEngine;

namespace Melvezo
{
	// 모듈 인터페이스: GameSystem이 등록 순서(우선순위)대로 호출한다.
	public interface IModule
	{
		void Update();
		void FixedUpdate();
		void LastUpdate();
		void OnRegistered();
		void OnUnregistering();
	}


	// 모듈 우선순위: 낮은 값이 먼저 업데이트된다.
	public enum ModulePriority
	{
		Default = 3000,
	}


	// LateUpdate를 받는 모듈
	public interface ILateUpdate
	{
		int priority { get; }
		void LateUpdate();
	}


	// InitialExecution.Awake에서 모듈 등록 전에 한 번 호출된다.
	public interface IFirstAwake
	{
		int FirstAwakePriority { get; }
		void FirstAwake();
	}


	// 모듈 기본 클래스: 주입과 핸들러 등록은 GameSystem이 한다.
	public class Module : IModule
	{
		public Module() {
		}

		public virtual void Update() {
		}

		public virtual void FixedUpdate() {
		}

		public virtual void LastUpdate() {
		}

		public virtual void OnRegistered() {
		}

		public virtual void OnUnregistering() {
		}

		protected bool Dispatch(MessageBase message, object sender = null, object target = null) {
			return GameSystem.Dispatch(message, sender, target);
		}
	}
}

/*
 * Runs a state machine in which each state enum value owns a Dispatcher. ConstructFSM uses
 * reflection to bind methods tagged with FSMHandlerAttribute to their state's dispatcher and
 * registers the FSM on the global GameSystem channels named by FSMInputAttribute. Lifecycle
 * messages and external messages go only to the current state's dispatcher. The required order is
 * ConstructFSM, StartFSM, any switches, EndFSM, then DeconstructFSM, and FSMModule calls them in
 * that order when it is registered and unregistered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Melvezo
{
	public abstract class FSM
	{
		// BASE MESSAGES
		public class Initialized : MessageBase {}	// Dispatched At Initialize Time (FIRST!)
		public class Entered : MessageBase {}		// Dispatched Upon Entering
		public class Updating : MessageBase {}		// Dispatched Every Update
		public class Leaving : MessageBase {}		// Dispatched Upon Leaving
		public class CleaningUp : MessageBase {}		// Dispatched At Deinitialize Time (LAST!)

		/// <summary>
		/// Null stands in as the key whenever no state is given: handlers whose attribute has no
		/// state, and dispatches made while the current state is null.
		/// </summary>
		enum State { Null, }

		/// <summary>
		/// Keys are boxed enums, and Enum equality checks the type, so two enum types with equal
		/// numeric values get separate dispatchers.
		/// </summary>
		private Dictionary<System.Enum, Dispatcher> m_stateDispatcherTable = new Dictionary<System.Enum, Dispatcher>();

		private System.Enum m_currentState;
		public abstract System.Enum InitialState { get; }
		public System.Enum CurrentState
		{
			get { return m_currentState; }
			// Assigning the state goes through SwitchTo, so Leaving and Entered both fire.
			protected set { SwitchTo(value); }
		}

		/// <summary>
		/// True only while a transition is running. The guards that read it log an error and then
		/// carry on.
		/// </summary>
		private bool m_isAwake = false;

		private System.Enum m_prevState;
		public System.Enum PrevState
		{
			get { return m_prevState; }
			protected set { m_prevState = value; }
		}

		protected FSM()
		{
		}
		
		public void ConstructFSM()
		{
			RegisterFSMInput();
			RegisterFSMHandler();
		}
		public void DeconstructFSM()
		{
			UnregisterFSMHandler();
			UnregisterFSMInput();
		}

		public void StartFSM()
		{
			if (m_isAwake)
			{
				Debug.LogError("FSM.StartFSM(): Something WRONG");
			}
			m_isAwake = true;

			// On the first start the current state is still null, so Initialized reaches the
			// State.Null dispatcher, while Entered below reaches the initial state's dispatcher.
			Dispatch(new Initialized());

			m_currentState = this.InitialState;
			Dispatch(new Entered());

			m_isAwake = false;
		}
		public void EndFSM()
		{
			if (m_isAwake)
			{
				Debug.LogError("FSM.EndFSM(): PROHIBITED while State Switching");
			}
			m_isAwake = true;

			m_prevState = m_currentState;
			// The state is cleared before CleaningUp, so CleaningUp goes to the State.Null
			// dispatcher, and the last state gets no Leaving.
			m_currentState = null;

			Dispatch(new CleaningUp());

			m_isAwake = false;
		}

		public void PrepareState(System.Enum state)
		{
			// Dictionary.Add throws if the state already has a dispatcher, including one
			// RegisterFSMHandler created for a tagged handler.
			this.m_stateDispatcherTable.Add(state, new Dispatcher());
		}
		public void PrepareType<T>()
			where T : MessageBase
		{
			// Only dispatchers that exist at the time of this call are prepared.
			foreach (var item in this.m_stateDispatcherTable)
			{
				Dispatcher dispatcher = item.Value;
				dispatcher.PrepareType<T>();
			}
		}

		protected void Dispatch(MessageBase message)
		{	// 자기 자신의 Handler는 Message 외부 Dispatch
			Dispatcher dispatcher = m_stateDispatcherTable.GetOrDefault(m_currentState ?? State.Null);
			if (dispatcher != null)
			{
				dispatcher.Dispatch(message, null, null);
			}
		}

		protected void SwitchTo(System.Enum nextState)
		{
			if (m_isAwake)
			{
				Debug.LogError("FSM.SwitchTo(): PROHIBITED while State Switching");
			}
			// A null target returns before Leaving fires, leaving the current and previous states
			// unchanged.
			if (nextState == null)
			{
				Debug.LogError("FSM.SwitchTo(): nextState == null");
				return;
			}
			m_isAwake = true;
			Debug.Log(GetType().Name + ": " + m_currentState + " -> " + nextState);

			// For example, going from A to B fires Leaving on A's dispatcher, sets PrevState to A
			// and the current state to B, then fires Entered on B's dispatcher. Switching to the
			// same state fires both as well.
			Dispatch(new Leaving());

			m_prevState = m_currentState;
			m_currentState = nextState;

			Dispatch(new Entered());

			m_isAwake = false;
		}

		private bool DispatchOutterMessage(MessageBase message)
		{	// 메시지가 실행되는 곳은 항상 Current State
			// Unlike Dispatch, this has no State.Null fallback, so State.Null handlers never see
			// external messages.
			Dispatcher dispatcher = m_stateDispatcherTable.GetOrDefault(m_currentState);
			// A state that handles the message consumes it, so the handlers after the FSM's input skip it.
			return dispatcher != null && dispatcher.Dispatch(message, message.First, message.Second);
		}

		private void RegisterFSMInput()
		{
			FSM obj = this;
			System.Type classType = obj.GetType();
			var func = System.Delegate.CreateDelegate(typeof(System.Func<MessageBase, bool>), this, "DispatchOutterMessage");

			// Inheritance is off, so FSMInputAttribute on a base class registers nothing.
			FSMInputAttribute[] attributes = classType.GetCustomAttributes(typeof(FSMInputAttribute), false) as FSMInputAttribute[];
			foreach (var attribute in attributes)
			{
				if (attribute.isDerived == false)
				{
					Debug.LogError("FSM.RegisterFSMInput(): FSMInputAttribute.MessageType is invalid: "
						+ classType.Name);
					continue;
				}

				if (GameSystem.dispatcher.Register(attribute.channel
					, (System.Func<MessageBase, bool>)func
					, attribute.priority) == false)
				{
					Debug.LogError("FSM.RegisterFSMInput(): Failed To Register: "
						+ classType.Name);
					continue;
				}
			}
		}
		private void UnregisterFSMInput()
		{
			FSM obj = this;
			System.Type classType = obj.GetType();
			// A newly created delegate over the same target and method compares equal to the one
			// that was registered.
			var func = System.Delegate.CreateDelegate(typeof(System.Func<MessageBase, bool>), this, "DispatchOutterMessage");

			FSMInputAttribute[] attributes = classType.GetCustomAttributes(typeof(FSMInputAttribute), false) as FSMInputAttribute[];
			foreach (var attribute in attributes)
			{
				if (attribute.isDerived == false) continue;
				GameSystem.dispatcher.Unregister(attribute.channel
					, (System.Func<MessageBase, bool>)func
					, attribute.priority);
			}
		}

		private void RegisterFSMHandler()
		{	// [FSMHandler(State.Null)]
			FSM obj = this;
			System.Type classType = obj.GetType();
			// These flags return the most-derived type's private methods but not private methods
			// declared in base classes.
			System.Reflection.MethodInfo[] methodInfos = classType.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			foreach (var methodInfo in methodInfos)
			{
				FSMHandlerAttribute attrib = methodInfo.GetAttribute<FSMHandlerAttribute>(false);
				if (attrib == null) continue;

				System.Reflection.ParameterInfo[] paramInfos = methodInfo.GetParameters();
				if (paramInfos.Length != 1)
				{	// 오직 하나의 Parameter
					Debug.LogError("FSM.RegisterFSMHandler(): Signature Invalid: " + classType.Name + "." + methodInfo.Name);
					continue;
				}

				System.Type paramType = paramInfos[0].ParameterType;
				object methodDelegate = CreateHandler(obj, methodInfo, paramType);
				if (methodDelegate == null)
				{
					Debug.LogError("FSM.RegisterFSMHandler(): Signature Invalid: " + classType.Name + "." + methodInfo.Name);
					continue;
				}

				// Dispatchers are created on first use for each state named by a handler.
				Dispatcher dispatcher = m_stateDispatcherTable.GetOrDefault(attrib.state ?? State.Null);
				if (dispatcher == null)
				{
					dispatcher = new Dispatcher();
					this.m_stateDispatcherTable.Add(attrib.state ?? State.Null, dispatcher);
				}
				

				if (dispatcher.Register(paramType, methodDelegate) == false)
				{
					Debug.LogError("FSM.RegisterFSMHandler(): Register Fail: " + classType.Name + "." + methodInfo.Name);
					continue;
				}
				
			}
		}
		/// <summary>
		/// A bool return binds as Func of the parameter type and anything else binds as Action.
		/// Binding failures return null instead of throwing, so a handler returning int becomes
		/// null and is logged as an invalid signature.
		/// </summary>
		private object CreateHandler(object target, System.Reflection.MethodInfo methodInfo, System.Type paramType)
		{
			if (methodInfo.ReturnType == typeof(bool))
			{
				System.Type delegateType = typeof(System.Func<,>).MakeGenericType(paramType, methodInfo.ReturnType);
				return System.Delegate.CreateDelegate(delegateType, target, methodInfo, false);
			}

			System.Type delegateType2 = typeof(System.Action<>).MakeGenericType(paramType);
			return System.Delegate.CreateDelegate(delegateType2, target, methodInfo, false);
		}
		/// <summary>
		/// Rebuilds the same delegates to unregister them. Dispatchers stay in the table
		/// afterwards.
		/// </summary>
		private void UnregisterFSMHandler()
		{
			FSM obj = this;
			System.Type classType = obj.GetType();

			System.Reflection.MethodInfo[] methodInfos = classType.GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
			foreach (var methodInfo in methodInfos)
			{
				FSMHandlerAttribute attrib = methodInfo.GetAttribute<FSMHandlerAttribute>(false);
				if (attrib == null) continue;

				System.Reflection.ParameterInfo[] paramInfos = methodInfo.GetParameters();
				if (paramInfos.Length != 1)
				{
					continue;
				}

				System.Type paramType = paramInfos[0].ParameterType;
				object handler = CreateHandler(obj, methodInfo, paramType);
				if (handler == null)
				{
					continue;
				}

				Dispatcher dispatcher = m_stateDispatcherTable.GetOrDefault(attrib.state ?? State.Null);
				if (dispatcher == null)
				{
					continue;
				}

				dispatcher.Unregister(paramType, handler);
			}
		}
	}

	public abstract class FSMModule : FSM, IModule
	{	// FSM
		/// <summary>
		/// While IsUpdate is true, each update sends one reused Updating instance to the current
		/// state's dispatcher.
		/// </summary>
		void IModule.Update()
		{
			if (IsUpdate)
			{
				Dispatch(m_updating);
			}
		}
		void IModule.FixedUpdate() {}
		void IModule.LastUpdate() {}

		private bool m_isUpdate = true;
		private FSM.Updating m_updating = new FSM.Updating();

		protected bool IsUpdate
		{
			get { return m_isUpdate; }
			set { m_isUpdate = value; }
		}

		protected FSMModule()
		{
		}

		/// <summary>
		/// Handlers and inputs must be registered before StartFSM so that Initialized and Entered
		/// find their handlers.
		/// </summary>
		public virtual void OnRegistered()
		{
			ConstructFSM();
			StartFSM();
		}
		public virtual void OnUnregistering()
		{
			EndFSM();
			DeconstructFSM();
		}
	}
}

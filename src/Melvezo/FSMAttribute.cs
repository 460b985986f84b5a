using System;

namespace Melvezo
{
	// [FSMHandler(State.X)]: 해당 상태의 Dispatcher에 등록되는 핸들러. 상태가 없으면 Null 상태.
	[AttributeUsage(AttributeTargets.Method)]
	public class FSMHandlerAttribute : Attribute
	{
		private object stateObj;

		public FSMHandlerAttribute(object state = null) {
			stateObj = state;
		}

		public Enum state { get { return stateObj as Enum; } }
	}


	// [FSMInput(typeof(Message))]: 전역 메시지를 현재 상태의 Dispatcher로 넘긴다.
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class FSMInputAttribute : Attribute
	{
		public Type channel;
		public int priority;

		public FSMInputAttribute(Type channel, HandlerPriority priority = HandlerPriority.Normal) {
			this.channel = channel;
			this.priority = (int)priority;
		}

		public bool isDerived { get { return channel != null && channel.IsSubclassOf(typeof(MessageBase)); } }
	}
}

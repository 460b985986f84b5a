using System;
using System.Collections.Generic;

namespace Melvezo.StateMachine
{
    // 상태 기본 클래스: M은 상태를 쓰는 Context 타입
    public class StateBase<M>
    {
        public M Context { get; set; }
    }

    // 상태 기계: 상태 객체는 타입마다 하나씩 만들어 재사용한다.
    public abstract class ContextBase<TState, TContext>
        where TState : StateBase<TContext>
        where TContext : ContextBase<TState, TContext>
    {
        private Dictionary<Type, TState> states = new Dictionary<Type, TState>();
        private TState currentState;

        protected abstract TState FirstState { get; }

        // The first state is taken on first use.
        public TState CurrentState
        {
            get
            {
                if (currentState == null) currentState = FirstState;
                return currentState;
            }
        }

        public T GetState<T>() where T : TState, new()
        {
            TState state;
            if (!states.TryGetValue(typeof(T), out state))
            {
                state = new T();
                state.Context = (TContext)this;
                states.Add(typeof(T), state);
            }
            return (T)state;
        }

        public void SwitchTo<T>() where T : TState, new()
        {
            currentState = GetState<T>();
        }
    }

    // 샘플 상태 기계의 입력
    public interface ISampleInput
    {
        void Walk();
        void Stop();
        void Hit();
    }
}

namespace Melvezo.StateMachine
{
    //샘플 상태 : 상태는 상태머신 종류(Context) ISampleInput을 상속해야 하고
    // StateBase<M>를 상속해야 한다. M은 상태를 사용할 Context 타입이다.
    public class SampleState : StateBase<Sample>, ISampleInput
    {
        public SampleState() { }
        //상태가 처리할 입력 : 지원하지 않는 입력은 구현부를 비워두어도 된다.
        public virtual void Walk()
        {
        }

        public virtual void Stop()
        {
        }
        
        public virtual void Hit()
        {
        }
    }

    //걷는 상태
    public class Sample_Walk : SampleState
    {
        public Sample_Walk() { }
        public override void Walk()
        {
        }

        public override void Stop()
        {
            //이 메서드를 실행하면 Sample_Run 상태로 상태전환이 일어난다.
            this.Context.SwitchTo<Sample_Run>();
        }
    }

    //뛰는 상태
    public class Sample_Run : SampleState
    {
        public Sample_Run() { }

        public override void Walk()
        {
        }

        public override void Stop()
        {
            // Stop in the running state switches back to walking, so repeated Stop calls alternate
            // between the two states.
            this.Context.SwitchTo<Sample_Walk>();
        }
    }

    //상태 기계
    public class Sample : ContextBase<SampleState, Sample>, ISampleInput
    {
        public Sample() { }

        //첫 시작 상태: Sample_Walk
        protected override SampleState FirstState
        {
            get 
            {
                // GetState supplies the state object for the type; Sample_Walk is the state the
                // machine starts in.
                return this.GetState<Sample_Walk>();
            }
        }
        
        public void Walk()
        {
            //ContextBase가 상속하는 ISampleInput에 정의된 입력 메서드
            //ContextBase의 CurrentState는 TState를 반환한다.
            this.CurrentState.Walk();
        }

        public void Stop()
        {
            this.CurrentState.Stop();
        }
        
        public void Hit()
        {
            this.CurrentState.Hit();
        }
    }
}

// Stand-in for the in-house BrataTra finite state machine: IFsm, FsmState and Fsm.
using System;

namespace BrataTra
{
    public interface IFsm<T> where T : class
    {
        T Owner { get; }
        FsmState<T> CurrentState { get; }
        void Start<TState>() where TState : FsmState<T>;
    }

    public abstract class FsmState<T> where T : class
    {
        public virtual void OnEnter(IFsm<T> fsm) { }

        protected void ChangeState<TState>(IFsm<T> fsm) where TState : FsmState<T> => ((Fsm<T>)fsm).Enter(typeof(TState));
    }

    public sealed class Fsm<T> : IFsm<T> where T : class
    {
        readonly FsmState<T>[] states;
        bool destroyed;

        internal Fsm(string name, T owner, FsmState<T>[] states)
        {
            if (states == null || states.Length == 0) throw new ArgumentException("FSM '" + name + "' has no states.");
            foreach (var s in states)
                if (s == null || Array.FindAll(states, o => o?.GetType() == s.GetType()).Length > 1)
                    throw new ArgumentException("FSM '" + name + "' has a null or repeated state.");
            Name = name;
            Owner = owner;
            this.states = states;
        }

        public string Name { get; }
        public T Owner { get; }
        public FsmState<T> CurrentState { get; private set; }

        public void Start<TState>() where TState : FsmState<T>
        {
            if (CurrentState != null) throw new InvalidOperationException("FSM '" + Name + "' is already running.");
            Enter(typeof(TState));
        }

        // Runs the state's OnEnter at once, also when called from inside another OnEnter; does nothing once destroyed.
        internal void Enter(Type type)
        {
            if (destroyed) return;
            var state = Array.Find(states, s => s.GetType() == type)
                ?? throw new InvalidOperationException("FSM '" + Name + "' has no state " + type.Name + ".");
            CurrentState = state;
            state.OnEnter(this);
        }

        internal void Shutdown()
        {
            destroyed = true;
            CurrentState = null;
        }
    }
}

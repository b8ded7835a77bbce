// Stand-in for the in-house JYCommon state-machine manager: creates and destroys named state machines.
using System;
using System.Collections.Generic;
using BrataTra;
using UnityEngine;

namespace JYCommon
{
    public class FsmManager : MonoBehaviour
    {
        readonly Dictionary<(Type, string), object> fsms = new Dictionary<(Type, string), object>();

        public IFsm<T> CreateFsm<T>(string name, T owner, params FsmState<T>[] states) where T : class
        {
            var key = (typeof(T), name ?? "");
            if (fsms.ContainsKey(key)) throw new InvalidOperationException("FSM '" + name + "' already exists.");
            var fsm = new Fsm<T>(key.Item2, owner, states);
            fsms.Add(key, fsm);
            return fsm;
        }

        public void DestroyFsm<T>(IFsm<T> fsm) where T : class
        {
            if (fsm is Fsm<T> f && fsms.Remove((typeof(T), f.Name))) f.Shutdown();
        }
    }
}

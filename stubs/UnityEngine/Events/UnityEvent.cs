// Stand-in for Unity: UnityEvents. Invoke calls the persistent calls (set in data files: a target object, a method,
// an optional argument).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_calls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return m_calls.Count;
        }

        // A persistent call passes its own argument when it has one, else the event's arguments.
        internal void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_calls.ToArray())
            {
                // Unity also skips calls whose call state is Off; calls in this stub have no call
                // state.
                if (Object.IsNull(call.target) || string.IsNullOrEmpty(call.method))
                    continue;
                MethodInfo target = null;
                object[] pass = null;
                foreach (MethodInfo m in call.target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (m.Name != call.method)
                        continue;
                    ParameterInfo[] ps = m.GetParameters();
                    // Unity picks the method by the argument type stored with the call. Here the
                    // first public one-parameter method of that name gets the text, parsed to that
                    // parameter's type.
                    if (!string.IsNullOrEmpty(call.argument) && ps.Length == 1)
                    {
                        target = m;
                        pass = new object[] { Serializer.ParseValue(call.argument, ps[0].ParameterType) };
                        break;
                    }
                    if (string.IsNullOrEmpty(call.argument) && ps.Length == args.Length)
                    {
                        target = m;
                        pass = args;
                        break;
                    }
                    if (ps.Length == 0 && target == null)
                    {
                        target = m;
                        pass = new object[0];
                    }
                }
                if (target == null)
                {
                    Debug.LogError("UnityEvent method missing: " + call.target.GetType().Name + "." + call.method);
                    continue;
                }
                try
                {
                    target.Invoke(call.target, pass);
                }
                catch (TargetInvocationException exception)
                {
                    Debug.LogException(exception.InnerException ?? exception);
                }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent(new object[0]);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
        }
    }
}

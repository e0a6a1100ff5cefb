// Stand-in for Unity's MonoBehaviour, coroutines and yield instructions (the frame loop is in Player.cs).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal bool m_enableCalled;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (m_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Lifecycle.Coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Lifecycle.Coroutines)
                if (co.m_owner == this && co.m_root == routine) co.m_done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_owner == this) routine.m_done = true;
        }

        // Calls the named method (of any access) after the delay, driven by the frame loop.
        public void Invoke(string methodName, float time)
        {
            Lifecycle.Invokes.Add(new Lifecycle.PendingInvoke { target = this, method = methodName, time = Time.time + time });
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_done ? 1f : 0f; } }
    }

    // A running coroutine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        object m_wait;
        float m_resumeAt;
        int m_yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal bool WaitsForEndOfFrame { get { return m_wait is WaitForEndOfFrame; } }

        internal bool Ready(bool endOfFrame)
        {
            if (m_done) return false;
            if (m_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (m_wait is WaitForSeconds) return Time.time + Lifecycle.TimeEpsilon >= m_resumeAt;
            if (m_wait is Coroutine co) return co.m_done;
            if (m_wait is AsyncOperation op) return op.isDone;
            if (m_wait is WWW www) return www.isDone;
            return m_yieldFrame < Time.frameCount;
        }

        internal void Advance()
        {
            while (!m_done && m_stack.Count > 0)
            {
                IEnumerator e = m_stack.Peek();
                bool moved;
                try
                {
                    moved = e.MoveNext();
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                    m_done = true;
                    return;
                }
                if (!moved)
                {
                    m_stack.Pop();
                    continue;
                }
                object current = e.Current;
                if (current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_wait = current;
                m_yieldFrame = Time.frameCount;
                if (current is WaitForSeconds ws) m_resumeAt = Time.time + ws.m_seconds;
                return;
            }
            m_done = true;
        }
    }
}

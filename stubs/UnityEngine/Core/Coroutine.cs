// Stand-in for Unity's coroutines and yield instructions, stepped by the stand-in player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        // A coroutine that yields this instruction waits while it is pending (other stand-ins override it).
        internal virtual bool Pending => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// In this stub a yield of this resumes after the next frame's Update, like a yield of null,
    /// while Unity resumes it right after the physics step that follows FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> s_All = new();

        readonly MonoBehaviour m_Owner;
        readonly IEnumerator m_Routine;
        readonly Stack<IEnumerator> m_Stack = new();
        object m_Wait;
        int m_YieldFrame;
        float m_Until;
        internal bool m_Done;

        Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; m_Stack.Push(routine); }

        internal override bool Pending => !m_Done;

        // Runs the routine up to its first yield at once, as Unity does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            s_All.Add(co);
            co.Advance();
            return co;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_All)
                if (ReferenceEquals(co.m_Owner, owner) && (routine == null || ReferenceEquals(co.m_Routine, routine))) co.m_Done = true;
        }

        void Advance()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_Done = true; return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) m_Done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_YieldFrame = Time.frameCount;
                if (y is WaitForSeconds ws) m_Until = Time.time + ws.m_Seconds;
                return;
            }
        }

        bool Ready(bool endOfFrame)
        {
            if (m_Wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= m_YieldFrame) return false;
            if (m_Wait is WaitForSeconds) return Time.time >= m_Until;
            return m_Wait is not YieldInstruction yi || !yi.Pending;
        }

        // One pass of the loop: after Update (endOfFrame false) or after LateUpdate (endOfFrame true).
        internal static void Tick(bool endOfFrame)
        {
            foreach (var co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                var owner = co.m_Owner;
                if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy) { co.m_Done = true; continue; }
                if (co.Ready(endOfFrame)) co.Advance();
            }
            s_All.RemoveAll(c => c.m_Done);
        }
    }
}

// Stand-in for UnityEngine.AsyncOperation and ResourceRequest: work queued now and completed at the start of the next loop frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal static readonly List<(AsyncOperation op, Action work)> s_Pending = new();
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public bool allowSceneActivation { get; set; } = true;

        /// <summary>Handlers added after completion are called at once, as in Unity.</summary>
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value?.Invoke(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }

        internal override bool Pending => !isDone;

        internal void Complete()
        {
            if (isDone) return;
            isDone = true;
            progress = 1f;
            var handlers = m_Completed;
            m_Completed = null;
            try { handlers?.Invoke(this); } catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>An operation that is already done (for stand-ins whose work is immediate).</summary>
        internal static AsyncOperation Completed() { var op = new AsyncOperation(); op.Complete(); return op; }

        /// <summary>Runs the work at the start of the next frame, then completes the operation (if any).</summary>
        internal static void Schedule(AsyncOperation op, Action work) => s_Pending.Add((op, work));

        internal static void RunPending()
        {
            var batch = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var (op, work) in batch)
            {
                if (op != null && !op.allowSceneActivation) { op.progress = 0.9f; s_Pending.Add((op, work)); continue; }
                try { work(); } catch (Exception e) { Debug.LogException(e); }
                op?.Complete();
            }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

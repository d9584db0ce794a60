// Stand-in for the Unity engine (UnityEngine.AsyncOperation / ResourceRequest): an operation that completes over frames.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_Done;
        float m_Progress;
        Action<AsyncOperation> m_Completed;

        public AsyncOperation() { allowSceneActivation = true; }

        /// Stand-ins that poll something (a request, a thread) override this; it is asked whenever isDone is read.
        internal virtual bool PollDone() { return false; }

        public bool isDone
        {
            get
            {
                if (!m_Done && PollDone()) MarkDone();
                return m_Done;
            }
        }

        public float progress
        {
            get { return isDone ? 1f : m_Progress; }
            internal set { m_Progress = value; }
        }

        public int priority { get; set; }
        public bool allowSceneActivation { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) { if (value != null) value(this); return; }
                lock (this) m_Completed += value;
            }
            remove { lock (this) m_Completed -= value; }
        }

        /// Marks the operation finished (from any thread) and raises completed once, on the frame loop's thread.
        internal void MarkDone()
        {
            lock (this)
            {
                if (m_Done) return;
                m_Progress = 1f;
                m_Done = true;
            }
            if (EngineLoop.IsMainThread) RaiseCompleted();
            else EngineLoop.Post(RaiseCompleted);
        }

        void RaiseCompleted()
        {
            Action<AsyncOperation> h;
            lock (this)
            {
                h = m_Completed;
                m_Completed = null;
            }
            if (h == null) return;
            try { h(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }
}

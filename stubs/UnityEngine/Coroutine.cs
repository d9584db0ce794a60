// Stand-in for the Unity engine (UnityEngine.Coroutine): a running coroutine, stepped by the frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds a routine's stack of nested enumerators and what it waits for.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Routine, Operation }

        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Wait m_Wait;
        internal int m_WaitFrame;
        internal float m_WaitTime;
        internal Coroutine m_WaitRoutine;
        internal AsyncOperation m_WaitOperation;
        internal List<Coroutine> m_Waiters;

        internal Coroutine() { }
    }
}

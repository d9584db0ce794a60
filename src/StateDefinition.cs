/*
 * Pairs an integer state id with a factory that creates the coroutine to run for that state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

    public class StateDefinition
    {
        public StateDefinition(int state, Func<IEnumerator> coroutine)
        {
            State = state;
            Coroutine = coroutine;
        }

        public int State { get; set; }

        public Func<IEnumerator> Coroutine { get; set; }
    }

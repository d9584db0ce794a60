// Stand-in for the Unity engine's EventTrigger (UnityEngine.EventSystems): the pointer events it gets call what the
// scene editor set on it, each a method without arguments on a target object (a persistent call; the host sets them).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3 }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        [Serializable]
        public class Call
        {
            public EventTriggerType eventID;
            public Object target;
            public string methodName;
        }

        public List<Call> calls = new List<Call>();

        void Invoke(EventTriggerType id)
        {
            foreach (var call in calls.ToArray())
                if (call.eventID == id && call.target != null)
                {
                    try { call.target.GetType().GetMethod(call.methodName, Type.EmptyTypes).Invoke(call.target, null); }
                    catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                }
        }

        public void OnPointerEnter(PointerEventData eventData) { Invoke(EventTriggerType.PointerEnter); }
        public void OnPointerExit(PointerEventData eventData) { Invoke(EventTriggerType.PointerExit); }
        public void OnPointerDown(PointerEventData eventData) { Invoke(EventTriggerType.PointerDown); }
        public void OnPointerUp(PointerEventData eventData) { Invoke(EventTriggerType.PointerUp); }
    }
}

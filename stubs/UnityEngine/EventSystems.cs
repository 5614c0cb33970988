// Stand-in for Unity's EventSystems and UnityEvent: EventTrigger entries invoked by the host's
// pointer, which goes to the first active object up the parent chain with an enabled EventTrigger.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> call) { listeners.Add(call); }
        public void Invoke(T arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerClick = 4 }

    public class BaseEventData { }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        /// <summary>Not Unity's: delivers a pointer event as the event system would.</summary>
        public static EventTrigger Dispatch(GameObject target, EventTriggerType type, BaseEventData data)
        {
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                EventTrigger found = null;
                foreach (var et in t.gameObject.GetComponents<EventTrigger>())
                {
                    if (!et.enabled || !t.gameObject.activeInHierarchy) continue;
                    found = found ?? et;
                    foreach (var e in et.triggers.ToArray())
                        if (e.eventID == type)
                        {
                            try { e.callback.Invoke(data); }
                            catch (Exception ex) { StandIn.Engine.LogException(ex); }
                        }
                }
                if (found != null) return found;
            }
            return null;
        }
    }
}

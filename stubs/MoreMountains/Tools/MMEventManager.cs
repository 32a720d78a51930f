// Stand-in for MoreMountains Tools' event system (MMEventManager, MMEventListener, MMGameEvent): struct events that
// reach every listener registered for their type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public interface MMEventListenerBase { }

    public interface MMEventListener<T> : MMEventListenerBase
    {
        void OnMMEvent(T eventType);
    }

    public static class MMEventManager
    {
        static readonly Dictionary<Type, List<MMEventListenerBase>> subscribers = new Dictionary<Type, List<MMEventListenerBase>>();

        static MMEventManager() => EngineLoop.ResetHooks.Add(subscribers.Clear);

        public static void AddListener<MMEvent>(MMEventListener<MMEvent> listener) where MMEvent : struct
        {
            if (listener == null) return;
            if (!subscribers.TryGetValue(typeof(MMEvent), out var list))
                subscribers[typeof(MMEvent)] = list = new List<MMEventListenerBase>();
            if (!list.Contains(listener)) list.Add(listener);
        }

        public static void RemoveListener<MMEvent>(MMEventListener<MMEvent> listener) where MMEvent : struct
        {
            if (listener != null && subscribers.TryGetValue(typeof(MMEvent), out var list)) list.Remove(listener);
        }

        public static void TriggerEvent<MMEvent>(MMEvent newEvent) where MMEvent : struct
        {
            if (!subscribers.TryGetValue(typeof(MMEvent), out var list) || list.Count == 0) return;
            // A listener may start or stop listening while the event is handed out: work on a snapshot,
            // and skip the ones that stopped in the meantime.
            foreach (var listener in list.ToArray())
                if (list.Contains(listener)) ((MMEventListener<MMEvent>)listener).OnMMEvent(newEvent);
        }
    }

    public static class EventRegister
    {
        public static void MMEventStartListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct =>
            MMEventManager.AddListener(caller);

        public static void MMEventStopListening<EventType>(this MMEventListener<EventType> caller) where EventType : struct =>
            MMEventManager.RemoveListener(caller);
    }

    public struct MMGameEvent
    {
        public string EventName;

        public MMGameEvent(string newName)
        {
            EventName = newName;
        }

        public static void Trigger(string newName) => MMEventManager.TriggerEvent(new MMGameEvent(newName));
    }
}

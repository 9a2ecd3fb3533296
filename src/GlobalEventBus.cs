/*
 * Maps event names to multicast handler delegates so code can publish and listen by string name;
 * typed subscriptions are wrapped in untyped adapters, recorded per event and callback so they can
 * be removed later. All map access goes through one lock, while handlers run outside it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Глобальная шина событий (тонкая обёртка поверх словаря action subscriptions).
/// Используй GlobalEventBus.Invoke(eventName, payload) чтобы инициировать EventManager.
/// Можно also подписаться code-side: GlobalEventBus.Subscribe("Door.Opened", payload => ...)
/// </summary>
public static class GlobalEventBus
{
    static readonly Dictionary<string, Action<object>> s_events = new Dictionary<string, Action<object>>(StringComparer.Ordinal);
    static readonly Dictionary<(string, Delegate), List<Action<object>>> s_wrapperMap = new Dictionary<(string, Delegate), List<Action<object>>>();
    static readonly object s_lock = new object();

    public static void Subscribe(string eventName, Action<object> handler)
    {
        if (string.IsNullOrEmpty(eventName) || handler == null) return;
        lock (s_lock)
        {
            // A missing name leaves handlers null, and null plus a handler yields that handler
            // alone.
            s_events.TryGetValue(eventName, out var handlers);
            handlers += handler;
            s_events[eventName] = handlers;
        }
    }

    public static void Unsubscribe(string eventName, Action<object> handler)
    {
        if (string.IsNullOrEmpty(eventName) || handler == null) return;
        lock (s_lock)
        {
            if (!s_events.TryGetValue(eventName, out var handlers)) return;
            // Removes the last occurrence of the handler; once no handlers remain, the name is
            // dropped from the map.
            handlers -= handler;
            if (handlers == null) s_events.Remove(eventName);
            else s_events[eventName] = handlers;
        }
    }

    public static void Invoke(string eventName, object payload = null)
    {
        if (string.IsNullOrEmpty(eventName)) return;
        Action<object> handlers = null;
        lock (s_lock) s_events.TryGetValue(eventName, out handlers);
        // The delegate read under the lock is called outside it, so subscriptions made by a
        // handler apply from the next Invoke; if one handler throws, the exception is logged and
        // the handlers after it in the chain do not run.
        try { handlers?.Invoke(payload); }
        catch (Exception ex) { Debug.LogException(ex); }
    }

    // удобные typed обёртки
    public static void Subscribe<T>(string eventName, Action<T> callback)
    {
        if (string.IsNullOrEmpty(eventName) || callback == null) return;
        lock (s_lock)
        {
            Action<object> wrapper = obj =>
            {
                // A null payload reaches the callback only when T is a reference or nullable type;
                // payloads of another type are dropped, so a Subscribe<int> callback ignores
                // Invoke(name, "5").
                if (obj is T t) callback(t);
                else if (obj == null && default(T) == null) callback((T)obj);
            };
            // Wrappers are kept per event and callback, one for each subscription.
            if (!s_wrapperMap.TryGetValue((eventName, callback), out var wrappers))
                s_wrapperMap[(eventName, callback)] = wrappers = new List<Action<object>>();
            wrappers.Add(wrapper);
            Subscribe(eventName, wrapper);
        }
    }

    public static void Unsubscribe<T>(string eventName, Action<T> callback)
    {
        if (string.IsNullOrEmpty(eventName) || callback == null) return;
        lock (s_lock)
        {
            if (s_wrapperMap.TryGetValue((eventName, callback), out var wrappers))
            {
                // Removes the most recently added wrapper for this pair, so two identical
                // subscriptions need two unsubscribes.
                Unsubscribe(eventName, wrappers[wrappers.Count - 1]);
                wrappers.RemoveAt(wrappers.Count - 1);
                if (wrappers.Count == 0) s_wrapperMap.Remove((eventName, callback));
            }
        }
    }

    public static void Clear()
    {
        lock (s_lock)
        {
            s_events.Clear();
            s_wrapperMap.Clear();
        }
    }
}

/*
 * Routes events keyed by values of E to registered delegates, which are stored per event in a
 * persistent table or a one-time table. Broadcast calls the persistent listeners first, then the
 * one-time ones, and drops each one-time listener after it runs. Every add and remove goes through
 * a private helper that finds or creates the per-event list and rejects a delegate whose type
 * differs from the list's first entry. When recordTarget is on, the helper also records the pair
 * under the delegate's UnityEngine.Object target. OnTargetDestroy uses those records to remove
 * what one object registered, and Clear empties all three tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// 事件渠道，用于发送全局事件
/// </summary>
public class EventCenter<E>
{
   #region 字段
    /// <summary>
    /// Off by default. Only listeners added while it is true are recorded for OnTargetDestroy, and
    /// removal updates those records only while it is true. Delegates whose Target is null or not a
    /// UnityEngine.Object are never recorded.
    /// </summary>
    public bool recordTarget;

   /// <summary>
   /// 事件委托的存储结构
   /// </summary>
    private Dictionary<E, List<Delegate>> eventTable = new Dictionary<E, List<Delegate>>();

    /// <summary>
    /// 事件（只会发生一次）委托的存储结构
    /// </summary>
    private Dictionary<E, List<Delegate>> eventOnceTable = new Dictionary<E, List<Delegate>>();

    /// <summary>
    /// 事件目标对象的存储结构
    /// </summary>
    private Dictionary<object, List<EventAndDelegate>> targetTable = new Dictionary<object, List<EventAndDelegate>>();

    /// <summary>
    /// Pairs an event with one registered delegate, so OnTargetDestroy knows which event's list
    /// each of a target's delegates sits in.
    /// </summary>
    private struct EventAndDelegate
    {
        public E eventType;
        public Delegate callback;

        public EventAndDelegate(E eventType, Delegate callback)
        {
            this.eventType = eventType;
            this.callback = callback;
        }
    }
    #endregion

    #region 接口
    /// <summary>
    /// 添加事件监听之前的操作
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    private List<Delegate> OnListenerAdding(E eventType, Delegate callBack)
    {
        // Finds or creates the persistent list for eventType and returns it for the caller to add
        // to; the delegate itself is not added here.
        List<Delegate> list;

        if (!eventTable.TryGetValue(eventType, out list))
        {
            list = new List<Delegate>();
            eventTable.Add(eventType, list);
        }

        // Every delegate in one event's list must share the concrete delegate type of the first
        // entry. For example, once a CallBack<int> is added for an event, adding a
        // CallBack<string> or a plain CallBack for it throws. An empty list accepts any type.
        Delegate listenDelegate = list.Count > 0 ? list[0] : null;
        if (listenDelegate != null && listenDelegate.GetType() != callBack.GetType())
        {
            throw new Exception(string.Format("尝试为事件{0}添加不同类型的委托，当前事件所对应的委托是{1}，要添加的委托类型为{2}", eventType, listenDelegate.GetType(), callBack.GetType()));
        }

        // The target record is written before the caller adds the delegate, but only after the
        // type check has passed, so a rejected delegate leaves no record.
        if (recordTarget && callBack.Target is Object)
        {
            List<EventAndDelegate> targetRecords;
            if (!targetTable.TryGetValue(callBack.Target, out targetRecords))
            {
                targetRecords = new List<EventAndDelegate>();
                targetTable.Add(callBack.Target, targetRecords);
            }
            targetRecords.Add(new EventAndDelegate(eventType, callBack));
        }

        return list;
    }

    /// <summary>
    /// 移除事件监听之前的操作
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    private List<Delegate> OnListenerRemoving(E eventType, Delegate callBack)
    {
        // Returns null when eventType has no list, and the RemoveListener overloads turn that into
        // a no-op through the null-conditional call. A type mismatch with the list's first entry
        // throws before anything is removed.
        List<Delegate> list = null;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate listenDelegate = list.Count > 0 ? list[0] : null;
            if (listenDelegate != null && listenDelegate.GetType() != callBack.GetType())
            {
                throw new Exception(string.Format("移除监听错误：尝试为事件{0}移除不同类型的委托，当前委托类型为{1}，要移除的委托类型为{2}", eventType, listenDelegate.GetType(), callBack.GetType()));
            }
        }
        // This runs even when the event has no list, so a matching target record is still dropped.
        if (recordTarget && callBack.Target is Object)
        {
            List<EventAndDelegate> targetRecords;
            if (targetTable.TryGetValue(callBack.Target, out targetRecords))
            {
                for (int i = 0; i < targetRecords.Count; i++)
                {
                    // One record of this handler under this event goes, as one listener does;
                    // records under other events stay for OnTargetDestroy.
                    if (targetRecords[i].callback == callBack && EqualityComparer<E>.Default.Equals(targetRecords[i].eventType, eventType))
                    {
                        targetRecords.RemoveAt(i);
                        break;
                    }
                }
                // Targets with no records left are removed, so targetTable keeps no keys for
                // objects with nothing registered.
                if (targetRecords.Count == 0)
                {
                    targetTable.Remove(callBack.Target);
                }
            }
        }

        return list;
    }

    /// <summary>
    /// 移除事件监听之后的操作
    /// </summary>
    /// <param name="eventType">事件类型</param>
    private void OnListenerRemoved(E eventType)
    {
        // Drops an emptied list so eventTable holds no keys without listeners. OnListenerAdding
        // recreates the list on the next add, and the type check then starts over; e.g. removing
        // the only CallBack<int> for an event lets a CallBack<string> be added next.
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list) && list.Count == 0)
        {
            eventTable.Remove(eventType);
        }
    }

    #region AddListener
    public void AddListener(E eventType, CallBack callBack)
    {
        // Appends, so listeners run in registration order. The same delegate may be added more
        // than once and then runs once per entry.
        OnListenerAdding(eventType, callBack).Add(callBack);
    }
    /// <summary>
    /// 前插入法订阅事件
    /// </summary>
    /// <param name="eventType"></param>
    /// <param name="callBack"></param>
    public void InsertListener(E eventType, CallBack callBack)
    {
        // Putting it at index 0 makes it run before every listener already on the event, though a
        // later InsertListener goes ahead of it in turn.
        OnListenerAdding(eventType, callBack).Insert(0, callBack);
    }

    public void AddListener<T>(E eventType, CallBack<T> callBack)
    {
        OnListenerAdding(eventType, callBack).Add(callBack);
    }

    public void AddListener<T, X>(E eventType, CallBack<T, X> callBack)
    {
        OnListenerAdding(eventType, callBack).Add(callBack);
    }

    public void AddListener<T, X, Y>(E eventType, CallBack<T, X, Y> callBack)
    {
        OnListenerAdding(eventType, callBack).Add(callBack);
    }

    public void AddListener<T, X, Y, Z>(E eventType, CallBack<T, X, Y, Z> callBack)
    {
        OnListenerAdding(eventType, callBack).Add(callBack);
    }

    public void AddListener<T, X, Y, Z, W>(E eventType, CallBack<T, X, Y, Z, W> callBack)
    {
        OnListenerAdding(eventType, callBack).Add(callBack);
    }

    public void AddListener<T, X, Y, Z, W, U>(E eventType, CallBack<T, X, Y, Z, W, U> callBack)
    {
        OnListenerAdding(eventType, callBack).Add(callBack);
    }
    #endregion

    #region RemoveListener
    public void RemoveListener(E eventType, CallBack callBack)
    {
        // List.Remove takes out only the first entry equal to callBack (same method and target),
        // so a delegate added twice needs two removals. OnListenerRemoved must come after this so
        // it sees the shortened list.
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }

    public void RemoveListener<T>(E eventType, CallBack<T> callBack)
    {
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }

    public void RemoveListener<T, X>(E eventType, CallBack<T, X> callBack)
    {
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }

    public void RemoveListener<T, X, Y>(E eventType, CallBack<T, X, Y> callBack)
    {
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }

    public void RemoveListener<T, X, Y, Z>(E eventType, CallBack<T, X, Y, Z> callBack)
    {
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }

    public void RemoveListener<T, X, Y, Z, W>(E eventType, CallBack<T, X, Y, Z, W> callBack)
    {
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }

    public void RemoveListener<T, X, Y, Z, W, U>(E eventType, CallBack<T, X, Y, Z, W, U> callBack)
    {
        OnListenerRemoving(eventType, callBack)?.Remove(callBack);
        OnListenerRemoved(eventType);
    }
    #endregion

    /// <summary>
    /// 添加只有一次的事件监听之前的操作
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    private List<Delegate> OnListenerOnceAdding(E eventType, Delegate callBack)
    {
        // The type check here compares only against the one-time list, so an event's one-time and
        // persistent listeners are checked separately.
        List<Delegate> list = null;

        if (!eventOnceTable.TryGetValue(eventType, out list))
        {
            list = new List<Delegate>();
            eventOnceTable.Add(eventType, list);
        }

        Delegate listenDelegate = list.Count > 0 ? list[0] : null;
        if (listenDelegate != null && listenDelegate.GetType() != callBack.GetType())
        {
            throw new Exception(string.Format("尝试为事件{0}添加不同类型的委托，当前事件所对应的委托是{1}，要添加的委托类型为{2}", eventType, listenDelegate.GetType(), callBack.GetType()));
        }

        // One-time listeners are recorded by target too, so OnTargetDestroy removes them as well.
        if (recordTarget && callBack.Target is Object)
        {
            if (!targetTable.ContainsKey(callBack.Target))
            {
                targetTable.Add(callBack.Target, new List<EventAndDelegate>());
            }
            targetTable[callBack.Target].Add(new EventAndDelegate(eventType, callBack));
        }

        // As with OnListenerAdding, the caller appends the delegate to the returned list.
        return list;
    }

    #region AddListenerOnce
    /// <summary>
    /// 添加只有一次的事件监听
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    public void AddListenerOnce(E eventType, CallBack callBack)
    {
        // Within this class, only Broadcast, OnTargetDestroy or Clear take a one-time listener out
        // again.
        OnListenerOnceAdding(eventType, callBack).Add(callBack);
    }

    /// <summary>
    /// 添加只有一次的事件监听
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    public void AddListenerOnce<T>(E eventType, CallBack<T> callBack)
    {
        OnListenerOnceAdding(eventType, callBack).Add(callBack);
    }

    /// <summary>
    /// 添加只有一次的事件监听
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    public void AddListenerOnce<T, X>(E eventType, CallBack<T, X> callBack)
    {
        OnListenerOnceAdding(eventType, callBack).Add(callBack);
    }

    /// <summary>
    /// 添加只有一次的事件监听
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    public void AddListenerOnce<T, X, Y>(E eventType, CallBack<T, X, Y> callBack)
    {
        OnListenerOnceAdding(eventType, callBack).Add(callBack);
    }

    /// <summary>
    /// 添加只有一次的事件监听
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    public void AddListenerOnce<T, X, Y, Z>(E eventType, CallBack<T, X, Y, Z> callBack)
    {
        OnListenerOnceAdding(eventType, callBack).Add(callBack);
    }

    /// <summary>
    /// 添加只有一次的事件监听
    /// </summary>
    /// <param name="eventType">事件类型</param>
    /// <param name="callBack">回调委托</param>
    public void AddListenerOnce<T, X, Y, Z, W>(E eventType, CallBack<T, X, Y, Z, W> callBack)
    {
        OnListenerOnceAdding(eventType, callBack).Add(callBack);
    }

    #endregion

    #region Broadcast
    /// <summary>
    /// 广播事件
    /// </summary>
    /// <param name="eventType">事件类型对象</param>
    public void Broadcast(E eventType)
    {
        List<Delegate> list;

        // The listeners are copied first, so handlers added during the broadcast do not run in
        // this pass, and ones a handler removes are skipped without moving the rest.
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                // Example: with listeners [h1, h2, h3], if h1 removes h2, the copy still holds h2
                // but list no longer contains it, so h2 is skipped and h3 runs. If h1 adds h4
                // instead, h4 is outside the copy and first runs on the next broadcast.
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                // A stored delegate of another type throws, e.g. a CallBack<int> broadcast here
                // with no argument. Listeners later in the copy and all one-time listeners then do
                // not run for this broadcast.
                CallBack temp = listeners[i] as CallBack;              
                if (temp != null)
                {
                    temp();
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
        // One-time listeners run only after every persistent listener for the event.
        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            // Walking from the last index down runs one-time listeners in reverse registration
            // order, e.g. [o1, o2] calls o2 then o1. A one-time listener added by a handler during
            // this loop is appended above the current index, so it waits for the next broadcast.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack temp = list[i] as CallBack;
               
                if (temp != null)
                {
                    temp();
                    // Removal comes after the call, so a handler that throws stays registered. The
                    // emptied list itself stays in eventOnceTable.
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }

    public void Broadcast<T>(E eventType, T arg)
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                // T is inferred from the call's argument, e.g. Broadcast(TestEventType.B, 1) makes
                // T int and matches a CallBack<int>. Listeners of any other type throw, as in the
                // parameterless overload.
                CallBack<T> temp = listeners[i] as CallBack<T>;
                if (temp != null)
                {
                    temp(arg);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }

        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack<T> temp = list[i] as CallBack<T>;
                if (temp != null)
                {
                    temp(arg);
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }

    /// <summary>
    /// Same steps as Broadcast&lt;T&gt;, with both arguments passed to each listener in the same
    /// order.
    /// </summary>
    public void Broadcast<T, X>(E eventType, T arg1, X arg2)
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                CallBack<T, X> temp = listeners[i] as CallBack<T, X>;
                if (temp != null)
                {
                    temp(arg1, arg2);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }

        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack<T, X> temp = list[i] as CallBack<T, X>;
                if (temp != null)
                {
                    temp(arg1, arg2);
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }

    /// <summary>
    /// Three-argument form of the same copy-then-one-time sequence.
    /// </summary>
    public void Broadcast<T, X, Y>(E eventType, T arg1, X arg2, Y arg3)
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                CallBack<T, X, Y> temp = listeners[i] as CallBack<T, X, Y>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }

        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack<T, X, Y> temp = list[i] as CallBack<T, X, Y>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3);
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }

    public void Broadcast<T, X, Y, Z>(E eventType, T arg1, X arg2, Y arg3, Z arg4)
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                CallBack<T, X, Y, Z> temp = listeners[i] as CallBack<T, X, Y, Z>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3, arg4);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }

        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack<T, X, Y, Z> temp = list[i] as CallBack<T, X, Y, Z>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3, arg4);
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }

    public void Broadcast<T, X, Y, Z, W>(E eventType, T arg1, X arg2, Y arg3, Z arg4, W arg5)
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                CallBack<T, X, Y, Z, W> temp = listeners[i] as CallBack<T, X, Y, Z, W>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3, arg4, arg5);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }

        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack<T, X, Y, Z, W> temp = list[i] as CallBack<T, X, Y, Z, W>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3, arg4, arg5);
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }

    /// <summary>
    /// Six arguments is the widest broadcast, matching the widest AddListener and RemoveListener
    /// overloads.
    /// </summary>
    public void Broadcast<T, X, Y, Z, W, U>(E eventType, T arg1, X arg2, Y arg3, Z arg4, W arg5, U arg6)
    {
        List<Delegate> list;
        if (eventTable.TryGetValue(eventType, out list))
        {
            Delegate[] listeners = list.ToArray();
            for (int i = 0; i < listeners.Length; i++)
            {
                if (!list.Contains(listeners[i]))
                {
                    continue;
                }
                CallBack<T, X, Y, Z, W, U> temp = listeners[i] as CallBack<T, X, Y, Z, W, U>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3, arg4, arg5, arg6);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }

        if (eventOnceTable.TryGetValue(eventType, out list))
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                CallBack<T, X, Y, Z, W, U> temp = list[i] as CallBack<T, X, Y, Z, W, U>;
                if (temp != null)
                {
                    temp(arg1, arg2, arg3, arg4, arg5, arg6);
                    list.Remove(temp);
                }
                else
                {
                    throw new Exception(string.Format("广播事件错误：事件{0}对应委托具有不同的类型", eventType));
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// 清空事件监听字典
    /// </summary>
    public void Clear()
    {
        // Drops every listener and target record at once, without going through the removal
        // helpers. The next add starts each event's type check afresh.
        eventTable.Clear();
        eventOnceTable.Clear();
        targetTable.Clear();
    }

    /// <summary>
    /// 移除与目标对象相关的所有事件
    /// </summary>
    /// <param name="target">目标对象</param>
    public void OnTargetDestroy(object target)
    {
        // Removes, from both tables, each delegate the target registered while recordTarget was
        // on; an unknown target is ignored. A delegate added more than once has one record per
        // add, so every copy goes.
        List<EventAndDelegate> list;
        if (targetTable.TryGetValue(target, out list))
        {
            foreach (var item in list)
            {
                List<Delegate> eventListeners;
                if (eventTable.TryGetValue(item.eventType, out eventListeners))
                {
                    // IndexOf and RemoveAt take out only the first equal entry, one per record.
                    // The emptied list is left in eventTable, where Broadcast simply finds nothing
                    // to call.
                    int index = eventListeners.IndexOf(item.callback);
                    if (index >= 0)
                    {
                        eventListeners.RemoveAt(index);
                    }
                }
                // The same record is also tried against the one-time table, since the record does
                // not say which table the delegate went into.
                if (eventOnceTable.TryGetValue(item.eventType, out eventListeners))
                {
                    eventListeners.Remove(item.callback);
                }
            }
            // The target's records are dropped here, so a second OnTargetDestroy for it does
            // nothing.
            targetTable.Remove(target);
        }
    }
    #endregion

    #region Utility
    public void Log()
    {

    }
    #endregion
}

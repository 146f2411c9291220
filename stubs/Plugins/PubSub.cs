// Stands in for the PubSub package (Hub): publish/subscribe by message type. A handler gets every message
// published whose type is, or derives from, the type it subscribed to; subscribers are held weakly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PubSub
{
    public class Hub
    {
        public static Hub Default { get; } = new Hub();

        class Handler
        {
            public WeakReference Subscriber;
            public Type Type;
            public Delegate Action;
            public Action<object> Invoke;
        }

        readonly object gate = new object();
        readonly List<Handler> handlers = new List<Handler>();

        public Hub Subscribe<T>(object subscriber, Action<T> handler)
        {
            lock (gate)
            {
                handlers.Add(new Handler { Subscriber = new WeakReference(subscriber), Type = typeof(T), Action = handler, Invoke = o => handler((T)o) });
            }
            return this;
        }

        public void Publish<T>(T data = default(T))
        {
            var type = data == null ? typeof(T) : data.GetType();
            List<Handler> targets;
            lock (gate)
            {
                handlers.RemoveAll(h => !h.Subscriber.IsAlive);
                targets = handlers.Where(h => h.Type.IsAssignableFrom(type)).ToList();
            }
            foreach (var h in targets)
            {
                h.Invoke(data);
            }
        }

        public void Unsubscribe<T>(object subscriber, Action<T> handler = null)
        {
            lock (gate)
            {
                handlers.RemoveAll(h => !h.Subscriber.IsAlive
                    || (h.Subscriber.Target == subscriber && h.Type == typeof(T) && (handler == null || h.Action.Equals(handler))));
            }
        }
    }
}

// Stand-in for the host CMS's Sitecore.Events.Event: handlers by event name (filled by ConfigReader), raised with parameters.
using System;
using System.Collections.Generic;

namespace Sitecore.Events
{
    public static class Event
    {
        private static readonly Dictionary<string, List<EventHandler>> Handlers = new Dictionary<string, List<EventHandler>>(StringComparer.OrdinalIgnoreCase);

        public static void Subscribe(string eventName, EventHandler handler)
        {
            lock (Handlers)
            {
                List<EventHandler> handlers;
                if (!Handlers.TryGetValue(eventName, out handlers))
                {
                    Handlers[eventName] = handlers = new List<EventHandler>();
                }

                handlers.Add(handler);
            }
        }

        public static void RaiseEvent(string eventName, params object[] parameters)
        {
            List<EventHandler> handlers;
            lock (Handlers)
            {
                handlers = Handlers.TryGetValue(eventName, out handlers) ? new List<EventHandler>(handlers) : new List<EventHandler>();
            }

            var args = new SitecoreEventArgs(eventName, parameters);
            foreach (var handler in handlers)
            {
                handler(null, args);
            }
        }

        public static object ExtractParameter(EventArgs args, int index)
        {
            var eventArgs = args as SitecoreEventArgs;
            return eventArgs == null || index >= eventArgs.Parameters.Length ? null : eventArgs.Parameters[index];
        }
    }

    public class SitecoreEventArgs : EventArgs
    {
        public SitecoreEventArgs(string eventName, object[] parameters)
        {
            this.EventName = eventName;
            this.Parameters = parameters;
        }

        public string EventName { get; private set; }

        public object[] Parameters { get; private set; }
    }
}

// Stands in for the uniSWF Flash-UI renderer: events and their dispatch through the display list.
using System;
using System.Collections.Generic;

namespace pumpkin.events
{
    public class CEvent
    {
        public string type;
        public object target;

        public CEvent(string type)
        {
            this.type = type;
        }
    }

    public class MouseEvent : CEvent
    {
        public const string MOUSE_DOWN = "mouseDown";
        public const string MOUSE_UP = "mouseUp";
        public const string CLICK = "click";
        public const string MOUSE_ENTER = "mouseEnter";
        public const string MOUSE_LEAVE = "mouseLeave";
        public const string MOUSE_MOVE = "mouseMove";

        public MouseEvent(string type) : base(type)
        {
        }
    }

    public class EventDispatcher
    {
        private readonly Dictionary<string, List<Action<CEvent>>> m_listeners = new Dictionary<string, List<Action<CEvent>>>();

        // The next dispatcher up the bubbling chain (a display object's parent).
        protected virtual EventDispatcher BubbleParent { get { return null; } }

        public void addEventListener(string type, Action<CEvent> listener)
        {
            List<Action<CEvent>> list;
            if (!m_listeners.TryGetValue(type, out list))
            {
                m_listeners[type] = list = new List<Action<CEvent>>();
            }
            if (!list.Contains(listener))
            {
                list.Add(listener);
            }
        }

        public void removeEventListener(string type, Action<CEvent> listener)
        {
            List<Action<CEvent>> list;
            if (m_listeners.TryGetValue(type, out list))
            {
                list.Remove(listener);
            }
        }

        public void removeAllEventListeners(string type)
        {
            m_listeners.Remove(type);
        }

        // Calls this object's listeners for the event's type, then its parents' up to the stage.
        public bool dispatchEvent(CEvent e)
        {
            if (e.target == null)
            {
                e.target = this;
            }
            for (EventDispatcher d = this; d != null; d = d.BubbleParent)
            {
                List<Action<CEvent>> list;
                if (d.m_listeners.TryGetValue(e.type, out list))
                {
                    foreach (var listener in list.ToArray())
                    {
                        listener(e);
                    }
                }
            }
            return true;
        }
    }
}

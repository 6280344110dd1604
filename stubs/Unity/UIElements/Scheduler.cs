// Stand-in for UnityEngine.UIElements scheduling (VisualElement.schedule) and the per-frame UI work (Unity engine, not available outside the editor).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Only the Action overload of Execute is declared; Unity's interface also has one taking an
    /// Action&lt;TimerState&gt;.
    /// </summary>
    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action timerUpdateEvent);
    }

    /// <summary>
    /// Lacks Unity's ExecuteLater, Until and ForDuration.
    /// </summary>
    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
    }

    internal sealed class VisualElementScheduler : IVisualElementScheduler
    {
        readonly VisualElement m_Element;

        internal VisualElementScheduler(VisualElement element)
        {
            m_Element = element;
        }

        public IVisualElementScheduledItem Execute(Action timerUpdateEvent)
        {
            ScheduledItem item = new ScheduledItem(m_Element, timerUpdateEvent);
            UIFrame.Schedule(item);
            return item;
        }
    }

    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action m_Action;
        long m_Interval;

        internal ScheduledItem(VisualElement element, Action action)
        {
            this.element = element;
            m_Action = action;
            nextTimeMs = UIFrame.NowMs;
            isActive = true;
        }

        internal long nextTimeMs;
        public VisualElement element { get; }
        public bool isActive { get; private set; }

        public void Resume() => isActive = true;
        public void Pause() => isActive = false;

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            nextTimeMs = UIFrame.NowMs + delayMs;
            return this;
        }

        public IVisualElementScheduledItem Every(long intervalMs)
        {
            m_Interval = intervalMs;
            return this;
        }

        // Runs when due while its element is in a panel; returns false once it is done.
        internal bool Tick(long now)
        {
            if (!isActive || element.panel == null || now < nextTimeMs)
            {
                return true;
            }
            try
            {
                m_Action?.Invoke();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            if (m_Interval <= 0)
            {
                isActive = false;
                return false;
            }
            nextTimeMs = now + m_Interval;
            return true;
        }
    }

    // Work done at the start of each host frame (EngineHost.FrameStarted): GeometryChangedEvent for newly
    // attached elements, then the scheduled items that are due.
    internal static class UIFrame
    {
        static readonly List<VisualElement> s_Attached = new List<VisualElement>();
        static readonly List<ScheduledItem> s_Items = new List<ScheduledItem>();

        internal static long NowMs => (long)(Time.time * 1000f);

        internal static void QueueGeometryChanged(VisualElement e)
        {
            s_Attached.Add(e);
            Hook();
        }

        internal static void Schedule(ScheduledItem item)
        {
            s_Items.Add(item);
            Hook();
        }

        internal static void Reset()
        {
            s_Attached.Clear();
            s_Items.Clear();
        }

        // Idempotent: the host's Reset also resets the UI (hover, focus, panel, documents, pending work).
        static void Hook()
        {
            EngineHost.FrameStarted -= Tick;
            EngineHost.FrameStarted += Tick;
            EngineHost.Resetting -= UIHost.Reset;
            EngineHost.Resetting += UIHost.Reset;
        }

        static void Tick()
        {
            VisualElement[] attached = s_Attached.ToArray();
            s_Attached.Clear();
            HashSet<VisualElement> done = new HashSet<VisualElement>();
            foreach (VisualElement e in attached)
            {
                if (e.panel != null && done.Add(e))
                {
                    using (GeometryChangedEvent evt = GeometryChangedEvent.GetPooled(Rect.zero, e.layout))
                    {
                        evt.target = e;
                        e.SendEvent(evt);
                    }
                }
            }
            long now = NowMs;
            foreach (ScheduledItem item in s_Items.ToArray())
            {
                if (!item.Tick(now))
                {
                    s_Items.Remove(item);
                }
            }
        }
    }
}

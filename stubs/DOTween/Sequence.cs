// Stand-in for DOTween's Sequence (DG.Tweening): tweens, intervals and callbacks laid out on one timeline, with its own
// ease, loops and callbacks. A nested tween starts (reads its target) when the sequence reaches it.
using System.Collections.Generic;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public int order;
        }

        readonly List<Item> m_Items = new List<Item>();
        float m_LastStart, m_PrevTime = -1f;

        internal Sequence() : base(Ease.Linear) { }

        internal void Add(float time, Tween tween, TweenCallback callback)
        {
            var item = new Item { time = time, tween = tween, callback = callback, order = m_Items.Count };
            if (tween != null)
            {
                TweenManager.Remove(tween);
                tween.m_Parent = this;
                if (tween.m_Loops < 0) tween.m_Loops = 1;
                item.time += tween.m_Delay;
                tween.m_Delay = tween.m_DelayElapsed = 0f;
                if (item.time + tween.Total > m_Duration) m_Duration = item.time + tween.Total;
            }
            else if (time > m_Duration) m_Duration = time;
            m_LastStart = time;
            int i = m_Items.FindIndex(x => x.time > item.time);
            m_Items.Insert(i < 0 ? m_Items.Count : i, item);
        }

        internal void AddInterval(float interval)
        {
            m_LastStart = m_Duration;
            m_Duration += interval;
        }

        internal void Prepend(float interval)
        {
            foreach (var item in m_Items) item.time += interval;
            m_Duration += interval;
        }

        internal float LastStart => m_LastStart;

        internal override void Startup() { }

        internal override void Apply(float position, int loopIndex)
        {
            float time = m_LoopType == LoopType.Yoyo && (loopIndex & 1) == 1 ? m_Duration - position : position;
            if (m_Duration > 0f) time = Eased(time / m_Duration) * m_Duration;
            if (time >= m_PrevTime)
            {
                foreach (var item in m_Items.ToArray())
                {
                    if (!active) return;
                    if (item.callback != null)
                    {
                        if (m_PrevTime < item.time && item.time <= time) Invoke(item.callback);
                    }
                    else if (time >= item.time) item.tween.GotoFromParent(time - item.time);
                }
            }
            else
            {
                for (int i = m_Items.Count - 1; i >= 0; i--)
                {
                    var item = m_Items[i];
                    if (item.tween != null && item.tween.m_Started) item.tween.GotoFromParent(time - item.time);
                }
            }
            m_PrevTime = time;
        }

        internal override void LoopRestart()
        {
            if (m_LoopType != LoopType.Yoyo) RewindValues();
        }

        internal override void RewindValues()
        {
            for (int i = m_Items.Count - 1; i >= 0; i--)
                if (m_Items[i].tween != null) m_Items[i].tween.DoRewind(true);
            m_PrevTime = -1f;
        }

        internal override void DoKill()
        {
            if (!active) return;
            base.DoKill();
            foreach (var item in m_Items) item.tween?.DoKill();
        }
    }
}

// Stand-in for DOTween's DG.Tweening: a sequence of tweens and callbacks placed on one timeline.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		private sealed class Item
		{
			public float Time;
			public Tween Tween;
			public TweenCallback Callback;
			public bool Fired;
		}

		private readonly List<Item> m_items = new List<Item>();

		internal Sequence()
		{
			m_ease = Ease.Linear;
		}

		#region Building

		public Sequence Append(Tween _tween)
		{
			return Insert(m_duration, _tween);
		}

		public Sequence Insert(float _time, Tween _tween)
		{
			_tween.m_sequence = this;
			float start = _time + _tween.m_delay;
			Add(new Item { Time = start, Tween = _tween });
			m_duration = Mathf.Max(m_duration, start + (_tween.m_loops < 0 ? _tween.m_duration : _tween.FullDuration));
			return this;
		}

		public Sequence InsertCallback(float _time, TweenCallback _callback)
		{
			Add(new Item { Time = _time, Callback = _callback });
			m_duration = Mathf.Max(m_duration, _time);
			return this;
		}

		public Sequence PrependInterval(float _interval)
		{
			foreach (Item item in m_items) { item.Time += _interval; }
			m_duration += _interval;
			return this;
		}

		// Items stay ordered by time so that callbacks fire in timeline order.
		private void Add(Item _item)
		{
			int i = m_items.Count;
			while (i > 0 && m_items[i - 1].Time > _item.Time) { i--; }
			m_items.Insert(i, _item);
		}

		#endregion

		#region Timing

		internal override void Startup()
		{
		}

		internal override void Render(float _time, bool _callbacks)
		{
			foreach (Item item in m_items.ToArray())
			{
				if (!m_active || _time < item.Time) { return; }
				if (item.Callback != null)
				{
					if (item.Fired) { continue; }
					// Fired is never reset, so each callback runs at most once in this stub, while
					// DOTween fires a sequence's callbacks again on each loop.
					item.Fired = true;
					if (_callbacks) { item.Callback(); }
				}
				else if (item.Tween.m_active && !item.Tween.m_completed)
				{
					item.Tween.Goto(_time - item.Time, _callbacks, false);
				}
			}
		}

		internal override void KillNow()
		{
			base.KillNow();
			foreach (Item item in m_items)
			{
				if (item.Tween != null) { item.Tween.m_active = false; }
			}
		}

		#endregion
	}
}

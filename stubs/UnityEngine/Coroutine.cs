// Stand-in for Unity's UnityEngine engine: coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's WaitForSeconds, this is no YieldInstruction; it only carries the delay that
	/// Step turns into a resume time.
	/// </summary>
	public sealed class WaitForSeconds
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float _seconds) { m_Seconds = _seconds; }
	}

	public sealed class WaitForEndOfFrame
	{
	}

	/// <summary>
	/// Unity's Coroutine is an opaque handle; this one also steps the routine's stack of nested
	/// enumerators.
	/// </summary>
	public sealed class Coroutine
	{
		internal static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal readonly MonoBehaviour m_Owner;
		internal bool m_Done;
		private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		private object m_Wait;
		private float m_WaitUntil;
		private int m_WaitFrame;

		internal Coroutine(MonoBehaviour _owner, IEnumerator _routine)
		{
			m_Owner = _owner;
			m_Stack.Push(_routine);
		}

		internal void Step()
		{
			while (!m_Done)
			{
				if (m_Stack.Count == 0) { Finish(); return; }
				IEnumerator top = m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (m_Done) { return; }
				if (!moved) { m_Stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { m_Stack.Push((IEnumerator)y); continue; }
				m_Wait = y;
				m_WaitFrame = y is WaitForEndOfFrame && Host.InFrame ? Time.frameCount : Time.frameCount + 1;
				WaitForSeconds w = y as WaitForSeconds;
				if (w != null) { m_WaitUntil = Time.time + w.m_Seconds; }
				return;
			}
		}

		private void Finish()
		{
			m_Done = true;
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (co.m_Wait == this && !co.m_Done) { co.m_Wait = null; co.Step(); }
			}
		}

		private bool IsReady(bool _endOfFrame)
		{
			if (m_Wait is WaitForEndOfFrame) { return _endOfFrame && Time.frameCount >= m_WaitFrame; }
			if (_endOfFrame) { return false; }
			if (m_Wait is WaitForSeconds) { return Time.time >= m_WaitUntil && Time.frameCount >= m_WaitFrame; }
			if (m_Wait is Coroutine) { return ((Coroutine)m_Wait).m_Done; }
			return Time.frameCount >= m_WaitFrame;
		}

		internal static void Advance(bool _endOfFrame)
		{
			foreach (Coroutine co in s_Running.ToArray())
			{
				if (!co.m_Done && (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.IsLive)) { co.m_Done = true; }
				if (!co.m_Done && co.IsReady(_endOfFrame)) { co.Step(); }
			}
			s_Running.RemoveAll(c => c.m_Done);
		}
	}
}

// Stand-in for Unity's UnityEngine engine: Transform hierarchy with local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		private Vector3 m_LocalPosition;
		private Quaternion m_LocalRotation = Quaternion.identity;
		private Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();

		#region Local and world values

		public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
		internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
		internal virtual void SetLocalPosition(Vector3 _value) { m_LocalPosition = _value; }

		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		/// <summary>
		/// Internal in this stub, whereas Unity exposes lossyScale as a public read-only property.
		/// </summary>
		internal Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 _p)
		{
			Vector3 q = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, _p);
			return m_Parent == null ? q : m_Parent.TransformPoint(q);
		}

		/// <summary>
		/// Internal in this stub, whereas InverseTransformPoint is public in Unity.
		/// </summary>
		internal Vector3 InverseTransformPoint(Vector3 _p)
		{
			Vector3 q = m_Parent == null ? _p : m_Parent.InverseTransformPoint(_p);
			q = Quaternion.Inverse(m_LocalRotation) * (q - localPosition);
			return new Vector3(Div(q.x, m_LocalScale.x), Div(q.y, m_LocalScale.y), Div(q.z, m_LocalScale.z));
		}

		private static float Div(float _a, float _b) { return Math.Abs(_b) < 1e-12f ? 0 : _a / _b; }

		public void Translate(Vector3 _translation)
		{
			position += rotation * _translation;
		}

		public void LookAt(Vector3 _worldPosition, Vector3 _worldUp)
		{
			Vector3 dir = _worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f) { rotation = Quaternion.LookRotation(dir, _worldUp); }
		}

		public void LookAt(Vector3 _worldPosition) { LookAt(_worldPosition, Vector3.up); }
		public void LookAt(Transform _target) { LookAt(_target.position, Vector3.up); }

		#endregion

		#region Hierarchy

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.m_Parent != null) { t = t.m_Parent; } return t; } }
		public int childCount { get { return m_Children.Count; } }

		public void SetParent(Transform _parent) { SetParent(_parent, true); }

		public void SetParent(Transform _parent, bool _worldPositionStays)
		{
			if (_parent == m_Parent) { return; }
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			SetParentRaw(_parent);
			if (_worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			gameObject.Refresh();
		}

		internal void SetParentRaw(Transform _parent)
		{
			if (m_Parent != null) { m_Parent.m_Children.Remove(this); }
			m_Parent = _parent;
			if (_parent != null)
			{
				_parent.m_Children.Add(this);
				gameObject.m_Asset = false;
			}
		}

		public Transform Find(string _path)
		{
			Transform t = this;
			foreach (string part in _path.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.m_Children) { if (c.name == part) { next = c; break; } }
				if (next == null) { return null; }
				t = next;
			}
			return t;
		}

		public Transform FindChild(string _path) { return Find(_path); }

		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

		internal void ReplaceWith(Transform _other)
		{
			_other.m_GameObject = m_GameObject;
			_other.m_Parent = m_Parent;
			_other.m_Children = m_Children;
			_other.SetLocalPosition(GetLocalPosition());
			_other.m_LocalRotation = m_LocalRotation;
			_other.m_LocalScale = m_LocalScale;
			foreach (Transform c in m_Children) { c.m_Parent = _other; }
			if (m_Parent != null) { m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = _other; }
			m_GameObject.m_Components[m_GameObject.m_Components.IndexOf(this)] = _other;
			m_GameObject.m_Transform = _other;
			m_Destroyed = true;
		}

		#endregion
	}
}

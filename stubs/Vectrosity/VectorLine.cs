// Stand-in for Vectrosity: a line as data (points, colour, width) with its own object; drawing draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
	public enum LineType
	{
		Discrete,
		Continuous
	}

	public enum Joins
	{
		None,
		Weld
	}

	public class VectorLine
	{
		public List<Vector2> points2 { get; private set; }
		public List<Vector3> points3 { get; private set; }
		public LineType lineType { get; private set; }
		public RectTransform rectTransform { get; private set; }
		public Color color = Color.white;
		public float lineWidth;
		public bool active = true;
		public Texture texture;
		public Material material;
		public Joins joins;

		public VectorLine(string _name, List<Vector3> _points, float _width, LineType _lineType = LineType.Discrete) : this(_name, _width, _lineType)
		{
			points3 = _points;
		}

		public VectorLine(string _name, List<Vector2> _points, float _width, LineType _lineType = LineType.Discrete) : this(_name, _width, _lineType)
		{
			points2 = _points;
		}

		private VectorLine(string _name, float _width, LineType _lineType)
		{
			lineWidth = _width;
			lineType = _lineType;
			rectTransform = new GameObject(_name, typeof(RectTransform)).GetComponent<RectTransform>();
		}

		public void Draw()
		{
		}

		public void Draw3DAuto()
		{
		}

		// Replaces the points with a circle of _segments segments around _origin in the plane normal to _up:
		// a discrete line gets each segment's two ends, a continuous one the _segments + 1 corners.
		public void MakeCircle(Vector3 _origin, Vector3 _up, float _radius, int _segments)
		{
			Vector3 normal = _up.normalized;
			Vector3 u = Vector3.Cross(normal, Mathf.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.forward).normalized;
			Vector3 v = Vector3.Cross(normal, u);
			List<Vector3> points = new List<Vector3>();
			for (int i = 0; i < _segments; i++)
			{
				if (lineType == LineType.Discrete || i == 0) { points.Add(CirclePoint(_origin, u, v, _radius, i, _segments)); }
				points.Add(CirclePoint(_origin, u, v, _radius, i + 1, _segments));
			}
			if (points3 != null)
			{
				points3.Clear();
				points3.AddRange(points);
				return;
			}
			points2.Clear();
			foreach (Vector3 p in points) { points2.Add(p); }
		}

		private static Vector3 CirclePoint(Vector3 _origin, Vector3 _u, Vector3 _v, float _radius, int _index, int _segments)
		{
			float a = 2f * Mathf.PI * _index / _segments;
			return _origin + (_u * Mathf.Cos(a) + _v * Mathf.Sin(a)) * _radius;
		}
	}
}

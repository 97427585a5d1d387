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
		Weld
	}

	public class VectorLine
	{
		public List<Vector2> points2 { get; }
		public List<Vector3> points3 { get; }
		public RectTransform rectTransform { get; }
		public Color color = Color.white;
		public float lineWidth;
		public bool active = true;
		public Texture texture;
		public Material material;
		public Joins joins;

		public VectorLine(string _name, List<Vector3> _points, float _width, LineType _lineType = LineType.Discrete) : this(_name, _width)
		{
			points3 = _points;
		}

		public VectorLine(string _name, List<Vector2> _points, float _width, LineType _lineType = LineType.Discrete) : this(_name, _width)
		{
			points2 = _points;
		}

		private VectorLine(string _name, float _width)
		{
			lineWidth = _width;
			rectTransform = new GameObject(_name, typeof(RectTransform)).GetComponent<RectTransform>();
		}

		public void Draw()
		{
		}

		public void Draw3DAuto()
		{
		}

		// Replaces the 3D points with a circle of _segments segments around _origin in the plane normal to _up,
		// each segment's two ends (a discrete line).
		public void MakeCircle(Vector3 _origin, Vector3 _up, float _radius, int _segments)
		{
			Vector3 normal = _up.normalized;
			Vector3 u = Vector3.Cross(normal, Mathf.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.forward).normalized;
			Vector3 v = Vector3.Cross(normal, u);
			Vector3 Point(int _index)
			{
				float a = 2f * Mathf.PI * _index / _segments;
				return _origin + (u * Mathf.Cos(a) + v * Mathf.Sin(a)) * _radius;
			}
			points3.Clear();
			for (int i = 0; i < _segments; i++)
			{
				points3.Add(Point(i));
				points3.Add(Point(i + 1));
			}
		}
	}
}

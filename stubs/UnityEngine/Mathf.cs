// Stand-in for Unity's UnityEngine engine: float maths and random numbers.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float _v) { return Math.Abs(_v); }
		public static float Max(float _a, float _b) { return Math.Max(_a, _b); }
		public static int Max(int _a, int _b) { return Math.Max(_a, _b); }
		public static int Min(int _a, int _b) { return Math.Min(_a, _b); }
		public static float Clamp(float _v, float _min, float _max) { return _v < _min ? _min : _v > _max ? _max : _v; }
		public static float Clamp01(float _v) { return Clamp(_v, 0, 1); }
		public static float Round(float _v) { return (float)Math.Round(_v, MidpointRounding.ToEven); }
		public static int RoundToInt(float _v) { return (int)Math.Round(_v, MidpointRounding.ToEven); }
		public static float Sqrt(float _v) { return (float)Math.Sqrt(_v); }
		public static float Sin(float _v) { return (float)Math.Sin(_v); }
		public static float Cos(float _v) { return (float)Math.Cos(_v); }
		public static float Tan(float _v) { return (float)Math.Tan(_v); }

		public static float SmoothDamp(float _current, float _target, ref float _velocity, float _smoothTime)
		{
			_smoothTime = Math.Max(0.0001f, _smoothTime);
			float omega = 2f / _smoothTime;
			float x = omega * Time.deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = _current - _target;
			float temp = (_velocity + omega * change) * Time.deltaTime;
			_velocity = (_velocity - omega * temp) * exp;
			float result = _target + (change + temp) * exp;
			if (_target - _current > 0 == result > _target)
			{
				result = _target;
				_velocity = Time.deltaTime > 0 ? (result - _target) / Time.deltaTime : 0;
			}
			return result;
		}
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 0, so every run gives the same sequence; Unity seeds its generator anew at
		/// startup.
		/// </summary>
		internal static System.Random s_Random = new System.Random(0);

		/// <summary>
		/// Never returns _max here, as NextDouble stays below 1; Unity's float Range can return its
		/// max.
		/// </summary>
		public static float Range(float _min, float _max) { return _min + (float)s_Random.NextDouble() * (_max - _min); }

		public static int Range(int _min, int _max) { return _max <= _min ? _min : s_Random.Next(_min, _max); }
	}
}

/*
 * Easing curves that share the Function signature, so a caller can pick one and pass it as a
 * delegate; each returns b at t 0 and b plus c at t equal to d, and d must be nonzero, since t/d
 * is a float division.
 */
using UnityEngine;

namespace Island
{
	/// <summary>
	/// Penner easing curves: t elapsed time, b start value, c change, d duration.
	/// </summary>
	public static class Easing
	{
		public delegate float Function(float t, float b, float c, float d);

		public static float EaseInQuad(float t, float b, float c, float d)
		{
			t /= d;
			// Example: t 1, b 0, c 10, d 2 gives t 0.5 and a result of 2.5.
			return c * t * t + b;
		}

		public static float EaseOutQuad(float t, float b, float c, float d)
		{
			t /= d;
			return -c * t * (t - 2) + b;
		}

		public static float EaseInOutQuad(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1) return c / 2 * t * t + b;
			t--;
			return -c / 2 * (t * (t - 2) - 1) + b;
		}

		public static float EaseInOutQuart(float t, float b, float c, float d)
		{
			t /= d / 2;
			if (t < 1) return c / 2 * t * t * t * t + b;
			t -= 2;
			return -c / 2 * (t * t * t * t - 2) + b;
		}

		public static float EaseInExpo(float t, float b, float c, float d)
		{
			// A t of 0 returns b exactly, because the formula there would give b plus c/1024.
			return t == 0 ? b : c * Mathf.Pow(2, 10 * (t / d - 1)) + b;
		}

		public static float EaseInBack(float t, float b, float c, float d)
		{
			const float s = 1.70158f;
			t /= d;
			return c * t * t * ((s + 1) * t - s) + b;
		}

		public static float EaseOutBack(float t, float b, float c, float d)
		{
			const float s = 1.70158f;
			t = t / d - 1;
			return c * (t * t * ((s + 1) * t + s) + 1) + b;
		}
	}
}

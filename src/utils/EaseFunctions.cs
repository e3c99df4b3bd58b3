/*
 * Easing curves that map a progress value from 0 to 1 onto the range from start to end.
 */
using UnityEngine;

namespace Utils
{
	public static class EaseFunctions
	{
		public static float EaseOutSine(float start, float end, float value)
		{
			end -= start;
			return end * Mathf.Sin(value * (Mathf.PI / 2)) + start;
		}

		public static float EaseOutBack(float start, float end, float value)
		{
			const float s = 1.70158f;
			end -= start;
			value--;
			// With value 0.5 from 0 to 1, this gives about 1.088, which overshoots end.
			return end * (value * value * ((s + 1) * value + s) + 1) + start;
		}
	}
}

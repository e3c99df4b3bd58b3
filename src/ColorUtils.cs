/*
 * Turns a player level into a colour that shifts from yellow toward red as the level rises.
 */
using UnityEngine;

public class ColorUtils
{
	private static Color32 levelBasicColor = new Color32(byte.MaxValue, byte.MaxValue, 58, byte.MaxValue);

	public static Color GetPlayerLevelColor(int level)
	{
		// Level 33 gives InverseLerp 0.5, so green becomes 127 after the byte cast; levels at or
		// below 1 clamp to 255 and those at or above 65 clamp to 0; the shared static field is
		// changed in place on each call.
		levelBasicColor.g = (byte)(255f - 255f * Mathf.InverseLerp(1f, 65f, level));
		return levelBasicColor;
	}
}

/*
 * Extension methods that wrap a string in Unity rich-text colour or size tags.
 */
using UnityEngine;

namespace Dungeon
{
	// Rich text tags for UI texts.
	public static class UnityExt
	{
		public static string ColorText(this string text, Color color)
		{
			return "<color=#" + Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a) + ">" + text + "</color>";
		}
		
		public static string SizeText(this string text, int size)
		{
			return "<size=" + size + ">" + text + "</size>";
		}
		
		private static string Hex(float channel)
		{
			// The channel is clamped to 0–1 and scaled to two hex digits, so 1.0 becomes "FF". The
			// four channels give RRGGBBAA.
			return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
		}
	}
}

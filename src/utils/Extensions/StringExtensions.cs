/*
 * String helpers that strip color, size, bold and italic rich-text tags and turn a raw name into a
 * display name.
 */
using System.Text.RegularExpressions;

namespace Utils.Extensions
{
	public static class StringExtensions
	{
		private const string DefaultBacteriaName = "Unnamed Cell";

		public static string StripRichTags(this string str)
		{
			if (!str.Contains("<")) return str;
			return Regex.Replace(str, "</?color[^>]*>|</?i>|</?b>|</?size[^>]*>", string.Empty);
		}

		public static string BacteriaName(this string str, bool stripTags = true)
		{
			// Null, empty, whitespace-only or tag-only input all end up as the default name.
			if (string.IsNullOrEmpty(str)) return DefaultBacteriaName;

			var name = str.Trim();
			if (stripTags) name = name.StripRichTags();

			return name.Length == 0 ? DefaultBacteriaName : name;
		}
	}
}

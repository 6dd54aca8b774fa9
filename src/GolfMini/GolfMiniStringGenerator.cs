/*
 * Builds localized ordinal texts in which the ordinal suffix is wrapped in a rich-text size tag.
 */
using UnityEngine;

namespace GolfMini
{
public static class GolfMiniStringGenerator
{
	public static string NthStroke(int strokeNumber, int? fontSize)
	{
		var fmt = Language.Get("INGAME_NTHSTROKE"); //stroke's nth

		return string.Format(fmt, NthNumber(strokeNumber, fontSize));
	}

	public static string NthNumber(int number, int? fontSize)
	{
		// The suffix size is 0.6 of fontSize, so 20 gives "12"; a null fontSize gives a null
		// result whose ToString is empty.
		var smallFontSize = fontSize * 0.6;
		var strFontSize = smallFontSize.ToString();
		
		string ordinalFormat;

		if (number == 1)
			ordinalFormat = Language.Get("COMMON_FIRST");
		else if (number == 2)
			ordinalFormat = Language.Get("COMMON_SECOND");
		else if (number == 3)
			ordinalFormat = Language.Get("COMMON_THIRD");
		else
			ordinalFormat = Language.Get("COMMON_NTH");
		
		// The suffix is the localized string after its first three characters; a string shorter
		// than three characters makes Substring throw.
		var suffix = ordinalFormat.Substring(3);

		return string.Format("{0}<size={1}>{2}</size>", number, strFontSize, suffix);
	}
}
}

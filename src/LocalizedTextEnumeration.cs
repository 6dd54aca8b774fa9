/*
 * Joins strings via EnumerateInText. It passes the translated "and" separator with a space on each
 * side, and the translated comma separator followed by a space.
 */
using System.Collections.Generic;

public static class LocalizedTextEnumeration
{
	public static string EnumerateInTextLocalized(this List<string> stringList)
	{
		return stringList.EnumerateInText(" " + Translation.Get("COMMON_ENUM_AND_SEPARATOR") + " ",
										  Translation.Get("COMMON_ENUM_COMMA_SEPARATOR") + " ");
	}
}

using System.Collections.Generic;
using System.Text;

public static class StringListExtensions
{
    /// <summary>
    /// Joins the items as in a sentence: "a, b and c" for separator ", " and lastSeparator " and ".
    /// </summary>
    public static string EnumerateInText(this List<string> items, string lastSeparator, string separator)
    {
        var text = new StringBuilder();
        for (int i = 0; i < items.Count; i++)
        {
            if (i > 0)
            {
                text.Append(i == items.Count - 1 ? lastSeparator : separator);
            }
            text.Append(items[i]);
        }
        return text.ToString();
    }
}

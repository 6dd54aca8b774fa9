/*
 * Formats a value and a signed difference into a label template. The difference is coloured with
 * rich-text color tags: positive in the positive colour with a plus sign, negative in the negative
 * colour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace GolfMini
{
    public static class ViewStringHelper
    {
        public static void SetLabelText_Translated(Text label, string translationKey, int? value = null, int? diffValue = null, bool isCredits = false, string negativeValueColor = "red", string positiveValueColor = "green")
        {
            SetLabelText(label, Translation.Get(translationKey), value, diffValue, isCredits, negativeValueColor, positiveValueColor);
        }

        /// <summary>
        /// Examples: value 10 and diff 5 give "10 (&lt;color=green&gt;+5&lt;/color&gt;)". Value 10
        /// and diff 0 give "10". No value and diff -3 give "&lt;color=red&gt;-3&lt;/color&gt;".
        /// isCredits adds a space after the difference number inside the tag.
        /// </summary>
        public static void SetLabelText(Text label, string labelText, int? value = null, int? diffValue = null, bool isCredits = false, string negativeValueColor = "red", string positiveValueColor = "green")
        {
            string valString = string.Empty;

            if (value.HasValue)
            {
                valString = value.ToString();
            }

            if (diffValue.HasValue)
            {
                string diffString = diffValue.Value.ToString();

                if (isCredits)
                    diffString += " ";

                if (diffValue.Value > 0)
                {
                    diffString = GetGreenString("+" + diffString, positiveValueColor);
                }
                else if (diffValue.Value < 0)
                {
                    diffString = GetRedString(diffString, negativeValueColor);
                }

                if (!String.IsNullOrEmpty(valString))
                {
                    if (diffValue.Value != 0)
                    {
                        valString += " (" + diffString + ")";
                    }
                }
                else
                {
                    valString = diffString;
                }
            }

            // labelText must contain the {0} placeholder, which receives the combined value
            // string.
            label.SetText(string.Format(labelText, valString));
        }

        public static string GetRedString(string val, string negativeValueColor = "red")
        {
            return GetColorString(val, negativeValueColor);
        }

        public static string GetGreenString(string val, string positiveValueColor = "green")
        {
            return GetColorString(val, positiveValueColor);
        }

        public static string GetColorString(string val, string color)
        {
            // For example, "5" and "red" give "<color=red>5</color>".
            return string.Format("<color={1}>{0}</color>", val, color);
        }
    }

}

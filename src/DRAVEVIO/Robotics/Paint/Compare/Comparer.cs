/*
 * Orders strings naturally, so embedded numbers compare by value. NextPart cuts each string into
 * alternating runs of digits and non-digits. Compare walks both sequences pair by pair until a
 * pair differs or one string runs out.
 */
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.Compare
{
    public class Comparer
    {
        private static string _Numbers = "0123456789";

        /// <summary>
        /// Takes the leading run of ASCII digits, or of non-digits, off the front of text and
        /// returns it. Empty text yields an empty string.
        /// </summary>
        private static string NextPart(ref string text)
        {
            if (text.Length == 0)
                return string.Empty;

            int index = 0;
            string part = string.Empty;

            if (_Numbers.IndexOf(text[0]) != -1)
            {
                do
                {
                    index++;
                } while ((index < text.Length) && (_Numbers.IndexOf(text[index]) != -1));

                part = text.Substring(0, index);
                text = text.Remove(0, index);
            }
            else
            {
                do
                {
                    index++;
                } while ((index < text.Length) && (_Numbers.IndexOf(text[index]) == -1));

                part = text.Substring(0, index);
                text = text.Remove(0, index);
            }

            return part;
        }

        /// <summary>
        /// With "a10" and "a9", the parts "a" tie, then "10" against "9" compares lengths 2 and 1
        /// and returns a positive value. Non-numeric or mixed pairs use culture-sensitive
        /// string.Compare. After a tie, the string with more text left sorts later, and "007"
        /// against "7" returns 0.
        /// </summary>
        public static int Compare(string s1, string s2)
        {
            while ((s1.Length > 0) && (s2.Length > 0))
            {
                string ss1 = NextPart(ref s1);
                string ss2 = NextPart(ref s2);

                if ((ss1.Length > 0) && (ss2.Length > 0))
                {
                    int compare;

                    if ((_Numbers.IndexOf(ss1[0]) != -1) && (_Numbers.IndexOf(ss2[0]) != -1))
                    {
                        // Compared as text without leading zeros, shorter first, so a run of any
                        // length is ordered by its value.
                        string digits1 = ss1.TrimStart('0');
                        string digits2 = ss2.TrimStart('0');
                        compare = digits1.Length != digits2.Length ? digits1.Length.CompareTo(digits2.Length) : string.CompareOrdinal(digits1, digits2);
                    }
                    else
                    {
                        compare = string.Compare(ss1, ss2);
                    }

                    if (compare != 0)
                        return compare;
                }
            }

            if (s1.Length > s2.Length)
                return 1;

            if (s1.Length < s2.Length)
                return -1;

            return 0;
        }
    }
}

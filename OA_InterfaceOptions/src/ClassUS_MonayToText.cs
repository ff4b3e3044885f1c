// ClassUS_MonayToText: an amount written in English words, then the currency name, then the change.
using System;
using System.Globalization;

namespace OA_InterfaceOptions
{
    public class ClassUS_MonayToText
    {
        private static readonly string[] Units = { "", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten",
            "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
        /// <summary>
        /// Indexed by the tens digit; entries 0 and 1 stay empty because numbers below 20 come from
        /// Units.
        /// </summary>
        private static readonly string[] Tens = { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };

        /// <summary>
        /// Parsing, rounding and the split into Whole and Change work as in the Georgian class. For
        /// example, "12,35" gives twelve, the currency name, "and thirty-five", then the change
        /// name. Any parse failure returns empty text.
        /// </summary>
        public string ConvertMoneyToText(string value, string CurrencyName, string ChangeName, bool IgnoreChangePart)
        {
            try
            {
                decimal Amount = decimal.Round(decimal.Parse(value.Trim().Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero);
                string Minus = Amount < 0 ? "minus " : "";
                Amount = Math.Abs(Amount);
                long Whole = (long)decimal.Truncate(Amount);
                int Change = (int)((Amount - Whole) * 100);

                string Text = (Minus + NumberToText(Whole) + " " + CurrencyName).Trim();
                if (IgnoreChangePart) return Text;
                return (Text + " and " + NumberToText(Change) + " " + ChangeName).Trim();
            }
            catch { }
            return "";
        }

        private static string Below1000(int n)
        {
            // Expects 0 <= n < 1000. For 345: "three hundred ", then 45 as "forty-five". A value
            // of 0 gives empty text.
            string Text = n >= 100 ? Units[n / 100] + " hundred " : "";
            n %= 100;
            if (n >= 20) Text += Tens[n / 10] + (n % 10 > 0 ? "-" + Units[n % 10] : "");
            else Text += Units[n];
            return Text.Trim();
        }

        /// <summary>
        /// Expects n &gt;= 0. For 1,000,005: the millions Part of 1 gives "one million ", the
        /// thousands Part of 0 is skipped, then "five" follows. Unlike the Georgian class, "one" is
        /// always written before a scale word.
        /// </summary>
        public static string NumberToText(long n)
        {
            if (n == 0) return "zero";
            string[] ScaleNames = { "billion", "million", "thousand" };
            long[] Scales = { 1000000000L, 1000000L, 1000L };
            string Text = "";
            for (int i = 0; i < Scales.Length; i++)
            {
                long Part = n / Scales[i];
                if (Part == 0) continue;
                n %= Scales[i];
                // Only a billions count can exceed 999, and such a count is spelled by calling
                // this method again.
                Text += (Part < 1000 ? Below1000((int)Part) : NumberToText(Part)) + " " + ScaleNames[i] + " ";
            }
            // This runs even when n is 0; the empty text and the trailing space are then trimmed
            // away.
            Text += Below1000((int)n);
            return Text.Trim();
        }
    }
}

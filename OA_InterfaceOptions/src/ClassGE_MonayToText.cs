// ClassGE_MonayToText: an amount written in Georgian words (numerals counted in twenties), then the currency name, then the change.
using System;
using System.Globalization;

namespace OA_InterfaceOptions
{
    public class ClassGE_MonayToText
    {
        /// <summary>
        /// Indexed by the value itself, 0 to 19; entry 0 is empty, so a zero part adds no word.
        /// </summary>
        private static readonly string[] Units = { "", "ერთი", "ორი", "სამი", "ოთხი", "ხუთი", "ექვსი", "შვიდი", "რვა", "ცხრა", "ათი",
            "თერთმეტი", "თორმეტი", "ცამეტი", "თოთხმეტი", "თხუთმეტი", "თექვსმეტი", "ჩვიდმეტი", "თვრამეტი", "ცხრამეტი" };
        /// <summary>
        /// Multiples of twenty, indexed by n / 20 for n below 100, so the highest index, 4, stands
        /// for 80.
        /// </summary>
        private static readonly string[] Twenties = { "", "ოცი", "ორმოცი", "სამოცი", "ოთხმოცი" };
        /// <summary>
        /// Indexed by the count of whole hundreds, 1 to 9.
        /// </summary>
        private static readonly string[] Hundreds = { "", "ასი", "ორასი", "სამასი", "ოთხასი", "ხუთასი", "ექვსასი", "შვიდასი", "რვაასი", "ცხრაასი" };

        public string ConvertMoneyToText(string value, string CurrencyName, string ChangeName, bool IgnoreChangePart)
        {
            try
            {
                // A comma is read as the decimal point, so "12,5" and "12.5" give the same amount.
                // Rounding away from zero to two places turns 2.345 into 2.35. Null, unparsable or
                // too large input throws and ends in the empty result below.
                decimal Amount = decimal.Round(decimal.Parse(value.Trim().Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture), 2, MidpointRounding.AwayFromZero);
                string Minus = Amount < 0 ? "მინუს " : "";
                Amount = Math.Abs(Amount);
                long Whole = (long)decimal.Truncate(Amount);
                // This is exact because of the rounding to two places: 12.35 gives Whole 12 and
                // Change 35.
                int Change = (int)((Amount - Whole) * 100);

                // Trim removes the space left by an empty currency name.
                string Text = (Minus + NumberToText(Whole) + " " + CurrencyName).Trim();
                if (IgnoreChangePart) return Text;
                // When there is no change, the zero word is still written for it.
                return (Text + " და " + NumberToText(Change) + " " + ChangeName).Trim();
            }
            catch { }
            return "";
        }

        // the final "ი" of a round part falls away before a following part: ოცი -> ოცდა..., ასი -> ას ..., ათასი -> ათას ...
        private static string Cut(string Word) { return Word.Substring(0, Word.Length - 1); }

        /// <summary>
        /// Needs 0 &lt;= n &lt; 100. For 45: it is not below 20 and 45 % 20 = 5, so the word for 40
        /// loses its last letter and is joined by "და" to the word for 5.
        /// </summary>
        private static string Below100(int n)
        {
            if (n < 20) return Units[n];
            if (n % 20 == 0) return Twenties[n / 20];
            return Cut(Twenties[n / 20]) + "და" + Units[n % 20];
        }

        /// <summary>
        /// Needs 0 &lt;= n &lt; 1000. For 345: the word for 300 loses its last letter, then a
        /// space, then Below100(45).
        /// </summary>
        private static string Below1000(int n)
        {
            if (n < 100) return Below100(n);
            if (n % 100 == 0) return Hundreds[n / 100];
            return Cut(Hundreds[n / 100]) + " " + Below100(n % 100);
        }

        /// <summary>
        /// Expects n &gt;= 0, which ConvertMoneyToText ensures by passing absolute values.
        /// Billions, millions and thousands are peeled off in turn. A thousands count of exactly 1
        /// writes the scale word alone, and any scale word followed by more loses its final letter.
        /// For 1,234: only the thousands count is nonzero; Part is 1, so the bare thousand word is
        /// written, cut because 234 remains, followed by Below1000(234).
        /// </summary>
        public static string NumberToText(long n)
        {
            if (n == 0) return "ნული";
            string[] ScaleNames = { "მილიარდი", "მილიონი", "ათასი" };
            long[] Scales = { 1000000000L, 1000000L, 1000L };
            string Text = "";
            for (int i = 0; i < Scales.Length; i++)
            {
                long Part = n / Scales[i];
                if (Part == 0) continue;
                n %= Scales[i];
                // Only a billions count can exceed 999, and such a count is spelled by calling
                // this method again.
                string Word = (Part == 1 && Scales[i] == 1000L) ? ScaleNames[i] : (Part < 1000 ? Below1000((int)Part) : NumberToText(Part)) + " " + ScaleNames[i];
                Text += (n > 0 ? Cut(Word) : Word) + " ";
            }
            if (n > 0) Text += Below1000((int)n);
            return Text.Trim();
        }
    }
}

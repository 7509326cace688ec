using System.Text;
using System.Text.RegularExpressions;

namespace ArabicSupport
{
    public class ArabicFixer
    {
        private const char FirstArabicChar = '\u0600';

        public static string Fix(string str)
        {
            return Fix(str, false, false);
        }

        public static string Fix(string str, bool showTashkeel, bool useHinduNumbers)
        {
            // These flags are stored in static fields and stay set for later calls. The two-flag
            // overload leaves combineTashkeel at whatever value it last had.
            ArabicFixerTool.showTashkeel = showTashkeel;
            ArabicFixerTool.useHinduNumbers = useHinduNumbers;

            string[] substrings = Regex.Split(str, @"( ""?<=[ \n\r?!(){}[]<>,.;:])");

            for(int i=0; i<substrings.Length; i++)
            {
                string subStr = substrings[i];

                // Words of two or more characters are reshaped only if they contain a character at
                // or above U+0600. A single character always goes through the table, and empty
                // pieces are appended unchanged.
                if (subStr.Length > 1) // if its a word
                {
                    bool isEnglish = true;
                    for (int j = 0; j < subStr.Length && isEnglish; j++)
                        isEnglish &= (subStr[j] < FirstArabicChar);

                    if (!isEnglish)
                        substrings[i] = ArabicFixerTool.FixWord(subStr);
                }
                else if (subStr.Length == 1) // if its a letter
                {
                    // convert it using the Arabic Table
                    substrings[i] = new string(ArabicTable.Instance.Convert(subStr[0]), 1);
                }
            }

            StringBuilder outputString = new StringBuilder();

            foreach (string sub in substrings)
                outputString.Append(sub);

            return outputString.ToString();
        }
        /// <param name="str">The string to process</param>
        /// <param name="showTashkeel">if to show tashkeel list or not</param>
        /// <param name="combineTashkeel">if to combine tashkeel marks or not(some fonts can't handle 2 or more Tashkeel marks in the same letter)</param>
        /// <param name="useHinduNumbers">if to use hindu number characters or not</param>
        public static string Fix(string str, bool showTashkeel, bool combineTashkeel, bool useHinduNumbers)
        {
            ArabicFixerTool.combineTashkeel = combineTashkeel;
            return Fix(str, showTashkeel, useHinduNumbers);
        }
    }
}

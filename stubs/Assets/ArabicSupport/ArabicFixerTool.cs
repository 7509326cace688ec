// Stand-in for the ArabicSupport asset's ArabicFixerTool: reshapes one Arabic word for display through the project's
// ArabicTable (contextual letter forms, tashkeel kept or dropped, optional Hindu digits), in visual (reversed) order.
using System.Collections.Generic;
using System.Text;

namespace ArabicSupport
{
    internal static class ArabicFixerTool
    {
        internal static bool showTashkeel = true;
        internal static bool combineTashkeel = true;
        internal static bool useHinduNumbers = false;

        // Letters that join only to the letter before them (two forms: isolated, final).
        const string RightJoining = "\u0622\u0623\u0624\u0625\u0627\u0629\u062F\u0630\u0631\u0632\u0648\u0698";
        // Letters that never join (one form).
        const string NonJoining = "\u0621";
        // Shadda followed by one of these marks combines into one character (U+FC5E...).
        const string ShaddaPartners = "\u064C\u064D\u064E\u064F\u0650\u0670";
        const char Shadda = '\u0651';

        static bool IsTashkeel(char c)
        {
            return (c >= '\u064B' && c <= '\u0652') || c == '\u0670';
        }

        static bool IsLetter(char c)
        {
            return ArabicTable.Instance.Convert(c) != c;
        }

        static bool JoinsNext(char c)
        {
            return IsLetter(c) && RightJoining.IndexOf(c) < 0 && NonJoining.IndexOf(c) < 0;
        }

        static bool JoinsPrevious(char c)
        {
            return IsLetter(c) && NonJoining.IndexOf(c) < 0;
        }

        // Digits and Latin letters keep their left-to-right order when the word is reversed.
        static bool IsLeftToRight(char c)
        {
            return (c < '\u0600' && char.IsLetterOrDigit(c)) || (c >= '\u0660' && c <= '\u0669');
        }

        internal static string FixWord(string word)
        {
            // 1. Take the tashkeel out, remembering the letter each mark belongs to.
            List<char> letters = new List<char>(word.Length);
            List<TashkeelLocation> marks = new List<TashkeelLocation>();
            foreach (char c in word)
            {
                if (IsTashkeel(c))
                {
                    marks.Add(new TashkeelLocation(c, letters.Count - 1));
                }
                else
                {
                    letters.Add(c);
                }
            }

            // 2. Give each letter its contextual form: isolated, final, initial or medial.
            string[] clusters = new string[letters.Count];
            for (int i = 0; i < letters.Count; i++)
            {
                char c = letters[i];
                char shaped = c;
                if (IsLetter(c))
                {
                    bool joinPrev = i > 0 && JoinsNext(letters[i - 1]) && JoinsPrevious(c);
                    bool joinNext = i + 1 < letters.Count && JoinsNext(c) && JoinsPrevious(letters[i + 1]);
                    int form = joinPrev ? (joinNext ? 3 : 1) : (joinNext ? 2 : 0);
                    shaped = (char)(ArabicTable.Instance.Convert(c) + form);
                }
                else if (useHinduNumbers && c >= '0' && c <= '9')
                {
                    shaped = (char)('\u0660' + (c - '0'));
                }
                clusters[i] = shaped.ToString();
            }

            // 3. Put the kept tashkeel back after its letter.
            if (showTashkeel)
            {
                for (int m = 0; m < marks.Count; m++)
                {
                    TashkeelLocation mark = marks[m];
                    int at = mark.position < 0 ? 0 : mark.position;
                    if (at >= clusters.Length)
                    {
                        continue;
                    }
                    char c = mark.tashkeel;
                    if (combineTashkeel && c == Shadda && m + 1 < marks.Count && marks[m + 1].position == mark.position
                        && ShaddaPartners.IndexOf(marks[m + 1].tashkeel) >= 0)
                    {
                        c = (char)('\uFC5E' + ShaddaPartners.IndexOf(marks[m + 1].tashkeel));
                        m++;
                    }
                    clusters[at] += c;
                }
            }

            // 4. Reverse into visual order, keeping runs of digits and Latin letters in reading order.
            StringBuilder result = new StringBuilder(word.Length);
            int end = clusters.Length;
            while (end > 0)
            {
                int start = end - 1;
                if (IsLeftToRight(clusters[start][0]))
                {
                    while (start > 0 && IsLeftToRight(clusters[start - 1][0]))
                    {
                        start--;
                    }
                    for (int i = start; i < end; i++)
                    {
                        result.Append(clusters[i]);
                    }
                }
                else
                {
                    result.Append(clusters[start]);
                }
                end = start;
            }
            return result.ToString();
        }
    }
}

/*
 * Wraps text to a given line width. It prefers breaks after dots, underscores, hyphens, plus signs
 * and spaces, and cuts pieces longer than the width into width-sized chunks.
 */
namespace PELTELOR.ElreVia.NWLEditor
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using PELTELOR.ElreVia.Utilities;

    public class WordWrapper
    {
        private static char[] splitChars = { '.', '_', '-', '+', ' ' };

        public static string WordWrap(string str, int width)
        {
            // Explode keeps each of '.', '_', '-' and '+' attached to the piece before it, and
            // makes a space its own piece: "a.b c" gives "a.", "b", " ", "c".
            string[] words = Explode(str, splitChars);

            int curLineLength = 0;
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i < words.Length; i += 1)
            {
                string word = words[i];

                if (curLineLength + word.Length > width)
                {
                    if (curLineLength > 0)
                    {
                        strBuilder.Append(Environment.NewLine);
                        curLineLength = 0;
                    }

                    // With width 4 and "abcdefghij", "abcd" and "efgh" each end with a line break,
                    // and "ij" starts a line of length 2.
                    while(word.Length > width)
                    {
                        strBuilder.Append(word.Substring(0, width));
                        word = word.Substring(width);
                        strBuilder.Append(Environment.NewLine);
                    }

                    // An empty character array makes TrimStart remove leading white-space. A space
                    // piece that overflows thus becomes empty, and no line starts with it.
                    word = word.TrimStart(new char[] {});
                }



                strBuilder.Append(word);
                curLineLength += word.Length;
            }

            return strBuilder.ToString();
        }

        private static string[] Explode(string str, char[] splitChars)
        {
            List<string> parts = new List<string>();
            int startIndex = 0;
            while (true)
            {
                int index = str.IndexOfAny(splitChars, startIndex);

                // A separator at the end yields an empty last piece, and an empty input yields one
                // empty piece.
                if (index == -1)
                {
                    parts.Add(str.Substring(startIndex));
                    return parts.ToArray();
                }

                string word = str.Substring(startIndex, index - startIndex);
                char nextChar = str.Substring(index, 1)[0];
                if (Char.IsWhiteSpace(nextChar))
                {
                    parts.Add(word);
                    parts.Add(nextChar.ToString());
                }
                else
                {
                    parts.Add(word + nextChar.ToString());
                }

                startIndex = index + 1;
            }
        }
    }
}

namespace Twiggery
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// TwigScript syntax checker
    /// </summary>
    public sealed class SyntaxChecker
    {
        /// <summary>
        /// Shared single instance, created lazily without locking, so first use is expected on one
        /// thread.
        /// </summary>
        private static SyntaxChecker self;

        private SyntaxChecker()
        {
        }

        public static SyntaxChecker GetInstance()
        {
            if (null == self)
            {
                self = new SyntaxChecker();
            }

            return self;
        }

        /// <summary>
        /// Check token succession validation
        /// </summary>
        /// <param name="elems">TwigScript Element sequence</param>
        public void Check(ref List<LexiconSplitter.Element> elems)
        {
            // Scripts shorter than six tokens are rejected before brackets are matched.
            if (elems.Count < 6)
            {
                throw new ScriptException("Invalid script", -1, -1);
            }

            matchBracket(elems);
        }

        /// <summary>
        /// Get index of first assign text
        /// </summary>
        /// <param name="context">element list</param>
        /// <param name="text">Specify text string</param>
        /// <returns>Index of the assign text in list. -1 as Not found</returns>
        public int FirstIndexOf(List<LexiconSplitter.Element> context, string text)
        {
            for (int i = 0; i < context.Count; i++)
            {
                if (context[i].Text == text)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Get last index of last assign text
        /// </summary>
        /// <param name="context">element list</param>
        /// <param name="text">Specify text string</param>
        /// <returns>Index of the assign text in list. -1 as Not found</returns>
        public int LastIndexOf(List<LexiconSplitter.Element> context, string text)
        {
            for (int i = context.Count - 1; i >= 0; i--)
            {
                if (context[i].Text == text)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Find the index of close bracket
        /// </summary>
        /// <param name="context">element list</param>
        /// <param name="startPos">search start position</param>
        /// <param name="openBracket">open bracket</param>
        /// <param name="closeBracket">close bracket</param>
        /// <returns>Index of the bracket in list. -1 as Not found</returns>
        public int GetCloseBracketIndex(List<LexiconSplitter.Element> context, int startPos, string openBracket, string closeBracket)
        {
            // Starts at depth 1 because the caller passes a startPos just after an already seen
            // open bracket. Returns the index of the close bracket that brings the depth back to
            // zero, or -1 if none. Example: "f ( a ( b ) )" from 2 returns 6.
            int bracket = 1;
            int index = startPos;

            for (; index < context.Count; index++)
            {
                if (context[index].Text == openBracket)
                {
                    bracket++;
                }
                else if (context[index].Text == closeBracket)
                {
                    bracket--;
                }

                if (0 == bracket)
                {
                    break;
                }
            }

            if (bracket != 0)
            {
                index = -1;
            }

            return index;
        }

        /// <summary>
        /// Check if brackets are matched.
        /// </summary>
        /// <param name="elems">TwigScript Element sequence</param>
        private void matchBracket(List<LexiconSplitter.Element> elems)
        {
            // The close brackets still awaited, the innermost on top, so each close bracket must
            // match the last open one.
            Stack<string> awaited = new Stack<string>();

            foreach (LexiconSplitter.Element e in elems)
            {
                if (e.Text == "(")
                {
                    awaited.Push(")");
                }
                else if (e.Text == "{")
                {
                    awaited.Push("}");
                }
                else if ((e.Text == ")" || e.Text == "}") && (0 == awaited.Count || awaited.Pop() != e.Text))
                {
                    throw new ScriptException("Unmatched brackets");
                }
            }

            if (0 != awaited.Count)
            {
                throw new ScriptException("Unmatched brackets");
            }
        }
    }
}

/*
 * Shared helpers: a message box with a fixed caption, a number test, and joining tokens back into
 * text.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Twiggery
{
    public sealed class ScriptCommon
    {
        public static DialogResult Msg(string text, MessageBoxButtons b, MessageBoxIcon i)
        {
            return MessageBox.Show(text, "Twiggery", b, i);
        }

        public static bool IsNumber(string test)
        {
            float n = 0;

            // Uses the current culture's float parsing rules, so the decimal separator follows the
            // machine's settings.
            bool a = float.TryParse(test, out n);

            return a;
        }

        /// <summary>
        /// Element列表转化为字符串
        /// </summary>
        public static string ElemsToString(List<LexiconSplitter.Element> elems)
        {
            string result = string.Empty;

            foreach (LexiconSplitter.Element e in elems)
            {
                // Texts are joined with nothing between them, so the whitespace between tokens is
                // lost and "a = 1" comes back as "a=1".
                result += e.Text;
            }

            return result;
        }
    }
}

/*
 * Splits script text into coloured tokens: Split repeatedly removes leading whitespace with
 * trimStart, cuts one token off the front of the buffer with getElement, classifies it with
 * getElementInstance, and appends an Element to ElementList. Both helpers take the buffer by ref
 * and shorten it in place, so the loop ends once the buffer is empty. The character tables at the
 * bottom drive both cutting and classifying. A binary minus is separated afterwards by looking at
 * the element added just before it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Twiggery
{
    public sealed class LexiconSplitter
    {
        /// <summary>
        /// Whitespace set used to skip the gaps between tokens and, in the identifier branch, to
        /// end a run.
        /// </summary>
        private const string TABLE_TRIM = " \t\r\n";

        /// <summary>
        /// Stays null until the first Split call, which replaces it with a fresh list.
        /// </summary>
        public List<LexiconSplitter.Element> ElementList;

        /// <summary>
        /// 去掉首部的空白字符
        /// </summary>
        private int trimStart(ref string buffer)
        {
            // Returns how many characters were removed, so Split can keep offsets into the
            // original script. The buffer must not be empty because buffer[0] is read first. For "
            // \tx" it returns 3 and leaves "x"; an all-whitespace buffer becomes empty, and its
            // full length is returned.
            bool finish = TABLE_TRIM.IndexOf(buffer[0]) < 0;

            int i = 0;
            while (!finish)
            {
                i++;

                if (i >= buffer.Length)
                {
                    buffer = string.Empty;
                    return i;
                }

                finish = TABLE_TRIM.IndexOf(buffer[i]) < 0;
            }

            buffer = buffer.Substring(i);

            return i;
        }

        /// <summary>
        /// 从buffer中抽取一个Token，返回被抽取的字符串，并把buffer中这一部分Token去掉
        /// </summary>
        private string getElement(ref string buffer)
        {
            // An empty buffer yields an empty token, which Split skips.
            if (string.Empty == buffer)
            {
                return string.Empty;
            }

            string elem = string.Empty;

            //判断是否注释
            if ('\'' == buffer[0])
            {
                // A comment runs from the quote mark up to, but not including, the first CR or LF,
                // or else to the end of the buffer; the line break is left for trimStart.
                int i = 0;
                for (; i < buffer.Length; i++)
                {
                    if ('\r' == buffer[i] || '\n' == buffer[i])
                    {
                        break;
                    }
                }

                elem = buffer.Substring(0, i);
                buffer = buffer.Substring(i);
            }
            //判断是否字符串
            else if ('"' == buffer[0])
            {
                // A string ends after the next double quote or, if none comes first, after the
                // first CR or LF, which is then kept in the token. Index 0 is skipped so the
                // opening quote does not end it. With neither, the whole rest of the buffer,
                // including the space Split appends, becomes the token.
                int i = 0;
                for (; i < buffer.Length; i++)
                {
                    if ('\r' == buffer[i] || '\n' == buffer[i]
                        || ('"' == buffer[i] && 0 != i))
                    {
                        i++;
                        break;
                    }
                }

                elem = buffer.Substring(0, i);
                buffer = buffer.Substring(i);
            }
            //判断是否运算符 赋值、四则运算、关系运算、逻辑运算
            else 
            {
                // Holds the multi-character table the first character belongs to, or stays empty
                // when no table contains it.
                string splitter = string.Empty;

                foreach (string token in TABLE_CHAR)
                {
                    // Single-character entries are separators and are returned alone, so "(("
                    // gives two tokens. The first multi-character entry containing the character
                    // wins, so a digit or '-' matches "0123456789.-" before the letter table or
                    // the operator table, and '-' begins a number's run.
                    if (1 == token.Length && token[0] == buffer[0])
                    {
                        if (buffer.Length >= 2)
                        {
                            buffer = buffer.Substring(1);
                        }
                        else
                        {
                            buffer = string.Empty;
                        }

                        return token;
                    }
                    else if (token.IndexOf(buffer[0]) >= 0)
                    {
                        splitter = token;
                        break;
                    }
                }

                //找到分隔符了
                if (string.Empty != splitter)
                {
                    // Consumes the longest run of characters from the same table. For example ">="
                    // becomes one token, "-1" is taken whole as a number run, and "a1" starts in
                    // the letter table. A '-' only begins a run, so "7-2" and "=-" stop before it.
                    bool finish = splitter.IndexOf(buffer[0]) < 0;

                    // Counts how many characters of the run have been accepted so far.
                    int i = 0;
                    while (!finish)
                    {
                        i++;

                        // A run that reaches the buffer end clears the buffer and returns an empty
                        // string, so Split adds no element for it; the trailing space Split
                        // appends makes runs stop before the end.
                        if (i >= buffer.Length)
                        {
                            buffer = string.Empty;
                            return buffer;
                        }

                        finish = splitter.IndexOf(buffer[i]) < 0 || '-' == buffer[i];
                    }

                    // For ">=1" the operator table gives ">=" and leaves "1"; for "12.5)" the
                    // number table gives "12.5" and leaves ")".
                    elem = buffer.Substring(0, i);
                    buffer = buffer.Substring(i);
                }
                else
                {
                    //其余的情况，一般都是标识符
                    splitter = string.Empty;
                    // Indices 2 onward (operator characters, then each separator) and whitespace
                    // form the stop set for a run of characters outside all tables, such as "!".
                    for (int i = 2; i < TABLE_CHAR.Length; i++)
                    {
                        splitter += TABLE_CHAR[i];
                    }

                    // After trimStart the first character is neither whitespace nor in any table,
                    // so at least one character is taken.
                    bool finish = splitter.IndexOf(buffer[0]) >= 0;

                    int j = 0;
                    while (!finish)
                    {
                        j++;

                        if (j >= buffer.Length)
                        {
                            buffer = string.Empty;
                            return buffer;
                        }

                        // Letters, digits, quotes and other unlisted characters continue the run,
                        // so "!a1" is one token; it ends at an operator, separator or whitespace
                        // character.
                        finish = splitter.IndexOf(buffer[j]) >= 0 || TABLE_TRIM.IndexOf(buffer[j]) >= 0;
                    }

                    elem = buffer.Substring(0, j);
                    buffer = buffer.Substring(j);
                }
            }

            return elem;
        }

        /// <summary>
        /// 根据关键词表、运算符表、分隔符表判断，当前Token属于哪一种类型
        /// </summary>
        private LexiconSplitter.Element getElementInstance(string elem)
        {
            //注释
            if ('\'' == elem[0])
            {
                // elem is never empty here because Split skips empty tokens. The checks run in the
                // order comment, keyword, operator, separator, identifier, constant, and the first
                // match decides.
                return new LexiconSplitter.Element(elem, Element.SCRIPT_ANALYSER_ELEMENT_TYPE.COMMENT);
            }

            //关键词
            foreach (string keyword in TOKEN_KEYWORD)
            {
                // Keywords match only whole tokens and come before the identifier check, so "if"
                // is a KEYWORD but "iffy" is an IDENTIFIER.
                if (keyword == elem)
                {
                    return new LexiconSplitter.Element(elem, Element.SCRIPT_ANALYSER_ELEMENT_TYPE.KEYWORD);
                }
            }

            //操作符
            foreach (string op in TOKEN_OPERATOR)
            {
                // Only exact operator texts count, so a run such as "=+" or "<>", which getElement
                // takes whole, matches nothing here and ends up as CONST.
                if (op == elem)
                {
                    return new LexiconSplitter.Element(elem, Element.SCRIPT_ANALYSER_ELEMENT_TYPE.OPERATOR);
                }
            }

            //分隔符
            foreach (string sep in TOKEN_SEPERATOR)
            {
                if (sep == elem)
                {
                    return new LexiconSplitter.Element(elem, Element.SCRIPT_ANALYSER_ELEMENT_TYPE.SEPERATOR);
                }
            }

            //标识符
            if (TABLE_CHAR[1].IndexOf(elem[0]) >= 0)
            {
                // A letter or underscore first gives IDENTIFIER; a leading digit, as in "12",
                // falls through to CONST, as do strings, "-1" and unlisted runs such as "!".
                if ('0' > elem[0] || '9' < elem[0])
                {
                    return new LexiconSplitter.Element(elem, Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER);
                }
            }

            //默认为常量
            return new LexiconSplitter.Element(elem, Element.SCRIPT_ANALYSER_ELEMENT_TYPE.CONST);
        }


        public void Split(string script)
        {
            if (null != ElementList)
            {
                // Clearing empties the old list for anyone still holding a reference to it before
                // the new list replaces it.
                ElementList.Clear();
            }
            ElementList = new List<Element>();

            // The trailing space makes every run of table or unlisted characters stop on
            // whitespace before the buffer end, where getElement would otherwise return an empty
            // token.
            string buffer = script + " "; //为了炸死上面判断分隔符时出现的错误
            // Offset in the original script of the next unconsumed character, advanced by each
            // stretch of trimmed whitespace and by each token's length.
            int preElemIndex = 0;
            while (buffer.Length > 0)
            {
                preElemIndex += trimStart(ref buffer); //去掉空白符

                string elemString = getElement(ref buffer); //一个Token

                // A '-' right after an operand is a binary minus, not a number's sign, so "a-1"
                // gives "a", "-", "1".
                if (1 < elemString.Length && '-' == elemString[0] && 0 < ElementList.Count)
                {
                    LexiconSplitter.Element last = ElementList[ElementList.Count - 1];
                    if (")" == last.Text || Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER == last.ElementType
                        || Element.SCRIPT_ANALYSER_ELEMENT_TYPE.CONST == last.ElementType)
                    {
                        // The digits go back onto the buffer and only "-" is counted, so offsets
                        // stay aligned: for "x-1" the elements span 0 to 1, 1 to 2 and 2 to 3.
                        buffer = elemString.Substring(1) + buffer;
                        elemString = "-";
                    }
                }

                // An empty token comes only from an empty buffer or from a run that reaches the
                // buffer end, and it adds no element.
                if (string.Empty != elemString)
                {
                    LexiconSplitter.Element elem = getElementInstance(elemString);

                    // Start and End are character offsets into script, with End exclusive.
                    elem.ScriptContextStart = preElemIndex;
                    preElemIndex += elemString.Length;
                    elem.ScriptContextEnd = preElemIndex;

                    ElementList.Add(elem);
                }
            }
        }

        /// <summary>
        /// Order matters: getElement takes the first table that contains a character and builds its
        /// stop set from index 2 onward, and getElementInstance reads index 1 directly, so
        /// inserting or reordering entries changes tokenizing.
        /// </summary>
        private string[] TABLE_CHAR = new string[] { "0123456789.-", "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_", "=+-*/%<>~", ",", ";", "(", ")", "{", "}" };
        /// <summary>
        /// Compared with ==, so matching is case-sensitive and "If" is an IDENTIFIER.
        /// </summary>
        private string[] TOKEN_KEYWORD = new string[] { "function", "if", "elseif", "else", "for", "to", "step", "while", "do", "break", "continue", "return", "and", "or", "not", "true", "false" };
        private string[] TOKEN_OPERATOR = new string[] { "=", "+", "-", "*", "/", "%", ">", "<", ">=", "<=", "==", "~=" };
        private string[] TOKEN_SEPERATOR = new string[] { ",", ";", "(", ")", "{", "}" };


        /// <summary>
        /// 定义了6种对象
        /// </summary>
        public class Element
        {
            /// <summary>
            /// One token with its kind, display colour and start and end offsets in the script; the
            /// offsets stay -1 unless Split sets them.
            /// </summary>
            public string Text
            {
                get { return text; }
                set { text = value; }
            }
            public Element.SCRIPT_ANALYSER_ELEMENT_TYPE ElementType
            {
                get { return elementType; }
                set { elementType = value; }
            }
            public int ScriptContextStart
            {
                get { return scriptContextStart; }
                set { scriptContextStart = value; }
            }
            public int ScriptContextEnd
            {
                get { return scriptContextEnd; }
                set { scriptContextEnd = value; }
            }
            public int ScriptContextCount
            {
                get
                {
                    // Token length in script characters, or 0 while both offsets are still unset.
                    return scriptContextEnd - scriptContextStart;
                }
            }
            public Color TextColor
            {
                get { return textColor; }
                set { textColor = value; }
            }

            public enum SCRIPT_ANALYSER_ELEMENT_TYPE
            {
                KEYWORD, IDENTIFIER, CONST, OPERATOR, SEPERATOR, COMMENT
            }

            public Element(string _text, Element.SCRIPT_ANALYSER_ELEMENT_TYPE _type)
            {
                text = _text;
                elementType = _type;

                // The colour follows the kind; operators and separators stay black.
                textColor = Color.Black;
                switch (_type)
                {
                    case Element.SCRIPT_ANALYSER_ELEMENT_TYPE.KEYWORD:
                        textColor = Color.Blue;
                        break;

                    case Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER:
                        textColor = Color.BlueViolet;
                        break;

                    case Element.SCRIPT_ANALYSER_ELEMENT_TYPE.CONST:
                        textColor = Color.Gray;
                        break;

                    case Element.SCRIPT_ANALYSER_ELEMENT_TYPE.COMMENT:
                        textColor = Color.Green;
                        break;

                    case Element.SCRIPT_ANALYSER_ELEMENT_TYPE.OPERATOR:
                        break;
                    case Element.SCRIPT_ANALYSER_ELEMENT_TYPE.SEPERATOR:
                        break;
                }
            }

            private string text;
            private SCRIPT_ANALYSER_ELEMENT_TYPE elementType;
            private int scriptContextStart = -1;
            private int scriptContextEnd = -1;
            private Color textColor = Color.Black;
        }  //class element
    }
}

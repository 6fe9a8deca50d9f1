using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Twiggery
{

    #region Define of AutoComplete

    /// <summary>
    /// A structure for inner Script Words
    /// </summary>
    public class AutoTipItem
    {
        /// <summary>
        /// What you typed 'str'
        /// </summary>
        private string inputString;

        /// <summary>
        /// The result that is what you typed as 'str', or you can typed as summary
        /// </summary>
        private string resultString;

        /// <summary>
        /// More information about this Word
        /// </summary>
        private string describtionString;

        #region Property of A ToolTip Instance

        public string InputString
        {
            get
            {
                return inputString;
            }
            set
            {
                inputString = value;
            }
        }
        public string ResultString
        {
            get
            {
                return resultString;
            }
            set
            {
                resultString = value;
            }
        }
        public string DescribtionString
        {
            get
            {
                return describtionString;
            }
            set
            {
                describtionString = value;
            }
        }

        #endregion

        public AutoTipItem(string _input, string _result, string _desc)
        {
            // The input is lowercased so that Advice, which also lowercases, can match it.
            // ResultString keeps its case, because it is the text shown and inserted. A null input
            // throws here.
            this.inputString = _input.ToLower();
            this.resultString = _result;
            this.describtionString = _desc;
        }

        #region Operator Override

        #region To compare other tip
        /// <summary>
        /// Check This operator is Less than Other ToolTipItem or not
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator <(AutoTipItem i1, AutoTipItem i2)
        {
            // Orders tips by lowercased input. Used only by ScriptAutoTipBox.Sort.
            return i1.inputString.CompareTo(i2.inputString) < 0;
        }
        /// <summary>
        /// To compare two ToolTipItem is more than another
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator >(AutoTipItem i1, AutoTipItem i2)
        {
            return i1.inputString.CompareTo(i2.inputString) > 0;
        }
        #endregion

        /// <summary>
        ///  Override the ToString function, let the result can be shown in the listBox
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ListBox displays items through ToString, and BeSure inserts this same text.
            return resultString;
        }

        #endregion
    }

    /// <summary>
    /// A Box to show the ToolTipItems
    /// </summary>
    public class ScriptAutoTipBox : ListBox
    {
        /// <summary>
        /// Marks the ToolTipItems are in different group, using their first char
        /// </summary>
        private Dictionary<string, List<AutoTipItem>> autoWords;

        /// <summary>
        /// Set by InitializeTwiggeryAutoTip, which must run before Advice or BeSure.
        /// </summary>
        private TextBoxBase outerTextBox;

        /// <summary>
        /// ToolTip control, using the Pane to show ToolTipItem
        /// </summary>
        private ToolTip toolTip;

        #region Constructor and Initialize
        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptAutoTipBox()
        {
            // autoWords groups tips by the first character of the lowercased input, so Advice
            // scans only one group.
            this.autoWords = new Dictionary<string, List<AutoTipItem>>();
            this.toolTip = new System.Windows.Forms.ToolTip();
        }
        #endregion

        #region Add and Remove

        /// <summary>
        /// Add a ToolTipItem
        /// </summary>
        /// <param name="tip"></param>
        public void AddTip(AutoTipItem tip)
        {
            // Substring(0, 1) throws on an empty input string, so every tip needs at least one
            // character.
            string firstChar = tip.InputString.Substring(0, 1);
            if (!autoWords.ContainsKey(firstChar))
            {
                autoWords.Add(firstChar, new List<AutoTipItem>());
            }
            autoWords[firstChar].Add(tip);
            // Items holds every tip, and it is re-sorted after each add. The whole keyword list
            // stays alphabetical, while autoWords keeps insertion order.
            this.Items.Add(tip);
            this.Sort();
        }
        /// <summary>
        /// A simple Bubble sort
        /// </summary>
        protected override void Sort()
        {
            // Bubble sort: each pass walks from the end to the start and swaps out-of-order
            // neighbours. Passes repeat until one makes no swap.
            if (this.Items.Count > 1)
            {
                bool hasSwap;
                do
                {
                    int i = Items.Count - 1;
                    hasSwap = false;
                    for (; i > 0; i--)
                        if ((AutoTipItem)Items[i] < (AutoTipItem)Items[i - 1])
                        {
                            object temp = Items[i];
                            Items[i] = Items[i - 1];
                            Items[i - 1] = temp;
                            hasSwap = true;
                        }
                }
                while (hasSwap);
            }
        }
        /// <summary>
        /// Clear all words
        /// </summary>
        public void Clear()
        {
            this.autoWords.Clear();
        }
        #endregion

        public void InitializeTwiggeryAutoTip(Form container, TextBoxBase textBox)
        {
            this.outerTextBox = textBox;
            // The container should be the form that holds textBox, because Advice positions this
            // box from textBox.Location. The box starts hidden.
            container.Controls.Add(this);
            this.Width = 200;
            this.Visible = false;

            // Adding order matters inside a group. In the "e" group "elseif" comes before "else",
            // so Advice tries it first.
            AddTip(new AutoTipItem("function", "function", "A 'function' is a most outer twig"));
            AddTip(new AutoTipItem("if", "if", "Condition logic"));
            AddTip(new AutoTipItem("elseif", "elseif", "Condition logic, related with 'if' block"));
            AddTip(new AutoTipItem("else", "else", "Condition logic, related to 'if' block (maybe to 'elseif' also)"));
            AddTip(new AutoTipItem("for", "for", "Fixed loop"));
            AddTip(new AutoTipItem("to", "to", "Fixed loop end condition"));
            AddTip(new AutoTipItem("step", "step", "Fixed loop step, default as 1"));
            AddTip(new AutoTipItem("while", "while", "Variable loop"));
            AddTip(new AutoTipItem("do", "do", "Variable loop"));
            AddTip(new AutoTipItem("break", "break", "Break out a loop and skip twig follow"));
            AddTip(new AutoTipItem("continue", "continue", "Continue doing a loop and skip twig follow"));
            AddTip(new AutoTipItem("return", "return", "Exit a 'function'"));
            AddTip(new AutoTipItem("and", "and", "'And' boolean logic"));
            AddTip(new AutoTipItem("or", "or", "'Or' boolean logic"));
            AddTip(new AutoTipItem("not", "not", "'Not' boolean logic"));
            AddTip(new AutoTipItem("true", "true", "Boolean value 'True'"));
            AddTip(new AutoTipItem("false", "false", "Boolean value 'False'"));
        }

        /// <summary>
        /// Give advice for twiggery
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public bool Advice(string part)
        {
            // Change to lower case
            string tempStr = part.ToLower();
            // Match the word or not
            bool isMatch = false;
            this.Visible = false;

            // For empty input the box stays hidden and false is returned. A null part has already
            // thrown at ToLower.
            if (!string.IsNullOrEmpty(tempStr))
            {
                // First char of input string
                string eleString = tempStr.Substring(0, 1);
                // The first char is in the word data
                if (this.autoWords.ContainsKey(eleString))
                {
                    // The first tip in the group that begins with the typed text wins. Typing
                    // "else" hits "elseif" first, and since the lengths differ the box is shown
                    // with "elseif" selected.
                    foreach (AutoTipItem item in this.autoWords[eleString])
                    {
                        if (item.InputString.StartsWith(tempStr))
                        {
                            // A full-length match means there is nothing left to complete, so the
                            // box is hidden and the result is false.
                            if (item.InputString.Length != tempStr.Length)
                            {
                                // The position of this List box based 
                                // the position of outer Text box
                                System.Drawing.Point pos = this.
                                    outerTextBox.
                                    GetPositionFromCharIndex(
                                        this.outerTextBox.SelectionStart +
                                        this.outerTextBox.SelectionLength);
                                // Margin to First Char position
                                pos.Y += this.outerTextBox.Location.Y +
                                    (int)Math.Ceiling(this.outerTextBox.Font.GetHeight()) + 32;
                                // Example: caret at (100, 20), text box at (10, 40), font height
                                // 12.5 rounded up to 13. The box lands at (114, 105).
                                pos.X += this.outerTextBox.Location.X + 4;
                                // Move to the end of current char
                                this.Location = pos;
                                // Need to move to the front for word can be shown 
                                this.BringToFront();

                                // The selection is made in the full sorted list, so every keyword
                                // stays visible with the match highlighted.
                                this.SelectedItem = item;

                                this.Visible = true;
                                this.showTip(item.DescribtionString);
                                isMatch = true;
                                break;
                            }
                            else
                            {
                                this.Visible = false;
                                break;
                            }
                        }
                    }
                }
            }
            return isMatch;
        }

        /// <summary>
        /// Use the Tool tip show some information
        /// </summary>
        /// <param name="tip"></param>
        private void showTip(string tip)
        {
            // The description appears 5 px to the right of the box for 2000 ms.
            this.toolTip.
                Show(tip, this,this.Width+5,0,2000);
        }

        /// <summary>
        /// Move Word Selection Bar Up
        /// </summary>
        public void MoveUp()
        {
            if (this.Items.Count > 0)
            {
                // At the top item, or with nothing selected, the index becomes negative and
                // nothing changes.
                int index = this.SelectedIndex;
                index = index - 1;
                if (index >= 0)
                {
                    this.SelectedIndex = index;

                    AutoTipItem toolTipItem=(AutoTipItem)SelectedItem;
                    this.showTip(toolTipItem.DescribtionString);
                }
            }
        }
        /// <summary>
        /// Move Word Selection Bar Down
        /// </summary>
        public void MoveDown()
        {
            if (this.Items.Count > 0)
            {
                // With nothing selected (-1), this moves to the first item.
                int index = this.SelectedIndex;
                index = index + 1;
                if (index < this.Items.Count)
                {
                    this.SelectedIndex = index;

                    AutoTipItem toolTipItem = (AutoTipItem)SelectedItem;
                    this.showTip(toolTipItem.DescribtionString);
                }
            }
        }

        /// <summary>
        /// Select the word and be sure (confirm) with it by insert in the script text box
        /// </summary>
        /// <param name="foreCut"></param>
        public void BeSure(string foreCut)
        {
            // Throws if no item is selected. foreCut must be the text typed just before the caret.
            string wantInsert = this.SelectedItem.ToString();
            // If the word starts with foreCut, only the rest is inserted at the caret: "wh" plus
            // "while" inserts "ile". The check is case-sensitive.
            if (wantInsert.StartsWith(foreCut))
            {
                this.outerTextBox.SelectedText =
                    wantInsert.Substring(foreCut.Length);
            }
            else
            {
                // Otherwise the foreCut characters before the caret are selected and replaced with
                // the whole word, e.g. "WH" becomes "while".
                this.outerTextBox.Select(this.outerTextBox.SelectionStart - foreCut.Length, foreCut.Length);
                this.outerTextBox.SelectedText = wantInsert;
            }
        }
    }

    #endregion
}

namespace Twiggery
{
    using System.Collections.Generic;

    /// <summary>
    /// Formula statement Twig
    /// </summary>
    public class TwigFormula : Twig
    {
        /// <summary>
        /// Brackets open so far, the depths at which a negated bracket or call closes, and the ")"
        /// last added after a negated name, which moves to the call's end if a "(" follows.
        /// </summary>
        private int depth = 0;
        private Stack<int> negativeDepths = new Stack<int>();
        private LexiconSplitter.Element negativeClose;

        /// <summary>
        /// Rewrites a unary minus as "(0 - x)" once the operand after it has arrived, so the
        /// formula processor only sees binary minus. Minus counts as unary when nothing precedes
        /// it, or when the previous token is not a constant, identifier or ")". Example: "a = - b"
        /// becomes "a = ( 0 - b )", and "- f ( x )" becomes "( 0 - f ( x ) )".
        /// </summary>
        private void processNegative(ref System.Collections.Generic.List<LexiconSplitter.Element> contextBody)
        {
            LexiconSplitter.Element last = contextBody[contextBody.Count - 1];
            if ("(" == last.Text)
            {
                depth++;
                if (contextBody.Count > 1 && negativeClose == contextBody[contextBody.Count - 2])
                {
                    contextBody.RemoveAt(contextBody.Count - 2);
                    negativeDepths.Push(depth);
                }
            }
            else if (")" == last.Text)
            {
                if (0 < negativeDepths.Count && depth == negativeDepths.Peek())
                {
                    negativeDepths.Pop();
                    contextBody.Add(new LexiconSplitter.Element(")", LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.SEPERATOR));
                }
                depth--;
            }

            // Runs after each token is appended, so the last token is the operand and the one
            // before it the candidate minus.
            if (contextBody.Count > 1 && "-" == contextBody[contextBody.Count - 2].Text)
            {
                if (contextBody.Count < 3 ||
                    (contextBody[contextBody.Count - 3].ElementType != LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.CONST &&
                    contextBody[contextBody.Count - 3].ElementType != LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER &&
                    contextBody[contextBody.Count - 3].Text != ")"))
                {
                    // Both inserts use Count - 2; after the first insert that index still lands
                    // right before the minus, giving "( 0 -". A bracket's ")" comes when it closes.
                    contextBody.Insert(contextBody.Count - 2, new LexiconSplitter.Element("(", LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.SEPERATOR));
                    contextBody.Insert(contextBody.Count - 2, new LexiconSplitter.Element("0", LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.CONST));
                    if ("(" == last.Text)
                    {
                        negativeDepths.Push(depth);
                    }
                    else
                    {
                        negativeClose = new LexiconSplitter.Element(")", LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.SEPERATOR);
                        contextBody.Add(negativeClose);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the tokens up to the first ";" out of context into contextBody and drops the ";"
        /// as well. Without a ";" the rest of context is used as the formula.
        /// </summary>
        public override void Parse(ref System.Collections.Generic.List<LexiconSplitter.Element> context)
        {
            contextBody = new List<LexiconSplitter.Element>();

            int semicolon = SyntaxChecker.GetInstance().FirstIndexOf(context, ";");

            if (-1 != semicolon)
            {
                for (int i = 0; i < semicolon; i++)
                {
                    contextBody.Add(context[0]);
                    context.RemoveAt(0);
                    processNegative(ref contextBody);
                }

                context.RemoveAt(0);
            }
            else
            {
                foreach (LexiconSplitter.Element e in context)
                {
                    contextBody.Add(e);
                    processNegative(ref contextBody);
                }

                context.Clear();
            }
        }

        /// <summary>
        /// Chooses the formula kind by shape: a single token, an assignment from a call, a plain
        /// assignment, a bare call, or else a boolean expression.
        /// </summary>
        public override void PushAsm(ref TVM vm)
        {
            List<TVM.Asm> asm = null;

            // A lone token is treated as a boolean variable test.
            if (contextBody.Count == 1)
            {
                asm = FormulaProcessor.GetInstance().BooleanVariable(ref contextBody);
            }
            else if (contextBody.Count > 3 &&
                    contextBody[1].Text == "=" &&
                    contextBody[2].ElementType == LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER &&
                    contextBody[3].Text == "(")
            {
                int ndx = SyntaxChecker.GetInstance().GetCloseBracketIndex(contextBody, 4, "(", ")");
                // Only "x = f(...)" with nothing after the closing bracket is a call assignment;
                // "x = f(a) + 1" falls through to AssignFormula.
                if (contextBody.Count - 1 == ndx)
                {
                    // Reorders "x = f ( args )" to "f ( x , args )", passing the target as the
                    // first call argument. With no arguments, "f ( x )" is left without a comma.
                    LexiconSplitter.Element temp = contextBody[0];
                    contextBody.RemoveRange(0, 2);
                    contextBody.Insert(2, temp);
                    if (4 != contextBody.Count)
                    {
                        LexiconSplitter.Element inserted = new LexiconSplitter.Element(",", LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.SEPERATOR);
                        contextBody.Insert(3, inserted);
                    }

                    asm = FormulaProcessor.GetInstance().FunctionCallFormula(ref contextBody);
                }
                else
                {
                    asm = FormulaProcessor.GetInstance().AssignFormula(ref contextBody);
                }
            }
            else if (contextBody[1].Text == "=")
            {
                asm = FormulaProcessor.GetInstance().AssignFormula(ref contextBody);
            }
            else if (contextBody[1].Text == "(" && SyntaxChecker.GetInstance().GetCloseBracketIndex(contextBody, 2, "(", ")") == (contextBody.Count - 1))
            {
                asm = FormulaProcessor.GetInstance().FunctionCallFormula(ref contextBody);
            }
            else
            {
                asm = FormulaProcessor.GetInstance().BooleanFormula(ref contextBody);
            }

            foreach (TVM.Asm a in asm)
            {
                vm.AsmPush(a);
            }
        }
    }
}

/*
 * Turns a script's token list into a tree of twigs, then emits TVM instructions from that tree.
 * Parsing is recursive: parseKeyword cuts a twig's tokens into head, body and tail, and hands the
 * unconsumed rest back through the ref list. parseBody then creates one child per leading keyword
 * until the body is used up. Code generation walks the tree in source order after ProcessIfElse
 * has closed open if chains, and jumps with unknown targets are registered with the BrokenTwig
 * singleton and patched when their block ends. Parse must run before PushAsm, and a function twig
 * expects an empty instruction list since it patches vm[0].
 */
using System;
using System.Collections.Generic;

namespace Twiggery
{
    #region Define Twig class

    public abstract class Twig
    {
        /// <summary>
        /// Tokens before the body: the keyword and, for headed twigs, everything through the head's
        /// ')'; parseHead later strips this down to the bare formula.
        /// </summary>
        protected List<LexiconSplitter.Element> contextHead;
        /// <summary>
        /// Body tokens with the outer '{' and '}' removed; parseBody consumes them child by child
        /// until none remain.
        /// </summary>
        protected List<LexiconSplitter.Element> contextBody;
        /// <summary>
        /// Filled only for do: the trailing while clause taken out of the remainder.
        /// </summary>
        protected List<LexiconSplitter.Element> contextTail;

        /// <summary>
        /// Formula twig compiled from the stripped head; the if, elseif and while emitters push its
        /// code before their jump test.
        /// </summary>
        protected Twig subTwigHead;
        /// <summary>
        /// Children in source order; it stays null until parseBody runs, which is why the base
        /// PushAsm checks it.
        /// </summary>
        protected List<Twig> subTwigBody;
        protected Twig subTwigTail;

        private string lastElem = string.Empty;

        #region Static functions

        /// <summary>
        /// Joins token texts with no separator, so the tokens a, &gt;, 1 give "a&gt;1"; the body
        /// and tail versions work the same way.
        /// </summary>
        public static string GetHeadText(Twig t)
        {
            string ret = "";
            foreach (var each in t.contextHead)
            {
                ret += each.Text;
            }
            return ret;
        }
        public static string GetBodyText(Twig t)
        {
            string ret = "";
            foreach (var each in t.contextBody)
            {
                ret += each.Text;
            }
            return ret;
        }
        public static string GetTailText(Twig t)
        {
            string ret = "";
            foreach (var each in t.contextTail)
            {
                ret += each.Text;
            }
            return ret;
        }

        #endregion

        #region Parse

        protected virtual void parseHead()
        {
            // Skip 'if', 'elseif' or 'while'
            // Expects the head to be keyword, "(", formula, ")". For "if ( a > 1 )" the formula
            // left is "a > 1".
            contextHead.RemoveRange(0, 2);// Head and '('
            contextHead.RemoveAt(contextHead.Count - 1);// ')'
            // Stand for head logic formula
            Twig formula = new TwigFormula();
            formula.Parse(ref contextHead);
            subTwigHead = formula;
        }
        protected virtual void parseBody()
        {
            // Stand for body logics
            subTwigBody = new List<Twig>();
            string bodyString;
            // Each child's Parse takes contextBody by ref and leaves in it only the tokens after
            // its own block, so the loop advances without an index.
            while (contextBody.Count > 0)
            {
                LexiconSplitter.Element e = contextBody[0];
                bodyString = e.Text;

                Twig bodyChild;
                // Dispatch looks only at the first token's text; anything that is not a listed
                // keyword, such as an assignment or a call, becomes a formula twig.
                switch (bodyString)
                {
                    case "if":
                        bodyChild = new TwigIf();
                        break;
                    case "elseif":
                        bodyChild = new TwigElseif();
                        break;
                    case "else":
                        bodyChild = new TwigElse();
                        break;
                    case "for":
                        bodyChild = new TwigFor();
                        break;
                    case "while":
                        bodyChild = new TwigWhile();
                        break;
                    case "do":
                        bodyChild = new TwigDoWhile();
                        break;
                    case "break":
                        bodyChild = new TwigBreak();
                        break;
                    case "continue":
                        bodyChild = new TwigContinue();
                        break;
                    case "return":
                        bodyChild = new TwigReturn();
                        break;
                    default:
                        bodyChild = new TwigFormula();
                        break;
                }
                bodyChild.Parse(ref contextBody);
                subTwigBody.Add(bodyChild);
                // Mark for process if-else block
                    lastElem = e.Text;
            }
        }
        protected virtual void parseTail()
        {
            // Skip 'if', 'elseif' or 'while'
            // Same layout as the head, taken from a do-while's trailing "while ( cond )".
            contextTail.RemoveRange(0, 2);// Head and '('
            contextTail.RemoveAt(contextTail.Count - 1);// ')'
            // Stand for head logic formula
            Twig formula = new TwigFormula();
            formula.Parse(ref contextTail);
            subTwigTail = formula;
        }

        /// <summary>
        /// Splits context into head, body and remainder; on return the caller's list is replaced by
        /// the remainder, which is how parsing moves on to the next sibling.
        /// </summary>
        protected virtual void parseKeyword(ref List<LexiconSplitter.Element> context, string headString)
        {
            #region RemoveComment
            // Find comments index
            List<int> comment = new List<int>();
            for (int i = 0; i < context.Count; i++)
            {
                // If not found, will be 'Other' type. Ignore this indexes.
                if (LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.COMMENT == context[i].ElementType)
                {
                    comment.Add(i);
                }
            }
            // Removed back to front so the indexes still waiting to be removed are not shifted by
            // earlier removals.
            for (int i = comment.Count - 1; i >= 0; i--)
            {
                context.RemoveAt(comment[i]);
            }
            #endregion

            // Phase contextHead and contextBody
            contextHead = new List<LexiconSplitter.Element>();
            contextBody = new List<LexiconSplitter.Element>();
            contextTail = new List<LexiconSplitter.Element>();
            // The keyword is always the first head token; all index searches below run on the list
            // without it.
            contextHead.Add(context[0]);
            context.RemoveAt(0);

            int logicFormulaRightBracketIndex = 0;
            // Conditional heads may hold nested brackets, so the matching ')' is searched from the
            // first '('; every other keyword takes the first ')'.
            if (headString == "if" || headString == "elseif" || headString == "while")
            {
                logicFormulaRightBracketIndex =
                    SyntaxChecker.GetInstance().FirstIndexOf(context, "(");
                logicFormulaRightBracketIndex =
                    SyntaxChecker.GetInstance().GetCloseBracketIndex(context, logicFormulaRightBracketIndex + 1, "(", ")");
            }
            else
            {
                logicFormulaRightBracketIndex =
                    SyntaxChecker.GetInstance().FirstIndexOf(context, ")");
            }
            
            int logicFormulaBodyLeftBracketIndex;
            int logicFormulaBodyRightBracketIndex;
            bool needToRemoveBrackets = true;
            // A bare else followed by one statement: the body runs from the first token to the
            // first ';'.
            if (headString == "else" && context[0].Text != "{")
            {
                #region Coding Style - just one body to this if block
                // Coding style clear that just one body to this if block
                logicFormulaBodyLeftBracketIndex = 0;
                logicFormulaBodyRightBracketIndex =
                    SyntaxChecker.GetInstance().FirstIndexOf(context, ";");
                needToRemoveBrackets = false;
                #endregion
            }
            else if (context[logicFormulaRightBracketIndex + 1].Text == "{"
                || (headString == "else" && context[0].Text == "{"))
            {
                #region The Normal
                // A braced body spans the first '{' through the '}' that closes it.
                logicFormulaBodyLeftBracketIndex =
                    SyntaxChecker.GetInstance().FirstIndexOf(context, "{");

                logicFormulaBodyRightBracketIndex =
                    SyntaxChecker.GetInstance().GetCloseBracketIndex(context,
                    logicFormulaBodyLeftBracketIndex + 1, "{", "}");
                #endregion
            }
            else if (headString == "do")
            {
                #region Do...While
                // do is handled the same way: first '{' through its closing '}'.
                logicFormulaBodyLeftBracketIndex =
                    SyntaxChecker.GetInstance().FirstIndexOf(context, "{");

                logicFormulaBodyRightBracketIndex =
                    SyntaxChecker.GetInstance().GetCloseBracketIndex(context,
                    logicFormulaBodyLeftBracketIndex + 1, "{", "}");
                #endregion
            }
            else
            {
                #region Coding Style - just one body to this if block - NO Need to remove brackets
                // Coding style clear that just one body to this if block
                logicFormulaBodyLeftBracketIndex =
                    logicFormulaRightBracketIndex + 1;
                // An unbraced single statement after the head's ')' runs up to the first ';' and
                // keeps its ';', since there are no braces to strip.
                logicFormulaBodyRightBracketIndex =
                    SyntaxChecker.GetInstance().FirstIndexOf(context, ";");
                needToRemoveBrackets = false;
                #endregion
            }

            // Moves everything before the body start into the head; afterwards the body starts at
            // index 0, while the right index still counts from the list before the move.
            for (int i = 0; i < logicFormulaBodyLeftBracketIndex; i++)
            {
                contextHead.Add(context[0]);
                context.RemoveAt(0);
            }
            List<LexiconSplitter.Element> tail = new List<LexiconSplitter.Element>();

            {
                // i minus the right index is the number of tokens after the body's last token in
                // the shifted list. For "if ( a > 1 ) { b = 1 ; } c = 2 ;", with ')' at 4 and '}'
                // at 10 counted after the keyword is removed: left is 5, the list then has 10
                // tokens, i is 14, and the loop moves c = 2 ; into tail.
                int i = context.Count + logicFormulaBodyLeftBracketIndex-1;
                for (int j = logicFormulaBodyRightBracketIndex; j < i; j++)
                {
                    // Taking tokens from the end and inserting each at the front keeps the tail in
                    // source order.
                    tail.Insert(0, context[context.Count - 1]);
                    context.RemoveAt(context.Count - 1);
                }
            }
            
            // remove the 'context' 'if' & '('  '{' and '}'
            if (needToRemoveBrackets)
            {
                // Drops the leading '{' and the trailing '}'.
                context.RemoveAt(0);
                context.RemoveAt(context.Count - 1);
            }
            foreach (LexiconSplitter.Element e in context)
            {
                contextBody.Add(e);
            }
            // A do body's while clause follows its closing '}', so it is found in the tail. For
            // the tail "while ( x < 3 ) ;" with '(' at 1 and ')' at 5, the bounds become 0 and 6.
            // contextTail then gets while ( x < 3 ), and the tail keeps only ';'.
            if (headString == "do")
            {
                int indexOfHeadStart = SyntaxChecker.GetInstance().FirstIndexOf(tail, "(");
                int indexOfHeadStopped = SyntaxChecker.GetInstance().GetCloseBracketIndex(tail, indexOfHeadStart + 1, "(", ")");
                
                indexOfHeadStart -= 1;
                indexOfHeadStopped += 1;

                contextTail.AddRange(tail.GetRange(indexOfHeadStart, indexOfHeadStopped - indexOfHeadStart));
                tail.RemoveRange(indexOfHeadStart, indexOfHeadStopped - indexOfHeadStart);
            }
            // Assigning the ref parameter hands the remaining tokens back to the caller.
            context = tail;
        }

        #endregion
        public virtual void Parse(ref List<LexiconSplitter.Element> context) { }

        /// <summary>
        /// Appends an empty else to every if chain that has an elseif but no else, because an
        /// elseif leaves its JF pending and its JMP in the true frame, and only an else resolves
        /// both. State 0 is outside a chain, 1 is after an if, and 2 is after one or more elseif.
        /// </summary>
        public void ProcessIfElse(Twig twig)
        {
            int nodeStatus = 0;
            for (int i = 0; i < twig.subTwigBody.Count; i++)
            {
                Twig currNode = twig.subTwigBody[i];
                if (0 == nodeStatus && currNode is TwigIf)
                {
                    nodeStatus += 1;
                }
                else if (1 == nodeStatus && currNode is TwigElseif)
                {
                    nodeStatus += 1;
                }
                else if (2 == nodeStatus && !(currNode is TwigElseif) && !(currNode is TwigElse))
                {
                    nodeStatus = 0;
                    Twig newNode = new TwigElse();
                    twig.subTwigBody.Insert(twig.subTwigBody.IndexOf(currNode), newNode);
                    // The else is inserted before currNode and i is moved to the new node, so the
                    // loop's i++ lands on currNode again; it is then judged in state 0 and can
                    // open a new chain if it is an if.
                    i = twig.subTwigBody.IndexOf(newNode);
                }
                else if (1 == nodeStatus && currNode is TwigElse)
                {
                    nodeStatus = 0;
                }
                else if (2 == nodeStatus && currNode is TwigElse)
                {
                    nodeStatus = 0;
                }
            }
            // A chain still open after the last child gets its else at the end.
            if (2 == nodeStatus)
            {
                Twig newNode = new TwigElse();
                twig.subTwigBody.Add(newNode);
            }
        }

        #region PushAsm to TVM's AsmFrame

        /// <summary>
        /// Closes if chains before emitting so that each child can rely on its siblings' order;
        /// twigs without a body emit nothing here.
        /// </summary>
        public virtual void PushAsm(ref TVM vm)
        {
            if (subTwigBody != null)
            {
                ProcessIfElse(this);
                foreach (Twig elem in subTwigBody)
                {
                    elem.PushAsm(ref vm);
                }
            }
        }

        #endregion
    }
    #region Implement Instances for Syntax & Logic

    #region Function twig

    public class TwigFunction : Twig
    {
        private string functionName;
        private List<string> functionArguments;
        public override void Parse(ref List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "function");
            parseBody();
            // Init Args
            this.functionName = this.contextHead[1].Text;
            this.functionArguments = new List<string>();
            // The head is function, name, '(' and then the arguments, so index 3 holds ')' when
            // there are none. Arguments sit at indexes 3, 5 and so on with separators between
            // them, so "function f ( a , b )" yields a and b, and the loop stops before the final
            // ')'.
            if (this.contextHead[3].Text != ")")
            {
                for (int i = 3; i < this.contextHead.Count - 1; i += 2)
                {
                    string functionArgument = this.contextHead[i].Text;
                    if (ScriptCommon.IsNumber(functionArgument))
                    {
                        throw new ScriptException("Invalid function argument identifier " + functionArgument);
                    }
                    else
                    {
                        this.functionArguments.Add(functionArgument);
                        // The returned index is discarded here.
                        SymbolTable.GetInstance().GetVariableIndex(functionArgument);
                    }
                }
            }
        }
        public override void PushAsm(ref TVM vm)
        {
            BrokenTwig.GetInstance().BlockBeginFunction(ref vm);
            // This HAL is expected to sit at index 0 so the variable count can be written into it
            // below.
            TVM.Asm asmHal = new TVM.HAL();
            vm.AsmPush(asmHal);
            base.PushAsm(ref vm);
            TVM.Asm asmHlt = new TVM.HLT();
            vm.AsmPush(asmHlt);
            // Runs after HLT is pushed, so return jumps resolve to that HLT.
            BrokenTwig.GetInstance().BlockEndFunction(ref vm);
            // Read after the body is emitted, so names registered during emission, such as a for
            // loop's counter, are included.
            int variableCount = SymbolTable.GetInstance().GetVariableCount();
            vm[0].Operand[0] = variableCount;
        }
    }

    #endregion

    #region If with single args

    public class TwigIf : Twig
    {
        // To check instance is single or with elseif or else
        private bool withoutElseifOrElse = true;
        public override void Parse(ref List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "if");
            // The token after this if's block decides whether it starts a chain; an if that ends
            // its list stays single.
            if (context.Count > 0)
            {
                withoutElseifOrElse = (context[0].Text != "elseif" && context[0].Text != "else");
            }
            parseHead();
            parseBody();
        }
        /// <summary>
        /// Emits head code, LAM, CE, JF and the body, then a JMP when a chain follows. In an
        /// if-else, the JF is patched to the else body's start and the JMP to the first instruction
        /// after the else.
        /// </summary>
        public override void PushAsm(ref TVM vm)
        {
            // Stack in asm for 'if', 'elseif' or 'else' block
            // for body can be jumped to their body
            BrokenTwig.GetInstance().BlockBeginIfElseFalse(ref vm);
            // if with elseif or else,
            // this body is not true condition, can pass nextBlock
            if (!withoutElseifOrElse)
            {
                // Stack in asm for true block can jumpped out
                // 'if'(which means 'if' body jumpped out)
                BrokenTwig.GetInstance().BlockBeginIfElseTrue(ref vm);
            }

            // Execution logic's head!!
            subTwigHead.PushAsm(ref vm);
            int re, rt;
            re = TVM.AM_IMD;
            rt = TVM.AM_STK;
            int lamMode = TVM.CombineAddressingMode(re, rt);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLam = new TVM.LAM();
            asmLam.Operand[0] = lamMode;
            #endregion
            vm.AsmPush(asmLam);

            #region Logic AnalysisMachine Asm
            TVM.Asm asmCe = new TVM.CE();
            asmCe.Operand[0] = 0;
            asmCe.Operand[1] = 0;
            #endregion
            vm.AsmPush(asmCe);

            // Record JMP Frame
            BrokenTwig.GetInstance().JumpIfElseFalse(vm.AsmCount);
            #region Jump false AsmCe result
            TVM.Asm asmJf = new TVM.JF();
            #endregion
            // The index was recorded before this push, so it is the JF's own position; its target
            // is set by the next elseif or else, or just below when the if is single.
            vm.AsmPush(asmJf);
            // Execution logic's body!!
            base.PushAsm(ref vm);
            // False if has elseif or else condition, need to be jump out
            if (!withoutElseifOrElse)
            {
                // Record JMP Frame, JumpElseBlock will over when process next 'else' or 'elseif'
                BrokenTwig.GetInstance().JumpIfElseTrue(vm.AsmCount);
                #region Jump false AsmCe result
                // Ends the true body; its target is set when the chain's else closes the true
                // frame.
                TVM.Asm asmJmp = new TVM.JMP();
                #endregion
                vm.AsmPush(asmJmp);
            }
            else
            {
                // A single if's JF jumps to the first instruction after its body.
                BrokenTwig.GetInstance().BlockEndIfElseFalse(ref vm, vm.AsmCount);
            }
        }
    }

    #endregion

    #region Elseif or else works after if

    public class TwigElseif : Twig
    {
        public override void Parse(ref List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "elseif");
            parseHead();
            parseBody();
        }
        /// <summary>
        /// First points the previous JF at this block's head code. It then repeats the if pattern
        /// and always ends with a JMP into the true frame that the preceding if opened;
        /// ProcessIfElse makes sure an else follows to resolve both.
        /// </summary>
        public override void PushAsm(ref TVM vm)
        {
            // Give the jump address to the previous IfElse block false operation
            BrokenTwig.GetInstance().BlockEndIfElseFalse(ref vm, vm.AsmCount);
            // Stack in asm for 'if', 'elseif' or 'else' block
            // for body can be jumped to their body
            BrokenTwig.GetInstance().BlockBeginIfElseFalse(ref vm);

            // Execution logic's head!!
            subTwigHead.PushAsm(ref vm);
            int re, rt;
            re = TVM.AM_IMD;
            rt = TVM.AM_STK;
            int lamMode = TVM.CombineAddressingMode(re, rt);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLam = new TVM.LAM();
            asmLam.Operand[0] = lamMode;
            #endregion
            vm.AsmPush(asmLam);

            #region Logic AnalysisMachine Asm
            TVM.Asm asmCe = new TVM.CE();
            asmCe.Operand[0] = 0;
            asmCe.Operand[1] = 0;
            #endregion
            vm.AsmPush(asmCe);

            // Record JMP Frame
            BrokenTwig.GetInstance().JumpIfElseFalse(vm.AsmCount);
            #region Jump false AsmCe result
            TVM.Asm asmJf = new TVM.JF();
            #endregion
            vm.AsmPush(asmJf);
            // Execution logic's body!!
            base.PushAsm(ref vm);

            // False if has elseif or else condition, need to be jump out
            // Record JMP Frame
            BrokenTwig.GetInstance().JumpIfElseTrue(vm.AsmCount);
            #region Jump false AsmCe result
            TVM.Asm asmJmp = new TVM.JMP();
            #endregion
            vm.AsmPush(asmJmp);
        }
    }

    #endregion

    #region Elseif or else works after if

    public class TwigElse : Twig
    {
        public override void Parse(ref List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "else");
            parseBody();
        }
        /// <summary>
        /// Resolves the last pending JF to this body's start; after the body, every JMP of the
        /// chain gets the first instruction past it, and the frame is popped.
        /// </summary>
        public override void PushAsm(ref TVM vm)
        {
            // Give the jump address to the previous IfElse block false operation
            BrokenTwig.GetInstance().BlockEndIfElseFalse(ref vm, vm.AsmCount);
            // Execution logic's body!!
            base.PushAsm(ref vm);
            // Give the jump address to the previous IfElse block true operation
            BrokenTwig.GetInstance().BlockEndIfElseTrue(ref vm, vm.AsmCount);
        }
    }

    #endregion

    #region Execution Logic's 'For' Loop

    public class TwigFor : Twig
    {
        public override void Parse(ref List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "for");
            parseBody();

            // Only head positions 2, 4, 6 and 8 are read, and the tokens between them are not
            // checked. "for ( i = 0 to 10 )" has 8 tokens and uses step 1; adding "step 2" makes
            // 10 tokens, with the step at index 8.
            id = this.contextHead[2].Text;
            from = this.contextHead[4].Text;
            to = this.contextHead[6].Text;
            if (8 == this.contextHead.Count)
            {
                // For Loop we can not ignore step
                step = "1";
            }
            else
            {
                step = this.contextHead[8].Text;
            }
        }
        /// <summary>
        /// Emits init, test, body, increment and a jump back to the test's LAM, so the bound is
        /// compared again on every pass.
        /// </summary>
        public override void PushAsm(ref TVM vm)
        {
            BrokenTwig.GetInstance().BlockBeginLoop(ref vm);
            // LAM [MEM][IMM]					; INIT id = from
            // MOV 0x0001 0x0002
            // LAM [MEM][IMM]					; Condition
            // CLE 0x0001 0x0003
            // JT 0x0005							; JUMP TO basic
            // JMP 0x0009							; BREAK JMP Place
            // [ Twig Body ]						; Test In Here
            // LAM [MEM][IMM]					; id+=step
            // ADD 0x0001 0x0004
            // LAM [IND][MEM]					
            // MOV 0x0001 0x0002
            // JMP 0x0003							; back to Condition; CONTINUE jumps to id+=step
            // Jump out of 'while' 'do-while' 'for' block
            float _id = SymbolTable.GetInstance().GetVariableIndex(id);
            // step must be a numeric literal or float.Parse throws FormatException; its sign
            // chooses the comparison below.
            float _step = float.Parse(step);
            // From Index(Init)
            float _from;
            // A numeric from becomes an immediate value; otherwise it is taken as a variable name
            // and its symbol index is used with RAM addressing. to follows the same rule.
            int from_re = ScriptCommon.IsNumber(from) ? TVM.AM_IMD : TVM.AM_RAM;
            int from_rt = TVM.AM_RAM;
            int initMode = TVM.CombineAddressingMode(from_re, from_rt);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLamInit = new TVM.LAM();
            asmLamInit.Operand[0] = initMode;
            #endregion
            vm.AsmPush(asmLamInit);
            _from = from_re == TVM.AM_IMD ? float.Parse(from) : SymbolTable.GetInstance().GetVariableIndex(from);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmMovInit = new TVM.MOV();
            asmMovInit.Operand[0] = _from;
            asmMovInit.Operand[1] = _id;
            #endregion
            vm.AsmPush(asmMovInit);

            // Loop Actived Addr
            int condition = vm.AsmCount;
            // To Index
            float _to;
            int to_re = ScriptCommon.IsNumber(to) ? TVM.AM_IMD : TVM.AM_RAM;
            int conditionMode = TVM.CombineAddressingMode(TVM.AM_RAM, to_re);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLamCondition = new TVM.LAM();
            asmLamCondition.Operand[0] = conditionMode;
            #endregion
            vm.AsmPush(asmLamCondition);
            _to = to_re == TVM.AM_IMD ? float.Parse(to) : SymbolTable.GetInstance().GetVariableIndex(to);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmCmp = null;
            // A step of 0 or more uses CLE and a negative step uses CGE, so step -1 compares id
            // with to through CGE.
            if (_step >= 0)
                asmCmp = new TVM.CLE();
            else
                asmCmp = new TVM.CGE();
            asmCmp.Operand[0] = _id;
            asmCmp.Operand[1] = _to;
            #endregion
            vm.AsmPush(asmCmp);

            // Record JMP Frame
            BrokenTwig.GetInstance().JumpBreak(vm.AsmCount);
            #region JumpTrue AsmCe result
            // This JT is registered as the loop's break jump, so BlockEndLoop overwrites its
            // operand 0 with breakAddr.
            TVM.Asm asmJt = new TVM.JT();
            asmJt.Operand[0] = 0;
            #endregion
            vm.AsmPush(asmJt);
            base.PushAsm(ref vm);
            // ADD id Step; continue jumps land here
            int stepAddr = vm.AsmCount;
            int addMode = TVM.CombineAddressingMode(TVM.AM_RAM, TVM.AM_IMD);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLamAdd = new TVM.LAM();
            asmLamAdd.Operand[0] = addMode;
            #endregion
            vm.AsmPush(asmLamAdd);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmAdd = new TVM.ADD();
            asmAdd.Operand[0] = _id;
            asmAdd.Operand[1] = _step;
            #endregion
            vm.AsmPush(asmAdd);
            // MOV id to 0x0000 to avoid Condition Changed
            int zero = 0;
            // With stack as source and RAM as target, the MOV puts the value left by ADD back into
            // the id variable.
            int movMode = TVM.CombineAddressingMode(TVM.AM_STK, TVM.AM_RAM);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLamMov = new TVM.LAM();
            asmLamMov.Operand[0] = movMode;
            #endregion
            vm.AsmPush(asmLamMov);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmMov = new TVM.MOV();
            asmMov.Operand[0] = zero;
            asmMov.Operand[1] = _id;
            #endregion
            vm.AsmPush(asmMov);

            // The closing JMP goes back to condition.
            #region JumpAbslute AsmJmp result
            TVM.Asm asmJmp = new TVM.JMP();
            asmJmp.Operand[0] = condition;
            #endregion
            vm.AsmPush(asmJmp);
            int breakAddr = vm.AsmCount;
            // Continue jumps get stepAddr rather than the test, so a continue still runs the
            // increment; break jumps get the address after the closing JMP.
            BrokenTwig.GetInstance().BlockEndLoop(ref vm, stepAddr, breakAddr);
        }

        /// <summary>
        /// Raw token texts from the head; they are only converted when PushAsm runs.
        /// </summary>
        private string id = "";
        private string from = "";
        private string to = "";
        private string step = "";
    }

    #endregion

    #region While

    public class TwigWhile : Twig
    {
        public override void Parse(ref List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "while");
            parseHead();
            parseBody();
        }
        public override void PushAsm(ref TVM vm)
        {
            BrokenTwig.GetInstance().BlockBeginLoop(ref vm);
            // Captured before the head code, so both the closing JMP and every continue evaluate
            // the condition expression again.
            int condition = vm.AsmCount;
            // Execution logic's head!!
            subTwigHead.PushAsm(ref vm);
            int re, rt;
            re = TVM.AM_IMD;
            rt = TVM.AM_STK;
            int lamMode = TVM.CombineAddressingMode(re, rt);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmLam = new TVM.LAM();
            asmLam.Operand[0] = lamMode;
            #endregion
            vm.AsmPush(asmLam);
            #region Logic AnalysisMachine Asm
            TVM.Asm asmCe = new TVM.CE();
            asmCe.Operand[0] = 0;
            asmCe.Operand[1] = 0;
            #endregion
            vm.AsmPush(asmCe);

            // Record JMP Frame for break
            // We need to know we should jump to HALT or 
            // return value of condition
            BrokenTwig.GetInstance().JumpBreak(vm.AsmCount);
            #region Jump false AsmCe result
            // The JF is registered as a break, so a false condition leaves through the same patch
            // as break statements: breakAddr, just past the closing JMP.
            TVM.Asm asmJf = new TVM.JF();
            #endregion
            vm.AsmPush(asmJf);
            // Execution logic's body!!
            base.PushAsm(ref vm);

            // While-loop block return back to judge the condition expression
            #region JumpAbslute asmJmp result
            TVM.Asm asmJmp = new TVM.JMP();
            asmJmp.Operand[0] = condition;
            #endregion
            vm.AsmPush(asmJmp);
            int breakAddr = vm.AsmCount;
            BrokenTwig.GetInstance().BlockEndLoop(ref vm, condition, breakAddr);
        }
    }

    #endregion

    #endregion

    #endregion
}

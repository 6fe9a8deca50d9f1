namespace Twiggery
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Compiles one formula (a condition, an assignment or a call) into TVM instructions that
    /// evaluate on the TVM stack, and writes the function and string names it meets into the
    /// tables of the TVM being compiled. Initialize must run before each compilation.
    /// </summary>
    public sealed class FormulaProcessor
    {
        private static FormulaProcessor self;

        /// <summary>
        /// Binary operators from the lowest precedence up; "not" binds tighter than all of them.
        /// </summary>
        private static readonly string[][] LEVELS = new string[][] {
            new string[] { "or" },
            new string[] { "and" },
            new string[] { "==", "~=", "<", ">", "<=", ">=" },
            new string[] { "+", "-" },
            new string[] { "*", "/", "%" } };

        private static readonly Dictionary<string, Type> OPERATORS = new Dictionary<string, Type> {
            { "or", typeof(TVM.OR) }, { "and", typeof(TVM.AND) },
            { "==", typeof(TVM.CE) }, { "~=", typeof(TVM.CNE) }, { "<", typeof(TVM.CL) },
            { ">", typeof(TVM.CG) }, { "<=", typeof(TVM.CLE) }, { ">=", typeof(TVM.CGE) },
            { "+", typeof(TVM.ADD) }, { "-", typeof(TVM.SUB) },
            { "*", typeof(TVM.MUL) }, { "/", typeof(TVM.DIV) }, { "%", typeof(TVM.MOD) } };

        private TVM vm;
        private List<TVM.Asm> asm;

        /// <summary>
        /// The expression being parsed, the index of its next token, and the token that errors
        /// point at when the expression is empty.
        /// </summary>
        private List<LexiconSplitter.Element> tokens;
        private int pos;
        private LexiconSplitter.Element anchor;

        private FormulaProcessor()
        {
        }

        public static FormulaProcessor GetInstance()
        {
            if (null == self)
            {
                self = new FormulaProcessor();
            }

            return self;
        }

        public void Initialize(ref TVM _vm)
        {
            vm = _vm;
        }

        /// <summary>
        /// A lone token, as in "while ( x )": its value is left on the stack top.
        /// </summary>
        public List<TVM.Asm> BooleanVariable(ref List<LexiconSplitter.Element> formula)
        {
            return BooleanFormula(ref formula);
        }

        /// <summary>
        /// Any expression: its value is left on the stack top.
        /// </summary>
        public List<TVM.Asm> BooleanFormula(ref List<LexiconSplitter.Element> formula)
        {
            begin();
            pushExpression(formula, formula[0]);
            return asm;
        }

        /// <summary>
        /// "x = expression": the value goes to x's cell and the stack is left as it was.
        /// </summary>
        public List<TVM.Asm> AssignFormula(ref List<LexiconSplitter.Element> formula)
        {
            begin();
            LexiconSplitter.Element target = formula[0];
            if (LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER != target.ElementType)
            {
                throw error("Invalid assignment target", target);
            }

            pushExpression(formula.GetRange(2, formula.Count - 2), formula[1]);
            TVM.Asm mov = new TVM.MOV();
            mov.Operand[1] = SymbolTable.GetInstance().GetVariableIndex(target.Text);
            emit(mov, TVM.AM_STK, TVM.AM_RAM);
            return asm;
        }

        /// <summary>
        /// "f ( a , b )": one ARG per argument in source order, then the CALL.
        /// </summary>
        public List<TVM.Asm> FunctionCallFormula(ref List<LexiconSplitter.Element> formula)
        {
            begin();
            pushCall(formula, null);
            return asm;
        }

        private void begin()
        {
            asm = new List<TVM.Asm>();
            SymbolTable.GetInstance().ResetRandomUniqueVariable();
        }

        private static ScriptException error(string message, LexiconSplitter.Element e)
        {
            return new ScriptException(message + ": " + e.Text, e.ScriptContextStart, e.ScriptContextEnd);
        }

        /// <summary>
        /// Sets the operand modes with a LAM, then pushes the instruction.
        /// </summary>
        private void emit(TVM.Asm instruction, int modeA, int modeB)
        {
            TVM.Asm lam = new TVM.LAM();
            lam.Operand[0] = TVM.CombineAddressingMode(modeA, modeB);
            asm.Add(lam);
            asm.Add(instruction);
        }

        private void pushValue(int mode, float value)
        {
            TVM.Asm mov = new TVM.MOV();
            mov.Operand[0] = value;
            emit(mov, mode, TVM.AM_STK);
        }

        private void pushArgument(int mode, float value)
        {
            TVM.Asm arg = new TVM.ARG();
            arg.Operand[0] = mode;
            arg.Operand[1] = value;
            asm.Add(arg);
        }

        /// <summary>
        /// An identifier is its variable's cell; a number, true or false an immediate.
        /// </summary>
        private static bool tryOperand(LexiconSplitter.Element e, out int mode, out float value)
        {
            mode = TVM.AM_IMD;
            value = 0;
            if (LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER == e.ElementType)
            {
                mode = TVM.AM_RAM;
                value = SymbolTable.GetInstance().GetVariableIndex(e.Text);
            }
            else if ("true" == e.Text)
            {
                value = 1;
            }
            else if ("false" != e.Text)
            {
                if (!ScriptCommon.IsNumber(e.Text))
                {
                    return false;
                }

                value = float.Parse(e.Text);
            }

            return true;
        }

        /// <summary>
        /// Evaluates the expression onto the stack. The parser state is saved, so an argument of a
        /// call inside an expression is parsed as an expression of its own.
        /// </summary>
        private void pushExpression(List<LexiconSplitter.Element> expression, LexiconSplitter.Element emptyAnchor)
        {
            List<LexiconSplitter.Element> outerTokens = tokens;
            int outerPos = pos;
            LexiconSplitter.Element outerAnchor = anchor;
            tokens = expression;
            pos = 0;
            anchor = emptyAnchor;

            parseLevel(0);
            if (pos < tokens.Count)
            {
                throw error("Unexpected token", tokens[pos]);
            }

            tokens = outerTokens;
            pos = outerPos;
            anchor = outerAnchor;
        }

        private void parseLevel(int level)
        {
            if (LEVELS.Length == level)
            {
                parseNot();
                return;
            }

            parseLevel(level + 1);
            while (pos < tokens.Count && Array.IndexOf(LEVELS[level], tokens[pos].Text) >= 0)
            {
                string op = tokens[pos++].Text;
                parseLevel(level + 1);
                // Both operands are on the stack; TVM puts them back in source order.
                emit((TVM.Asm)Activator.CreateInstance(OPERATORS[op]), TVM.AM_STK, TVM.AM_STK);
            }
        }

        private void parseNot()
        {
            if (pos < tokens.Count && "not" == tokens[pos].Text)
            {
                pos++;
                parseNot();
                emit(new TVM.NOT(), TVM.AM_STK, TVM.AM_STK);
            }
            else
            {
                parseOperand();
            }
        }

        private void parseOperand()
        {
            if (pos >= tokens.Count)
            {
                throw error("Missing operand after", 0 == tokens.Count ? anchor : tokens[tokens.Count - 1]);
            }

            LexiconSplitter.Element e = tokens[pos];
            int mode;
            float value;
            if ("(" == e.Text)
            {
                int close = closeBracket(tokens, pos + 1, e);
                pushExpression(tokens.GetRange(pos + 1, close - pos - 1), e);
                pos = close + 1;
            }
            else if (LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER == e.ElementType
                && pos + 1 < tokens.Count && "(" == tokens[pos + 1].Text)
            {
                // A call inside an expression returns through a temporary variable, which is
                // then read like any other.
                int close = closeBracket(tokens, pos + 2, tokens[pos + 1]);
                string temporary = SymbolTable.GetInstance().GetRandomUniqueVariable();
                pushCall(tokens.GetRange(pos, close - pos + 1), temporary);
                pushValue(TVM.AM_RAM, SymbolTable.GetInstance().GetVariableIndex(temporary));
                pos = close + 1;
            }
            else if (tryOperand(e, out mode, out value))
            {
                pushValue(mode, value);
                pos++;
            }
            else
            {
                throw error("Invalid operand", e);
            }
        }

        private static int closeBracket(List<LexiconSplitter.Element> list, int start, LexiconSplitter.Element open)
        {
            int close = SyntaxChecker.GetInstance().GetCloseBracketIndex(list, start, "(", ")");
            if (-1 == close)
            {
                throw error("Unmatched bracket", open);
            }

            return close;
        }

        /// <summary>
        /// Compiles "f ( args )", ending with its ")". A returnVariable is passed first, as
        /// "x = f ( args )" is.
        /// </summary>
        private void pushCall(List<LexiconSplitter.Element> call, string returnVariable)
        {
            LexiconSplitter.Element name = call[0];
            if (LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.IDENTIFIER != name.ElementType)
            {
                throw error("Invalid function name", name);
            }

            int argc = 0;
            if (null != returnVariable)
            {
                pushArgument(TVM.AM_RAM, SymbolTable.GetInstance().GetVariableIndex(returnVariable));
                argc++;
            }

            // Splits the arguments at the commas outside brackets.
            List<LexiconSplitter.Element> argument = new List<LexiconSplitter.Element>();
            int depth = 0;
            for (int i = 2; i < call.Count; i++)
            {
                LexiconSplitter.Element e = call[i];
                if (0 == depth && ("," == e.Text || (call.Count - 1 == i && 3 < call.Count)))
                {
                    pushArgument(argument, e);
                    argc++;
                    argument = new List<LexiconSplitter.Element>();
                    continue;
                }

                if ("(" == e.Text)
                {
                    depth++;
                }
                else if (")" == e.Text)
                {
                    depth--;
                }

                argument.Add(e);
            }

            int function = SymbolTable.GetInstance().GetFunctionIndex(name.Text);
            vm.FunctionCallTable[function] = name.Text;
            TVM.Asm callAsm = new TVM.CALL();
            callAsm.Operand[0] = function;
            callAsm.Operand[1] = argc;
            asm.Add(callAsm);
        }

        /// <summary>
        /// A string goes by its string-table index, a variable by its cell, a constant by value;
        /// any other expression is evaluated onto the stack first.
        /// </summary>
        private void pushArgument(List<LexiconSplitter.Element> argument, LexiconSplitter.Element end)
        {
            int mode;
            float value;
            if (1 == argument.Count && argument[0].Text.StartsWith("\"")
                && LexiconSplitter.Element.SCRIPT_ANALYSER_ELEMENT_TYPE.CONST == argument[0].ElementType)
            {
                string text = argument[0].Text.Trim('"');
                int index = SymbolTable.GetInstance().GetStringIndex(text);
                vm.StringTable[index] = text;
                pushArgument(TVM.AM_STR, index);
            }
            else if (1 == argument.Count && tryOperand(argument[0], out mode, out value))
            {
                pushArgument(mode, value);
            }
            else
            {
                pushExpression(argument, end);
                pushArgument(TVM.AM_STK, 0);
            }
        }
    }
}

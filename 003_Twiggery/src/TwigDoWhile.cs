namespace Twiggery
{
    /// <summary>
    /// Compiles "do { body } while (cond);" so the body always runs once before the condition is
    /// tested.
    /// </summary>
    public class TwigDoWhile : Twig
    {
        public override void Parse(ref System.Collections.Generic.List<LexiconSplitter.Element> context)
        {
            parseKeyword(ref context, "do");

            parseBody();

            parseTail();

            // parseKeyword hands the ";" after "while ( cond )" back; it ends this statement.
            if (0 < context.Count && ";" == context[0].Text)
            {
                context.RemoveAt(0);
            }
        }

        public override void PushAsm(ref TVM vm)
        {
            // Opens a loop block so break and continue jumps emitted inside the body can be
            // patched when the block closes.
            BrokenTwig.GetInstance().BlockBeginLoop(ref vm);

            // Address of the first body instruction, where a true condition jumps back to.
            int jumpBegin = vm.AsmCount;

            // push body
            base.PushAsm(ref vm);

            // The condition's first instruction, passed to BlockEndLoop for continue jumps.
            int condition = vm.AsmCount;
            subTwigTail.PushAsm(ref vm);

            int addrA = TVM.AM_IMD;
            int addrB = TVM.AM_STK;

            int addressingMode = TVM.CombineAddressingMode(addrA, addrB);

            // Sets the addressing mode for the following compare: constant operand A against the
            // stack top.
            TVM.Asm lam = new TVM.LAM();      // LAM
            lam.Operand[0] = addressingMode;
            vm.AsmPush(lam);

            TVM.Asm notEqual = new TVM.CNE();   // CNE
            notEqual.Operand[0] = 0;
            notEqual.Operand[1] = 0;

            vm.AsmPush(notEqual);

            TVM.Asm jumpIfTrue = new TVM.JF();                  // JF
            jumpIfTrue.Operand[0] = jumpBegin;
            vm.AsmPush(jumpIfTrue);

            int jumpEnd = vm.AsmCount;

            // Must come after the JF is pushed so jumpEnd is the address following the whole loop.
            BrokenTwig.GetInstance().BlockEndLoop(ref vm, condition, jumpEnd);
        }
    }
}

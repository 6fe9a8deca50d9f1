namespace Twiggery
{
    /// <summary>
    /// 'continue' Twig
    /// </summary>
    public class TwigContinue : Twig
    {
        /// <summary>
        /// Consumes "continue" and the token that follows it, expected to be ";".
        /// </summary>
        public override void Parse(ref System.Collections.Generic.List<LexiconSplitter.Element> context)
        {
            context.RemoveRange(0, 2);
        }

        public override void PushAsm(ref TVM vm)
        {
            // Records this JMP's address so it can be patched to the loop's continue target.
            BrokenTwig.GetInstance().JumpContinue(vm.AsmCount);

            // The current address set to zero because it will replace by actual blockend address
            // when the break parent block is pop up. Now, keep 0 and set up the container.
            TVM.Asm jmp = new TVM.JMP();
            vm.AsmPush(jmp);
        }
    }
}

namespace Twiggery
{
    /// <summary>
    /// 'return' Twig
    /// </summary>
    public class TwigReturn : Twig
    {
        /// <summary>
        /// Consumes "return" and the token that follows it, expected to be ";".
        /// </summary>
        public override void Parse(ref System.Collections.Generic.List<LexiconSplitter.Element> context)
        {
            context.RemoveRange(0, 2);
        }

        public override void PushAsm(ref TVM vm)
        {
            // Records this JMP's address so it can be patched to the end of the script or
            // function.
            BrokenTwig.GetInstance().JumpReturn(vm.AsmCount);

            // The current address set to zero because it will replace by actual blockend address
            // when the break parent block is pop up. Now, keep 0 and set up the container.
            TVM.Asm jmp = new TVM.JMP();
            vm.AsmPush(jmp);
        }
    }
}

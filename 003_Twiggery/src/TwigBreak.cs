namespace Twiggery
{
    /// <summary>
    /// 'break' Twig
    /// </summary>
    public class TwigBreak : Twig
    {
        /// <summary>
        /// Consumes "break" and the token that follows it, expected to be ";".
        /// </summary>
        public override void Parse(ref System.Collections.Generic.List<LexiconSplitter.Element> context)
        {
            context.RemoveRange(0, 2);
        }

        public override void PushAsm(ref TVM vm)
        {
            // Records this JMP's address so its target is patched when the enclosing loop block
            // ends.
            BrokenTwig.GetInstance().JumpBreak(vm.AsmCount);

            // The current address set to zero because it will replace by actual blockend address
            // when the break parent block is pop up. Now, keep 0 and set up the container.
            TVM.Asm jmp = new TVM.JMP();
            vm.AsmPush(jmp);
        }
    }
}

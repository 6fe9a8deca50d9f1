/*
 * Collects the indexes of jump instructions whose targets are not known when they are emitted, and
 * writes the targets into operand 0 once the enclosing block ends. Twig emitters record a jump by
 * its index just before pushing it. They then call the matching BlockEnd method, which pops the
 * recorded indexes and patches them. Loops and if chains nest by pushing one inner stack per
 * block. One shared instance serves all emitters, so Initialize resets it between compilations.
 */
using System;
using System.Collections.Generic;

namespace Twiggery
{
    public sealed class BrokenTwig
    {
        /// <summary>
        /// The single shared instance; its stacks keep their contents until Initialize clears them.
        /// </summary>
        private static BrokenTwig self;
        /// <summary>
        /// Indexes of return jumps, kept as one flat stack because every return in a function
        /// resolves to the same address.
        /// </summary>
        private Stack<int> stackReturn;
        /// <summary>
        /// One inner stack per open loop; the top one belongs to the innermost loop, so break and
        /// continue only ever reach that loop.
        /// </summary>
        private Stack<Stack<int>> stackBreak, stackContinue;
        /// <summary>
        /// Pending JF indexes of if and elseif heads; each BlockEndIfElseFalse pops exactly one of
        /// them.
        /// </summary>
        private Stack<int> stackIfElseBlockFalse;
        /// <summary>
        /// One frame per if chain, holding the JMP at the end of each true body; all of them get
        /// the same target when the chain ends.
        /// </summary>
        private Stack<Stack<int>> stackIfElseBlockTrue;
        private BrokenTwig()
        {
            stackReturn = new Stack<int>();
            stackBreak = new Stack<Stack<int>>();
            stackContinue = new Stack<Stack<int>>();
            stackIfElseBlockFalse = new Stack<int>();
            stackIfElseBlockTrue = new Stack<Stack<int>>();
        }
        public static BrokenTwig GetInstance()
        {
            if (self == null)
            {
                self = new BrokenTwig();
            }
            return self;
        }

        public void Initialize()
        {
            stackReturn.Clear();
            stackBreak.Clear();
            stackContinue.Clear();
            stackIfElseBlockFalse.Clear();
            stackIfElseBlockTrue.Clear();
        }

        public void BlockBeginFunction(ref TVM vm)
        {
        }
        public void BlockEndFunction(ref TVM vm)
        {
            // Block is end, so transfer the the true function call
            if (0 < stackIfElseBlockTrue.Count)
            {
                // A true frame still open at function end is closed with the address one past the
                // last instruction; only the top frame is handled here.
                BlockEndIfElseTrue(ref vm, vm.AsmCount);
            }
            int asmIndex;
            while (0 != stackReturn.Count)
            {
                // The target AsmCount - 1 is the HLT when this runs right after TwigFunction
                // pushes it.
                asmIndex = stackReturn.Pop();
                // Block is end, so the asm is goes to the end of basic block
                // The address operand should vary as the size of basic block
                vm[asmIndex].Operand[0] = vm.AsmCount - 1;
            }
        }

        public void BlockBeginLoop(ref TVM vm)
        {
            stackBreak.Push(new Stack<int>());
            stackContinue.Push(new Stack<int>());
        }
        public void BlockEndLoop(ref TVM vm, int condition, int outside)
        {
            int asmIndex;
            // Peek throws InvalidOperationException if no loop frame is open, so BlockBeginLoop
            // must come first.
            while (0 != stackBreak.Peek().Count)
            {
                asmIndex = stackBreak.Peek().Pop();
                vm[asmIndex].Operand[0] = outside;
            }
            stackBreak.Pop();
            while (0 != stackContinue.Peek().Count)
            {
                asmIndex = stackContinue.Peek().Pop();
                vm[asmIndex].Operand[0] = condition;
            }
            stackContinue.Pop();
        }

        public void JumpReturn(int asmIndex)
        {
            stackReturn.Push(asmIndex);
        }
        public void JumpBreak(int asmIndex)
        {
            stackBreak.Peek().Push(asmIndex);
        }
        public void JumpContinue(int asmIndex)
        {
            stackContinue.Peek().Push(asmIndex);
        }

        // For 'if' block to jump to the 'elseif' or 'else' block
        // or 'if'(used when 'if' is single) or 'else' block
        public void BlockBeginIfElseFalse(ref TVM vm)
        {
        }
        public void BlockEndIfElseFalse(ref TVM vm, int nextBlock)
        {
            int asmIndex = stackIfElseBlockFalse.Pop();
            vm[asmIndex].Operand[0] = nextBlock;
        }
        // For true block to jump out 'if' block
        // when 'elseif' or 'else' be found
        public void BlockBeginIfElseTrue(ref TVM vm)
        {
            stackIfElseBlockTrue.Push(new Stack<int>());
        }
        public void BlockEndIfElseTrue(ref TVM vm, int nextBlock)
        {
            int asmIndex;
            while (0 != stackIfElseBlockTrue.Peek().Count)
            {
                asmIndex = stackIfElseBlockTrue.Peek().Pop();
                vm[asmIndex].Operand[0] = nextBlock;
            }
            stackIfElseBlockTrue.Pop();
        }

        public void JumpIfElseFalse(int asmIndex)
        {
            stackIfElseBlockFalse.Push(asmIndex);
        }
        public void JumpIfElseTrue(int asmIndex)
        {
            stackIfElseBlockTrue.Peek().Push(asmIndex);
        }
    }
}

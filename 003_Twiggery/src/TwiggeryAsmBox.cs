/*
 * Shows a TVM's instruction list as a grid of address, instruction type name and up to two
 * operands. The parameterless Initialize adds the columns, and both constructors call it. Rows are
 * built only by Initialize(ref vm), which clears them and refills them from the machine's
 * instructions. For ordinary instructions, the operand text depends on the most recent LAM row
 * above. That row's combined addressing mode decides whether each operand prints as a memory slot,
 * a stack reference or a plain value.
 */
namespace Twiggery
{
    using System.Windows.Forms;

    /// <summary>
    /// Twiggery Assembly view
    /// </summary>
    public class TwiggeryAsmBox : ListView
    {
        private TVM tvm;

        /// <summary>
        /// Initializes a new instance of the TwiggeryAsmBox class.
        /// </summary>
        public TwiggeryAsmBox()
        {
            Initialize();
            FullRowSelect = true;
        }

        /// <summary>
        /// Initializes a new instance of the TwiggeryAsmBox class.
        /// </summary>
        /// <param name="vm">Twiggery Virtual Machine</param>
        public TwiggeryAsmBox(ref TVM vm)
        {
            // This only stores the machine; the grid stays empty until Initialize(ref vm) is
            // called.
            tvm = vm;
            Initialize();
            FullRowSelect = true;
        }

        public void Initialize(ref TVM vm)
        {
            tvm = vm;
            // Any exception while filling ends the refill silently and keeps the rows added before
            // it.
            try
            {
                Items.Clear();

                // Modes start at zero on each refill and carry from one LAM row to every later row
                // until the next LAM, so row order decides how operands print.
                int mode = 0;
                int modeA = 0;
                int modeB = 0;
                for (int i = 0; i < tvm.AsmCount; i++)
                {
                    ListViewItem lvi = new ListViewItem();
                    lvi.SubItems.Clear();
                    lvi.SubItems[0].Text = i.ToString();
                    lvi.SubItems.Add(tvm[i].GetType().Name);
                    if (tvm[i].GetType() == typeof(TVM.LAM))
                    {
                        // Operand 0 of LAM holds both modes; part 1 formats the first operand and
                        // part 0 formats the second.
                        mode = (int)tvm[i].Operand[0];
                        modeA = TVM.DepartAddressingMode(mode, 1);
                        modeB = TVM.DepartAddressingMode(mode, 0);
                        // The mode is shown as eight hex digits, for example 255 appears as
                        // 0x000000FF.
                        lvi.SubItems.Add("0x" + string.Format("{0:X8}", (int)tvm[i].Operand[0]));
                    }
                    else if (tvm[i].GetType() == typeof(TVM.CALL) || tvm[i].GetType() == typeof(TVM.ARG))
                    {
                        // CALL and ARG print both operands as raw numbers and ignore the current
                        // addressing mode.
                        lvi.SubItems.Add(tvm[i].Operand[0].ToString());
                        lvi.SubItems.Add(tvm[i].Operand[1].ToString());
                    }
                    else if (tvm[i].GetType() == typeof(TVM.JMP) || tvm[i].GetType() == typeof(TVM.JT) || tvm[i].GetType() == typeof(TVM.JF) || tvm[i].GetType() == typeof(TVM.HAL))
                    {
                        // Jump and halt rows show only their first operand, as a raw number.
                        lvi.SubItems.Add(tvm[i].Operand[0].ToString());
                    }
                    else if (tvm[i].Operand != null)
                    {
                        if (tvm[i].Operand.Length >= 1)
                        {
                            string lvistrA = null;
                            // A mode outside these three cases leaves the text null.
                            switch (modeA)
                            {
                                case TVM.AM_RAM:
                                    lvistrA = "[" + tvm[i].Operand[0].ToString() + "]";
                                    break;
                                case TVM.AM_STK:
                                    lvistrA = "[#]";
                                    break;
                                case TVM.AM_IMD:
                                    lvistrA = tvm[i].Operand[0].ToString();
                                    break;
                            }
                            lvi.SubItems.Add(lvistrA);
                        }

                        if (tvm[i].Operand.Length >= 2)
                        {
                            string lvistrB = null;
                            switch (modeB)
                            {
                                case TVM.AM_RAM:
                                    lvistrB = "[" + tvm[i].Operand[1].ToString() + "]";
                                    break;
                                case TVM.AM_STK:
                                    lvistrB = "[#]";
                                    break;
                                case TVM.AM_IMD:
                                    lvistrB = tvm[i].Operand[1].ToString();
                                    break;
                            }
                            lvi.SubItems.Add(lvistrB);
                        }
                    }

                    Items.Add(lvi);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends the four column headers; each call adds another set, and the constructors call
        /// it once.
        /// </summary>
        public void Initialize()
        {
            ColumnHeader chAddress = new ColumnHeader();
            chAddress.DisplayIndex = 0;
            chAddress.Text = "ADD";
            chAddress.Width = 50;
            ColumnHeader chInstruction = new ColumnHeader();
            chInstruction.DisplayIndex = 1;
            chInstruction.Text = "ASM";
            chInstruction.Width = 50;
            ColumnHeader chArgA = new ColumnHeader();
            chArgA.DisplayIndex = 2;
            chArgA.Text = "OP1";
            chArgA.Width = 90;
            ColumnHeader chArgB = new ColumnHeader();
            chArgB.DisplayIndex = 3;
            chArgB.Text = "OP2";
            chArgB.Width = 60;
            Columns.AddRange(new[] { chAddress, chInstruction, chArgA, chArgB });
        }
    }
}

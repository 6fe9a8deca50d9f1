/*
 * A two-column list view showing each entry of a VM's function call table next to its position.
 * The constructors add the columns, and Initialize(ref vm) replaces the rows with one per table
 * entry.
 */
using System;
using System.Windows.Forms;

namespace Twiggery
{
    // The List box for contain FunctionCallTable
    public class TwiggeryFunctionTableBox : ListView
    {
        private TVM tvm;
        public TwiggeryFunctionTableBox() : base() { this.Initialize(); }
        /// <summary>
        /// Only stores the VM; rows appear once Initialize(ref vm) is called.
        /// </summary>
        public TwiggeryFunctionTableBox(ref TVM vm) : base() { this.tvm = vm; this.Initialize(); }
        public void Initialize(ref TVM vm)
        {
            this.tvm = vm;
            // Any exception while filling ends the fill silently and keeps the rows already added.
            try
            {
                this.Items.Clear();
                for (int i = 0; i < tvm.FunctionCallTable.Length; i++)
                {
                    ListViewItem item = new ListViewItem();
                    item.SubItems.Clear();
                    item.SubItems[0].Text = i.ToString();
                    item.SubItems.Add(tvm.FunctionCallTable[i]);
                    this.Items.Add(item);
                }
            }
            catch (Exception){}
        }
        public void Initialize()
        {
            ColumnHeader chFunctionCallAddress = new ColumnHeader();
            chFunctionCallAddress.DisplayIndex = 0;
            chFunctionCallAddress.Text = "ADD";
            chFunctionCallAddress.Width = 50;

            ColumnHeader chFunctionCallName = new ColumnHeader();
            chFunctionCallName.DisplayIndex = 1;
            chFunctionCallName.Text = "Name";
            chFunctionCallName.Width = 200;

            this.Columns.AddRange(new ColumnHeader[] { chFunctionCallAddress, chFunctionCallName });
        }
    }
}

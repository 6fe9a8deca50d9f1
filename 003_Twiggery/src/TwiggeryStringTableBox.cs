/*
 * Shows a TVM's string table as a two-column list of index and string text. Both constructors add
 * the columns. Rows appear only after Initialize(ref vm) clears them and refills them from the
 * machine's StringTable array.
 */
namespace Twiggery
{
    using System.Windows.Forms;

    /// <summary>
    /// Twiggery string table view
    /// </summary>
    public class TwiggeryStringTableBox : ListView
    {
        private TVM tvm;

        /// <summary>
        /// Initializes a new instance of the TwiggeryStringTableBox class.
        /// </summary>
        public TwiggeryStringTableBox()
        {
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the TwiggeryStringTableBox class.
        /// </summary>
        /// <param name="vm">Twiggery Virtual Machine</param>
        public TwiggeryStringTableBox(ref TVM vm)
        {
            // This stores the machine without filling any rows.
            tvm = vm;
            Initialize();
        }

        public void Initialize(ref TVM vm)
        {
            tvm = vm;
            // Any exception during the refill is swallowed, which leaves the rows already added in
            // place.
            try
            {
                Items.Clear();

                for (int i = 0; i < tvm.StringTable.Length; i++)
                {
                    ListViewItem lvi = new ListViewItem();
                    lvi.SubItems.Clear();
                    // The row number is the string's position in StringTable.
                    lvi.SubItems[0].Text = i.ToString();
                    lvi.SubItems.Add(tvm.StringTable[i]);

                    Items.Add(lvi);
                }
            }
            catch
            {
            }
        }

        public void Initialize()
        {
            ColumnHeader chAddress = new ColumnHeader();
            chAddress.DisplayIndex = 0;
            chAddress.Text = "ADD";
            chAddress.Width = 50;
            ColumnHeader chString = new ColumnHeader();
            chString.DisplayIndex = 1;
            chString.Text = "String";
            chString.Width = 200;
            Columns.AddRange(new[] { chAddress, chString });
        }
    }
}

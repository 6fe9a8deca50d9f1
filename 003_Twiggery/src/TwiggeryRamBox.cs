/*
 * A ListView that shows a TVM's RAM as rows of address, value and notes. The parameterless
 * Initialize adds the three columns and, when a VM is set, one row per RAM cell. Initialize(ref
 * TVM) rebuilds the rows for a new VM without adding columns again. Refresh rewrites every row
 * from RAM and the symbol table, so the rows must already exist.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Twiggery
{
	public class TwiggeryRamBox : ListView
	{
		private TVM tvm;

		public TwiggeryRamBox() : base()
		{
			Initialize();
		}

		public TwiggeryRamBox( ref TVM vm) : base()
		{
			tvm = vm;
			Initialize();
		}

		public void Initialize(ref TVM vm)
		{
			tvm = vm;
			try {
				Items.Clear();
				for (int tLoc = 0; tLoc < tvm.RAM.Length; tLoc++) {
					ListViewItem tItem = new ListViewItem();
					tItem.SubItems.Clear();
					tItem.SubItems.Add( tvm.RAM[tLoc].ToString() );
					tItem.SubItems.Add( string.Empty );
					// The address is padded to four digits, e.g. 7 becomes 0007; Refresh uses the
					// same column layout.
					tItem.SubItems[0].Text = string.Format("{0:D4}", tLoc);
					this.Items.Add( tItem );	
				}
			}
			catch { 
			}

		}

		public void Initialize()
		{
			// SETTING UP THE LIST VIEW 
			ColumnHeader ADDRESS = new ColumnHeader();
			ADDRESS.DisplayIndex = 0;
			ADDRESS.Text = "ADD";
			ADDRESS.Width = 60;

			ColumnHeader DATA = new ColumnHeader();
			DATA.DisplayIndex = 1;
			DATA.Text = "Data";
			DATA.Width = 80;

			ColumnHeader LABEL = new ColumnHeader();
			LABEL.DisplayIndex = 2;
			LABEL.Text = "Notes";
			LABEL.Width = 100;

			this.Columns.AddRange( new ColumnHeader[]{ ADDRESS , DATA , LABEL } );

			// With no VM set, reading tvm.RAM throws, and the empty catch leaves the list with
			// columns but no rows.
			try {
				for (int tLoc = 0; tLoc < tvm.RAM.Length ; tLoc++) {
					ListViewItem tItem = new ListViewItem();
					tItem.SubItems.Clear();
					tItem.SubItems.Add( tvm.RAM[tLoc].ToString() );
					tItem.SubItems.Add(string.Empty);
					tItem.SubItems[0].Text = string.Format("{0:D4}", tLoc);
					this.Items.Add( tItem );	
				}
			}
			catch {
			}
		}

		public override void Refresh()
		{
			for ( int i = 0; i < tvm.RAM.Length; i++ ) {
				string e = SymbolTable.GetInstance().GetVariableUsage( i );
				this.Items[i].SubItems[2].Text = e;
				this.Items[i].SubItems[1].Text = tvm.RAM[i].ToString();
				this.Items[i].SubItems[0].Text = string.Format("{0:D4}" , i);
			}

			base.Refresh ();
		}
	}
}

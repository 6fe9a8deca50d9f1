using System;
using System.Windows.Forms;

namespace Twiggery
{
	/// <summary>
	/// The TextBox containing source code for that Script control.
	/// Also performs a light analysis, in that it colors the text
	/// in so that the code is easier to read.
	/// </summary>
	public sealed class ScriptTextBox : RichTextBox
	{
		private Timer timer;
		private LexiconSplitter lexicon;
		private ScriptAutoTipBox autoTip;
		private string foreCut;
		private bool analyzing = false;

		/// <summary>
		/// The Lexicon splitter for parsing through the source code text
		/// so that the RichTextBox may perform the syntax highlighting
		/// </summary>
		public LexiconSplitter Lexicon {
			get {
				return lexicon;
			}
		}

		/// <summary>
		/// The Smart box used to auto-complete words as they are typed
		/// </summary>
		public ScriptAutoTipBox AutoTip {
			get {
				return autoTip;
			}
		}

		protected override void WndProc(ref Message m)
		{
			// Paint messages are swallowed while analyzing, so the repeated Select and
			// SelectionColor calls during coloring do not redraw the box on each step.
			const int WM_PAINT = 0x000F;
			if (m.Msg == WM_PAINT) {
				// not painting after we start analyzing
				if (!analyzing) {
					base.WndProc (ref m);
				}
				else {
					m.Result = IntPtr.Zero;
					return;
				}
			}
			else {
				base.WndProc (ref m);
			}
		}

		/// <summary>
		/// Sets up a new ScriptTextBox.
		/// </summary>
		public ScriptTextBox()
		{
			// set up the real time analyzer
			lexicon = new LexiconSplitter();
			
			autoTip = new ScriptAutoTipBox();

			timer = new Timer();
			timer.Interval = 1000;
			timer.Enabled = false;
			timer.Tick += new EventHandler(this.timer_Tick);

			this.KeyDown += new KeyEventHandler(this.ScriptTextBox_KeyDown);
			this.LostFocus += new EventHandler(this.ScriptTextBox_LostFocus);
			this.MouseDown += new MouseEventHandler(this.ScriptTextBox_MouseDown);
		}

		private void ScriptTextBox_MouseDown(object sender, MouseEventArgs e)
		{
			autoTip.Visible = false;			
		}

		private void ScriptTextBox_LostFocus(object sender, EventArgs e)
		{
			autoTip.Visible = false;
		}

		/// <summary>
		/// While suggestions are shown, Up, Down, Enter, Escape and Space go to the tip box and are
		/// marked handled so the text box ignores them; Right is left to the text box.
		/// </summary>
		private void ScriptTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			if ( autoTip.Visible ) {
				switch ( e.KeyCode ) {
					case Keys.Right:
						break;

					case Keys.Up:
						autoTip.MoveUp();
						e.Handled = true;
						break;

					case Keys.Down:
						autoTip.MoveDown();
						e.Handled = true;
						break;

					case Keys.Enter:
						autoTip.BeSure(foreCut);
						e.Handled = true;
						break;

					case Keys.Escape:
					case Keys.Space:
						autoTip.Visible = false;
						e.Handled = true;
						break;
				}
			}
		}

		/// <summary>
		/// Attaches the auto-complete box to the given form.
		/// </summary>
		/// <param name="container">The form that hosts the auto-complete box.</param>
		public void Initialize(Form container)
		{
			autoTip.InitializeTwiggeryAutoTip(container, this);
		}

		/// <summary>
		/// This takes the text in the script code, and colors it according to the value in the Lexicon.
		/// </summary>
		/// <param name="all">Force coloring all the text, even if it has been previously colored.</param>
		public void ColorText(bool all)
		{
			// begin analyzing the file

			if ( analyzing ) {
				return;
			}

			// The flag also makes OnTextChanged and timer_Tick return at once, so selection and
			// color changes made here cannot start a nested coloring pass.
			analyzing = true;

			// Coloring moves the selection, so the caret and selection length are saved here and
			// restored afterwards.
			int selectionStart = this.SelectionStart;
			int selectionLength = this.SelectionLength;

			lexicon.Split( this.Text );
			
			foreach ( LexiconSplitter.Element e in lexicon.ElementList ) {
				// Without all, only the element that holds the caret is recolored: its start must
				// lie before the caret and its end at or after it.
				if ( (all) || (e.ScriptContextStart < this.SelectionStart) && (this.SelectionStart <= e.ScriptContextEnd)) {
					this.Select( e.ScriptContextStart, e.ScriptContextCount );					
					this.SelectionColor = e.TextColor;

					// Only a partial recolor of the word being typed asks for advice, and the word
					// is kept so Enter can hand it to BeSure.
					if ( !(all) && (autoTip.Advice( this.SelectedText )) ) {
						foreCut = this.SelectedText;
                    }
				}
			}

			// Restores the selection saved before coloring.
			this.Select( selectionStart , selectionLength );

			analyzing = false;
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			if ( analyzing ) {
				return;
			}

			// perform any lexical processing here; ColorText sets and clears the flag itself.
			// The timer is disabled before coloring, so each enable gives one full recolor.
			timer.Enabled = false;
			ColorText(true);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			if ( analyzing ) {
				return;
			}
			base.OnTextChanged (e);
			// Each edit recolors only the word at the caret; a full recolor needs ColorText(true).
			ColorText(false);
		}
	}
}

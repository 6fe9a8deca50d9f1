/*
 * Hosts the Twiggery script editor and a debugger around one TVM. The menus compile the editor's
 * text into that TVM, run or step it, and save either the script or the compiled image. Four list
 * views on tabs show the TVM's instructions, RAM, string table and function table. They are filled
 * after each compile and kept current by the TVM's tick event, which also selects the row at IP
 * and puts IP, SP and HP in the title. Plugins load from a Plugins folder beside the assembly, and
 * each function they register is added to the editor's auto-tips.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Twiggery;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Twiggery.Tests")]

namespace CodeLeaf
{
    /// <summary>
    /// The editor and debugger: the script on the left, the TVM views on tabs at the right.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// The form's single TVM is passed by ref to the views and to FormulaProcessor. Compile
        /// re-initializes this object in place and never replaces it, so the views built in
        /// InitializeComponent keep pointing at it.
        /// </summary>
        internal TVM tvm = new TVM();
        /// <summary>
        /// Null until a script is opened or saved, and set back to null by New; while it is null,
        /// Save goes to Save As.
        /// </summary>
        private string fileName;

        /// <summary>
        /// These are internal so the test assembly named in InternalsVisibleTo can read the editor
        /// and the views.
        /// </summary>
        internal ScriptTextBox scriptTextBox;
        internal TwiggeryAsmBox asmBox;
        internal TwiggeryRamBox ramBox;
        internal TwiggeryStringTableBox stringTableBox;
        internal TwiggeryFunctionTableBox functionTableBox;
        private TabControl tabViews;
        private MenuStrip menu;

        #region Windows.Form Initializer

        /// <summary>
        /// Wraps a view in a tab page and docks it to fill the page.
        /// </summary>
        private TabPage tabPage(string text, Control view)
        {
            TabPage page = new TabPage(text);
            view.Dock = DockStyle.Fill;
            page.Controls.Add(view);
            return page;
        }

        private ToolStripMenuItem menuItem(string text, EventHandler click)
        {
            return new ToolStripMenuItem(text, null, click);
        }

        /// <summary>
        /// The four list views share one setup: detail view with whole-row selection, and a
        /// selection that stays visible after they lose focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.scriptTextBox = new ScriptTextBox();
            this.asmBox = new TwiggeryAsmBox(ref tvm);
            this.ramBox = new TwiggeryRamBox(ref tvm);
            this.stringTableBox = new TwiggeryStringTableBox(ref tvm);
            this.functionTableBox = new TwiggeryFunctionTableBox(ref tvm);
            this.tabViews = new TabControl();
            this.menu = new MenuStrip();
            this.SuspendLayout();

            this.scriptTextBox.Dock = DockStyle.Fill;
            this.scriptTextBox.Font = new Font(FontFamily.GenericMonospace, 10F);
            this.scriptTextBox.AcceptsTab = true;
            foreach (ListView view in new ListView[] { asmBox, ramBox, stringTableBox, functionTableBox })
            {
                view.View = View.Details;
                view.FullRowSelect = true;
                view.HideSelection = false;
            }
            this.tabViews.Dock = DockStyle.Right;
            this.tabViews.Width = 300;
            this.tabViews.TabPages.AddRange(new TabPage[] {
                tabPage("Asm", asmBox), tabPage("RAM", ramBox),
                tabPage("Strings", stringTableBox), tabPage("Functions", functionTableBox) });

            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.AddRange(new ToolStripItem[] {
                menuItem("&New", this.menuNew_Click), menuItem("&Open...", this.menuOpen_Click),
                menuItem("&Save", this.menuSave_Click), menuItem("Save &As...", this.menuSaveAs_Click),
                menuItem("Save &Compiled...", this.menuSaveCompiled_Click), menuItem("E&xit", this.menuExit_Click) });
            ToolStripMenuItem script = new ToolStripMenuItem("&Script");
            script.DropDownItems.AddRange(new ToolStripItem[] {
                menuItem("&Compile", this.menuCompile_Click), menuItem("&Run", this.menuRun_Click),
                menuItem("S&tep", this.menuStep_Click), menuItem("St&op", this.menuStop_Click) });
            this.menu.Items.AddRange(new ToolStripItem[] { file, script });

            // The editor is added first so it fills what the tabs and the menu leave.
            this.Controls.Add(this.scriptTextBox);
            this.Controls.Add(this.tabViews);
            this.Controls.Add(this.menu);
            this.MainMenuStrip = this.menu;
            this.ClientSize = new Size(900, 600);
            this.Name = "FormMain";
            this.Text = "CodeLeaf";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        public FormMain()
        {
            // InitializeComponent has to run first, because the next lines use the editor it
            // creates.
            InitializeComponent();
            scriptTextBox.Initialize(this);
            tvm.TvmTickEvent += new TVM.DebugEventHandler(this.tvm_TvmTickEvent);

            // The handler is attached before LoadPlugins, so each function a plugin registers
            // while loading reaches the auto-tips. PluginFunctionsReachAutoComplete checks this
            // for sqrt.
            TVM.ClearPlugins();
            tvm.RemoteFunctionRegisted += new RemoteFunctionRegistedHandler(this.tvm_RemoteFunctionRegisted);
            // Beside CodeLeaf.exe, as Program has it; the assembly's path stays right when a test
            // host starts the form.
            TVM.LoadPlugins(new FileInfo(typeof(FormMain).Assembly.Location).Directory.FullName + "\\Plugins", tvm);
        }

        public FormMain(string fileName) : this()
        {
            // This call is not wrapped in tryShow, so a file that cannot be read makes the
            // constructor throw.
            openScript(fileName);
            // Mono drops colours set before the editor has its handle, so they are set again.
            this.Load += delegate { scriptTextBox.ColorText(true); };
        }

        private void tvm_RemoteFunctionRegisted(object sender, RemoteFunctionRegistedArgs args)
        {
            scriptTextBox.AutoTip.AddTip(new AutoTipItem(args.Name, args.Name, args.Plugin));
        }

        private void tvm_TvmTickEvent(object sender, TVM.DebugEventArgs e)
        {
            ramBox.Refresh();
            // Only an IP that has a row gets selected. Clearing the old selection first leaves
            // that row as the only one selected.
            if (e.IP < asmBox.Items.Count)
            {
                asmBox.SelectedIndices.Clear();
                asmBox.Items[e.IP].Selected = true;
                asmBox.Items[e.IP].EnsureVisible();
            }
            this.Text = string.Format("CodeLeaf - IP: {0} SP: {1} HP: {2}", e.IP, e.SP, e.HP);
        }

        /// <summary>
        /// The compile step: the editor's script becomes TVM code, and the views show it. Whatever
        /// the compiler throws is passed on.
        /// </summary>
        public void Compile()
        {
            // The text is split and checked before the TVM and the singletons are reset, so a
            // syntax error leaves the last compile in place. FormulaProcessor gets this TVM before
            // the parse because it writes function and string names into the TVM's tables.
            LexiconSplitter lexicon = new LexiconSplitter();
            lexicon.Split(scriptTextBox.Text);
            List<LexiconSplitter.Element> elements = lexicon.ElementList;
            SyntaxChecker.GetInstance().Check(ref elements);
            tvm.Initialize();
            SymbolTable.GetInstance().Initialize();
            BrokenTwig.GetInstance().Initialize();
            FormulaProcessor.GetInstance().Initialize(ref tvm);

            Twig function = new TwigFunction();
            function.Parse(ref elements);
            function.PushAsm(ref tvm);

            // The views are refilled only after the instructions are pushed, so a compile that
            // throws never reaches them.
            asmBox.Initialize(ref tvm);
            ramBox.Initialize(ref tvm);
            stringTableBox.Initialize(ref tvm);
            functionTableBox.Initialize(ref tvm);
        }

        /// <summary>
        /// Runs a menu's work and shows what it throws, selecting the script range it names.
        /// </summary>
        private void tryShow(MethodInvoker work)
        {
            try
            {
                work();
            }
            catch (Exception exc)
            {
                // In BadScriptsThrow, StartPosition is the index of the + and EndPosition is one
                // more, so exactly that character is selected. A negative StartPosition selects
                // nothing.
                ScriptException se = exc as ScriptException;
                if (null != se && se.StartPosition >= 0)
                {
                    scriptTextBox.Select(se.StartPosition, se.EndPosition - se.StartPosition);
                }
                ScriptCommon.Msg(exc.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void openScript(string path)
        {
            fileName = path;
            scriptTextBox.Text = File.ReadAllText(path);
            scriptTextBox.ColorText(true);
        }

        private void saveScript(string path)
        {
            fileName = path;
            File.WriteAllText(path, scriptTextBox.Text);
        }

        private string askFile(FileDialog dialog, string filter)
        {
            dialog.Filter = filter;
            // Returns null when the dialog is cancelled, and each caller checks for it.
            return DialogResult.OK == dialog.ShowDialog(this) ? dialog.FileName : null;
        }

        private void menuNew_Click(object sender, EventArgs e)
        {
            fileName = null;
            scriptTextBox.Clear();
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            string path = askFile(new OpenFileDialog(), "Twiggery Script (*.twg)|*.twg");
            if (null != path)
            {
                tryShow(delegate { openScript(path); });
            }
        }

        private void menuSave_Click(object sender, EventArgs e)
        {
            if (null == fileName)
            {
                menuSaveAs_Click(sender, e);
            }
            else
            {
                tryShow(delegate { saveScript(fileName); });
            }
        }

        private void menuSaveAs_Click(object sender, EventArgs e)
        {
            string path = askFile(new SaveFileDialog(), "Twiggery Script (*.twg)|*.twg");
            if (null != path)
            {
                tryShow(delegate { saveScript(path); });
            }
        }

        private void menuSaveCompiled_Click(object sender, EventArgs e)
        {
            string path = askFile(new SaveFileDialog(), "Twiggery Complied (*.tad)|*.tad");
            if (null != path)
            {
                // Dumps whatever the TVM holds now; it does not compile first.
                tryShow(delegate { tvm.Dump(path); });
            }
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuCompile_Click(object sender, EventArgs e)
        {
            tryShow(Compile);
        }

        private void menuRun_Click(object sender, EventArgs e)
        {
            // RAM is refreshed once more after Run returns. Step leaves the view updates to the
            // tick handler.
            tryShow(delegate { tvm.Run(); ramBox.Refresh(); });
        }

        private void menuStep_Click(object sender, EventArgs e)
        {
            tryShow(delegate { tvm.Step(); });
        }

        private void menuStop_Click(object sender, EventArgs e)
        {
            // Called directly, not through tryShow.
            tvm.Stop();
        }
    }
}

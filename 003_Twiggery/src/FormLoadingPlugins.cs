/*
 * A small fixed window showing a progress bar and the name of the plugin being loaded; callers
 * create it with the plugin count and call SetLoading once per plugin.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace Twiggery
{
    class FormLoadingPlugins : Form
    {
        private System.ComponentModel.IContainer components;
        private Label labelLoading;
        private ProgressBar progressBarLoading;

        #region Windows.Form Initializer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.labelLoading = new Label();
            this.progressBarLoading = new ProgressBar();
            this.SuspendLayout();
            
            this.labelLoading.AutoSize = true;
            this.labelLoading.Location = new Point(12, 9);
            this.labelLoading.Name = "labelLoading";
            this.labelLoading.Size = new System.Drawing.Size(65, 12);
            this.labelLoading.TabIndex = 0;
            this.labelLoading.Text = "Loading...";
            // progressBarLoading
            this.progressBarLoading.Location = new Point(12, 24);
            this.progressBarLoading.Name = "progressBarLoading";
            this.progressBarLoading.Size = new System.Drawing.Size(320, 13);
            this.progressBarLoading.TabIndex = 1;
            // FormLoadingPlugins
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 48);
            this.ControlBox = false;
            this.Controls.Add(this.progressBarLoading);
            this.Controls.Add(this.labelLoading);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FormLoadingPlugins";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Twiggery";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public FormLoadingPlugins(int total)
        {
            InitializeComponent();
            progressBarLoading.Maximum = total;
        }

        public void SetLoading(string name, int proc)
        {
            // proc must lie within 0..total, or ProgressBar.Value throws
            // ArgumentOutOfRangeException; DoEvents lets the window repaint while loading holds
            // the UI thread.
            progressBarLoading.Value = proc;
            labelLoading.Text = @"Loading plugin: " + name;
            Application.DoEvents();
        }
    }
}

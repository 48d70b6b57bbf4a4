/*
 * A small fixed-size window holding one progress bar. Callers set its maximum and value directly,
 * and WinForms rejects a Value outside 0 to Maximum with ArgumentOutOfRangeException, so the
 * maximum should be set first.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    public class ProgressForm : System.Windows.Forms.Form
    {
        public void SetMaximum(int value)
        {
            progressBar.Maximum = value;
        }

        public void SetValue(int value)
        {
            progressBar.Value = value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ProgressForm));
            this.progressBar = new System.Windows.Forms.ProgressBar();
            base.SuspendLayout();
            this.progressBar.Location = new System.Drawing.Point(8, 8);
            this.progressBar.Name = Localization.StringTable.DecodedString353();
            this.progressBar.Size = new System.Drawing.Size(267, 25);
            this.progressBar.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(282, 38);
            base.Controls.Add(this.progressBar);
            base.Icon = (System.Drawing.Icon)resources.GetObject(Localization.StringTable.DecodedString1());
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            base.Name = Localization.StringTable.DecodedString354();
            this.Text = Localization.StringTable.DecodedString355();
            base.ResumeLayout(false);
        }

        public ProgressForm()
        {
            this.InitializeComponent();
        }

        private System.ComponentModel.IContainer components;
        
        private System.Windows.Forms.ProgressBar progressBar;
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localization;

namespace App
{
    /// <summary>
    /// Text viewer form
    /// </summary>
    public class TextViewerForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private TextBox textBox1;

        /// <summary>
        /// Creates instance of form
        /// </summary>
        public TextViewerForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets displayed text
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void TextViewerForm_Load(object sender, EventArgs e)
        {
            // Setting Text here raises TextChanged, so the viewer opens already scrolled to the
            // end.
            textBox1.Text = StringTable.DecodedString288();
        }

        /// <summary>
        /// Scrolls text after text change 
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // scroll it automatically
            textBox1.SelectionStart = textBox1.Text.Length;
            // The caret is moved to the end first; ScrollToCaret then brings the last line into
            // view, whatever text is assigned.
            textBox1.ScrollToCaret();
        }

        /// <summary>
        /// Cleans up used resources
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose, not from the finalizer
            // path.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds form controls
        /// </summary>
        private void InitializeComponent()
        {
            textBox1 = new TextBox();
            SuspendLayout();
            // 
            // textBox1
            // 
            textBox1.Font = new Font(StringTable.DecodedString289(), 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            textBox1.Location = new Point(12, 12);
            textBox1.Multiline = true;
            textBox1.Name = StringTable.DecodedString8();
            textBox1.ReadOnly = true;
            textBox1.ScrollBars = ScrollBars.Vertical;
            textBox1.Size = new Size(1168, 761);
            textBox1.TabIndex = 0;
            textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
            // 
            // TextViewerForm
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1192, 785);
            Controls.Add(textBox1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodedString290();
            Text = StringTable.DecodedString291();
            Load += new EventHandler(TextViewerForm_Load);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

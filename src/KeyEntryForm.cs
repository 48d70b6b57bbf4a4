/*
 * Small dialog that reads a width and a height and asks the main form to resize its canvas. The
 * button, or Enter through AcceptButton, runs button1_Click. That handler parses both fields, asks
 * the main form to confirm discarding changes, calls TryResizeCanvas and then closes. The MainForm
 * given to the constructor is kept for those two calls.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localization;

namespace App
{
    /// <summary>
    /// Canvas size entry form
    /// </summary>
    public class KeyEntryForm : Form
    {
        private MainForm _m_main; /// main form instance
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Button button1;
        /// <summary>
        /// Holds the width, and it is first in the tab order.
        /// </summary>
        private TextBox textBox1;
        /// <summary>
        /// Holds the height.
        /// </summary>
        private TextBox textBox2;

        /// <summary>
        /// Creates instance of form
        /// </summary>
        /// <param name="c_main">Main form instance</param>
        public KeyEntryForm(MainForm c_main)
        {
            InitializeComponent();
            // Stored after the controls are built. It is used only by the click handler, which
            // cannot run before construction ends.
            _m_main = c_main;
        }

        /// <summary>
        /// Button press event 
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void button1_Click(object sender, EventArgs e)
        {
            // get size from fields
            uint f_width, f_height;
            // Both fields must parse as unsigned 32-bit numbers. Blank, negative or non-digit
            // input shows the error and keeps the dialog open. For example, "640" and "480" lead
            // to TryResizeCanvas(640, 480). If the user declines the discard prompt, the handler
            // returns early and the dialog stays open with the typed values.
            if (UInt32.TryParse(textBox1.Text, out f_width) && UInt32.TryParse(textBox2.Text, out f_height))
            {
                // confirm discarding changes, if not exit
                if (!_m_main.ConfirmDiscardChanges()) return;

                // resize canvas
                _m_main.TryResizeCanvas((int)f_width, (int)f_height);

                // exit 
                Close();
            }
            else
            {
                // show error
                MessageBox.Show(StringTable.DecodedString307());
            }
        }

        /// <summary>
        /// Cleans up used resources
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(KeyEntryForm));
            label1 = new Label();
            label2 = new Label();
            button1 = new Button();
            textBox1 = new TextBox();
            textBox2 = new TextBox();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(23, 15);
            label1.Name = StringTable.DecodedString14();
            label1.Size = new Size(44, 17);
            label1.TabIndex = 3;
            label1.Text = StringTable.DecodedString308();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(23, 40);
            label2.Name = StringTable.DecodedString16();
            label2.Size = new Size(49, 17);
            label2.TabIndex = 4;
            label2.Text = StringTable.DecodedString309();
            // 
            // button1
            // 
            button1.Location = new Point(183, 19);
            button1.Name = StringTable.DecodedString27();
            button1.Size = new Size(67, 37);
            button1.TabIndex = 2;
            button1.Text = StringTable.DecodedString310();
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // textBox1
            // 
            textBox1.Location = new Point(89, 16);
            textBox1.Name = StringTable.DecodedString8();
            textBox1.Size = new Size(71, 22);
            textBox1.TabIndex = 0;
            // 
            // textBox2
            // 
            textBox2.Location = new Point(89, 44);
            textBox2.Name = StringTable.DecodedString9();
            textBox2.Size = new Size(71, 22);
            textBox2.TabIndex = 1;
            // 
            // KeyEntryForm
            // 
            AcceptButton = button1;
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(267, 78);
            Controls.Add(textBox1);
            Controls.Add(textBox2);
            Controls.Add(button1);
            Controls.Add(label2);
            Controls.Add(label1);
            Icon = ((Icon)(resources.GetObject(StringTable.DecodedString1())));
            KeyPreview = true;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodedString311();
            Text = StringTable.DecodedString312();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

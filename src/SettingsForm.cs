/*
 * Edits the values held by a LicenseSettings instance. The constructor copies frame delay, repeat
 * count, pixel size, line joining, undo limit, license key and license code into the controls. It
 * also writes the given name and code into an information line. Save checks the four number fields
 * and writes them back through the setters. It replaces key and code only when both boxes hold
 * text, then calls SaveAll and closes. Exit closes without changing anything.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localization;

namespace App
{
    /// <summary>
    /// Configuration form
    /// </summary>
    public class SettingsForm : Form
    {
        /// <summary>
        /// This is the caller's own instance, so the setters called on Save change the caller's
        /// object as well as the registry.
        /// </summary>
        public LicenseSettings Settings; /// configuration instance
        private System.ComponentModel.IContainer components = null;
        private GroupBox groupBox1;
        private Label label1;
        private Button button2;
        private Button button1;
        private Label label2;
        /// <summary>
        /// Repeat count; read back by button2_Click in the same field.
        /// </summary>
        private TextBox textBox1;
        /// <summary>
        /// Frame delay.
        /// </summary>
        private TextBox textBox2;
        /// <summary>
        /// Pixel size.
        /// </summary>
        private TextBox textBox3;
        private Label label3;
        private GroupBox groupBox2;
        private Label label7;
        private GroupBox groupBox3;
        private CheckBox checkBox1;
        private Label label8;
        private LinkLabel linkLabel1;
        private GroupBox groupBox4;
        private Label label4;
        /// <summary>
        /// Undo limit.
        /// </summary>
        private TextBox textBox4;
        private GroupBox groupBox5;
        private Label label6;
        /// <summary>
        /// License code; multiline so a long code stays visible.
        /// </summary>
        private TextBox textBox5;
        private Label label5;
        /// <summary>
        /// License key.
        /// </summary>
        private TextBox textBox6;

        /// <summary>
        /// Creates instance of form
        /// </summary>
        /// <param name="c_configuration">Configuration instance</param>
        /// <param name="name">Name shown in the information line</param>
        /// <param name="code">Code shown in the information line</param>
        public SettingsForm(LicenseSettings c_configuration, string name, string code)
        {
            // init
            Settings = c_configuration; InitializeComponent();

            // set values from configuration
            textBox2.Text = c_configuration.GetFrameDelay().ToString();
            // Each number box is filled from the same setting that button2_Click later writes it
            // back to. Keep both sides paired when moving fields.
            textBox1.Text = c_configuration.GetRepeat().ToString();
            textBox3.Text = c_configuration.GetPixelSize().ToString();
            checkBox1.Checked = c_configuration.IsLineJoining();
            textBox4.Text = c_configuration.GetUndoLimit().ToString();
            // Replaces the placeholder text from InitializeComponent with the two prefix strings
            // joined to the name and code given by the caller.
            label7.Text = StringTable.DecodedString323() + name + StringTable.DecodedString324() + code;
            // The key goes to textBox6 and the code to textBox5, the same pairing that
            // button2_Click reads back.
            textBox6.Text = c_configuration.GetLicenseKey();
            textBox5.Text = c_configuration.GetLicenseCode();
        }

        /// <summary>
        /// Exit button click event
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void button1_Click(object sender, EventArgs e)
        {
            // quit form
            Close();

            // clean memory
            base.Dispose();
        }

        /// <summary>
        /// Save button click event
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void button2_Click(object sender, EventArgs e)
        {
            // validate fields
            uint f_repeat, f_delay, f_pixelSize, f_limit;
            // All four numbers must parse as unsigned and fit in an int before any setting changes;
            // one bad field leaves the configuration untouched.
            if (UInt32.TryParse(textBox1.Text, out f_repeat) && UInt32.TryParse(textBox2.Text, out f_delay) && UInt32.TryParse(textBox3.Text, out f_pixelSize) && UInt32.TryParse(textBox4.Text, out f_limit)
                && f_repeat <= int.MaxValue && f_delay <= int.MaxValue && f_pixelSize <= int.MaxValue && f_limit <= int.MaxValue)
            {
                // set values
                Settings.SetRepeat((int)f_repeat);
                // All four numbers have already passed the range check, so each cast to int keeps
                // its value.
                Settings.SetFrameDelay((int)f_delay);
                // SetPixelSize raises 0 to 1, so a pixel size of 0 is saved as 1.
                Settings.SetPixelSize((int)f_pixelSize);
                // The check box is saved on every successful Save, with no validation.
                Settings.SetLineJoining(checkBox1.Checked);
                Settings.SetUndoLimit((int)f_limit);
                
                // if present activation credentials
                if (textBox6.Text.Length != 0 && textBox5.Text.Length != 0)
                {
                    // set credentials
                    Settings.SetLicenseKey(textBox6.Text);
                    // Reached only when both boxes hold text, so clearing either box keeps both
                    // stored values rather than erasing them.
                    Settings.SetLicenseCode(textBox5.Text);
                }

                // save
                Settings.SaveAll();

                // quit form
                Close();

                // clean memory
                base.Dispose();
            }
            else
            {
                // show error
                MessageBox.Show(StringTable.DecodedString307());
            }
        }

        /// <summary>
        /// Link click event
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="e">Not used</param>
        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Passes the same string shown as the link text to Process.Start, which lets the shell
            // open it with its default handler.
            System.Diagnostics.Process.Start(StringTable.DecodedString325());
        }

        /// <summary>
        /// Cleans up used resources
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // The components container is never filled in InitializeComponent, so normally only
            // the base cleanup runs.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SettingsForm));
            groupBox1 = new GroupBox();
            textBox2 = new TextBox();
            label1 = new Label();
            label2 = new Label();
            textBox1 = new TextBox();
            textBox3 = new TextBox();
            label3 = new Label();
            button2 = new Button();
            button1 = new Button();
            groupBox2 = new GroupBox();
            label7 = new Label();
            groupBox3 = new GroupBox();
            checkBox1 = new CheckBox();
            label8 = new Label();
            linkLabel1 = new LinkLabel();
            groupBox4 = new GroupBox();
            label4 = new Label();
            textBox4 = new TextBox();
            groupBox5 = new GroupBox();
            label5 = new Label();
            textBox6 = new TextBox();
            label6 = new Label();
            textBox5 = new TextBox();
            groupBox1.SuspendLayout();
            groupBox2.SuspendLayout();
            groupBox3.SuspendLayout();
            groupBox4.SuspendLayout();
            groupBox5.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(textBox2);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(textBox1);
            groupBox1.Location = new Point(248, 10);
            groupBox1.Name = StringTable.DecodedString326();
            groupBox1.Size = new Size(204, 76);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = StringTable.DecodedString327();
            // 
            // textBox2
            // 
            textBox2.Location = new Point(157, 48);
            textBox2.Name = StringTable.DecodedString10();
            textBox2.Size = new Size(41, 22);
            textBox2.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(13, 48);
            label1.Name = StringTable.DecodedString14();
            label1.Size = new Size(136, 17);
            label1.TabIndex = 1;
            label1.Text = StringTable.DecodedString328();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(13, 21);
            label2.Name = StringTable.DecodedString16();
            label2.Size = new Size(79, 17);
            label2.TabIndex = 1;
            label2.Text = StringTable.DecodedString329();
            // 
            // textBox1
            // 
            textBox1.Location = new Point(157, 21);
            textBox1.Name = StringTable.DecodedString9();
            textBox1.Size = new Size(41, 22);
            textBox1.TabIndex = 0;
            // 
            // textBox3
            // 
            textBox3.Location = new Point(137, 29);
            textBox3.Name = StringTable.DecodedString8();
            textBox3.Size = new Size(33, 22);
            textBox3.TabIndex = 4;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(17, 29);
            label3.Name = StringTable.DecodedString18();
            label3.Size = new Size(114, 17);
            label3.TabIndex = 3;
            label3.Text = StringTable.DecodedString330();
            // 
            // button2
            // 
            button2.Location = new Point(132, 314);
            button2.Name = StringTable.DecodedString27();
            button2.Size = new Size(97, 41);
            button2.TabIndex = 2;
            button2.Text = StringTable.DecodedString331();
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // button1
            // 
            button1.Location = new Point(248, 314);
            button1.Name = StringTable.DecodedString29();
            button1.Size = new Size(97, 41);
            button1.TabIndex = 3;
            button1.Text = StringTable.DecodedString30();
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_Click);
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(label3);
            groupBox2.Controls.Add(textBox3);
            groupBox2.Location = new Point(25, 12);
            groupBox2.Name = StringTable.DecodedString332();
            groupBox2.Size = new Size(204, 74);
            groupBox2.TabIndex = 5;
            groupBox2.TabStop = false;
            groupBox2.Text = StringTable.DecodedString333();
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(30, 361);
            label7.Name = StringTable.DecodedString20();
            label7.Size = new Size(133, 17);
            label7.TabIndex = 6;
            label7.Text = StringTable.DecodedString334();
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(checkBox1);
            groupBox3.Location = new Point(25, 92);
            groupBox3.Name = StringTable.DecodedString335();
            groupBox3.Size = new Size(427, 52);
            groupBox3.TabIndex = 7;
            groupBox3.TabStop = false;
            groupBox3.Text = StringTable.DecodedString336();
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new Point(20, 21);
            checkBox1.Name = StringTable.DecodedString337();
            checkBox1.Size = new Size(324, 21);
            checkBox1.TabIndex = 0;
            checkBox1.Text = StringTable.DecodedString338();
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(47, 380);
            label8.Name = StringTable.DecodedString22();
            label8.Size = new Size(379, 17);
            label8.TabIndex = 8;
            label8.Text = StringTable.DecodedString339();
            // 
            // linkLabel1
            // 
            linkLabel1.AutoSize = true;
            linkLabel1.Location = new Point(141, 399);
            linkLabel1.Name = StringTable.DecodedString340();
            linkLabel1.Size = new Size(192, 17);
            linkLabel1.TabIndex = 9;
            linkLabel1.TabStop = true;
            linkLabel1.Text = StringTable.DecodedString325();
            linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(linkLabel1_LinkClicked);
            // 
            // groupBox4
            // 
            groupBox4.Controls.Add(label4);
            groupBox4.Controls.Add(textBox4);
            groupBox4.Location = new Point(25, 150);
            groupBox4.Name = StringTable.DecodedString341();
            groupBox4.Size = new Size(427, 52);
            groupBox4.TabIndex = 8;
            groupBox4.TabStop = false;
            groupBox4.Text = StringTable.DecodedString342();
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(17, 18);
            label4.Name = StringTable.DecodedString24();
            label4.Size = new Size(206, 17);
            label4.TabIndex = 5;
            label4.Text = StringTable.DecodedString343();
            // 
            // textBox4
            // 
            textBox4.Location = new Point(230, 18);
            textBox4.Name = StringTable.DecodedString11();
            textBox4.Size = new Size(70, 22);
            textBox4.TabIndex = 6;
            // 
            // groupBox5
            // 
            groupBox5.Controls.Add(label6);
            groupBox5.Controls.Add(textBox5);
            groupBox5.Controls.Add(label5);
            groupBox5.Controls.Add(textBox6);
            groupBox5.Location = new Point(25, 208);
            groupBox5.Name = StringTable.DecodedString344();
            groupBox5.Size = new Size(427, 100);
            groupBox5.TabIndex = 10;
            groupBox5.TabStop = false;
            groupBox5.Text = StringTable.DecodedString345();
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(39, 22);
            label5.Name = StringTable.DecodedString33();
            label5.Size = new Size(47, 17);
            label5.TabIndex = 7;
            label5.Text = StringTable.DecodedString346();
            // 
            // textBox6
            // 
            textBox6.Location = new Point(119, 22);
            textBox6.Name = StringTable.DecodedString12();
            textBox6.Size = new Size(253, 22);
            textBox6.TabIndex = 8;
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(39, 49);
            label6.Name = StringTable.DecodedString300();
            label6.Size = new Size(32, 17);
            label6.TabIndex = 9;
            label6.Text = StringTable.DecodedString347();
            // 
            // textBox5
            // 
            textBox5.Location = new Point(119, 49);
            textBox5.Multiline = true;
            textBox5.Name = StringTable.DecodedString13();
            textBox5.Size = new Size(293, 45);
            textBox5.TabIndex = 10;
            // 
            // SettingsForm
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(480, 421);
            Controls.Add(groupBox5);
            Controls.Add(groupBox4);
            Controls.Add(linkLabel1);
            Controls.Add(label8);
            Controls.Add(groupBox3);
            Controls.Add(label7);
            Controls.Add(groupBox2);
            Controls.Add(button1);
            Controls.Add(button2);
            Controls.Add(groupBox1);
            Icon = ((Icon)(resources.GetObject(StringTable.DecodedString1())));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodedString348();
            Text = StringTable.DecodedString214();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            groupBox4.ResumeLayout(false);
            groupBox4.PerformLayout();
            groupBox5.ResumeLayout(false);
            groupBox5.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

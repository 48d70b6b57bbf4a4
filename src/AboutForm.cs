/*
 * Shows an about window of ten labels whose names, texts and one font name come from StringTable,
 * and whose icon comes from the form's resources. The window stays on top and has no maximize or
 * minimize buttons. StatusLabel is the only public label, so other code can change its text after
 * construction.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localization;

namespace App
{
    /// <summary>
    /// About form
    /// </summary>
    public class AboutForm : Form
    {
        /// <summary>
        /// InitializeComponent never assigns this container, so it stays null unless other code
        /// fills it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        /// <summary>
        /// Public, unlike the other labels, so a caller can replace its initial text after creating
        /// the form.
        /// </summary>
        public Label StatusLabel;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;

        /// <summary>
        /// Creates instance of form
        /// </summary>
        public AboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Cleans up used resources
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed</param>
        protected override void Dispose(bool disposing)
        {
            // While components is null, only the base form's cleanup runs.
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AboutForm));
            label1 = new Label();
            label2 = new Label();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            StatusLabel = new Label();
            label6 = new Label();
            label7 = new Label();
            label8 = new Label();
            label9 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(109, 24);
            label1.Name = StringTable.DecodedString14();
            label1.Size = new Size(223, 17);
            label1.TabIndex = 0;
            label1.Text = StringTable.DecodedString292();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(82, 41);
            label2.Name = StringTable.DecodedString16();
            label2.Size = new Size(277, 17);
            label2.TabIndex = 1;
            label2.Text = StringTable.DecodedString293();
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(63, 79);
            label3.Name = StringTable.DecodedString18();
            label3.Size = new Size(318, 17);
            label3.TabIndex = 2;
            label3.Text = StringTable.DecodedString294();
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Font = new Font(StringTable.DecodedString295(), 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            label4.Location = new Point(195, 122);
            label4.Name = StringTable.DecodedString20();
            label4.Size = new Size(42, 17);
            label4.TabIndex = 3;
            label4.Text = StringTable.DecodedString296();
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(161, 149);
            label5.Name = StringTable.DecodedString22();
            label5.Size = new Size(102, 17);
            label5.TabIndex = 4;
            label5.Text = StringTable.DecodedString297();
            // 
            // StatusLabel
            // 
            StatusLabel.AutoSize = true;
            StatusLabel.Location = new Point(172, 171);
            StatusLabel.Name = StringTable.DecodedString24();
            StatusLabel.Size = new Size(81, 17);
            StatusLabel.TabIndex = 5;
            StatusLabel.Text = StringTable.DecodedString298();
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(128, 189);
            label6.Name = StringTable.DecodedString33();
            label6.Size = new Size(179, 17);
            label6.TabIndex = 6;
            label6.Text = StringTable.DecodedString299();
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(63, 233);
            label7.Name = StringTable.DecodedString300();
            label7.Size = new Size(304, 17);
            label7.TabIndex = 7;
            label7.Text = StringTable.DecodedString301();
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(75, 96);
            label8.Name = StringTable.DecodedString302();
            label8.Size = new Size(284, 17);
            label8.TabIndex = 8;
            label8.Text = StringTable.DecodedString303();
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(147, 7);
            label9.Name = StringTable.DecodedString304();
            label9.Size = new Size(139, 17);
            label9.TabIndex = 9;
            label9.Text = StringTable.DecodedString305();
            // 
            // AboutForm
            // 
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(433, 273);
            Controls.Add(label9);
            Controls.Add(label8);
            Controls.Add(label7);
            Controls.Add(label6);
            Controls.Add(StatusLabel);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(label2);
            Controls.Add(label1);
            Icon = ((Icon)(resources.GetObject(StringTable.DecodedString1())));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.DecodedString306();
            Text = StringTable.DecodedString48();
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

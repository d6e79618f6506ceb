using System;
using System.Drawing;
using System.Windows.Forms;

namespace QualeTor
{
    public partial class Form1 : Form
    {
        ProjectGrid projectGrid1;
        private Button button1;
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
            this.projectGrid1 = new QualeTor.ProjectGrid();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // projectGrid1
            // 
            this.projectGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.projectGrid1.Location = new System.Drawing.Point(0, 0);
            this.projectGrid1.Name = "projectGrid1";
            this.projectGrid1.Size = new System.Drawing.Size(818, 355);
            this.projectGrid1.TabIndex = 1;
            this.projectGrid1.UrlList = null;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(591, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(818, 355);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.projectGrid1);
            this.Name = "Form1";
            this.Text = "Test";
            this.ResumeLayout(false);

        }

        #region Designer

        private System.ComponentModel.IContainer components = null;
        #endregion
    }
}

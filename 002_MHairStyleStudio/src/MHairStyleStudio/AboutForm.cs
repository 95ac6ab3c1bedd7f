using System;
using System.Drawing;
using System.Windows.Forms;

namespace MHairStyleStudio
{
    /// <summary>
    /// Modal box opened from Help > About.
    /// </summary>
    public class AboutForm : Form
    {
        private Label labelTitle;
        private Label labelText;
        private Button buttonOK;

        public AboutForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.labelTitle = new Label();
            this.labelText = new Label();
            this.buttonOK = new Button();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new Font(this.Font.FontFamily, 12F, FontStyle.Bold);
            this.labelTitle.Location = new Point(12, 12);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Text = "Mod Studio";
            // 
            // labelText
            // 
            this.labelText.Location = new Point(12, 44);
            this.labelText.Name = "labelText";
            this.labelText.Size = new Size(340, 60);
            this.labelText.Text = "Makes skins, hair styles and colour schemes for the game. A saved mod is a folder under Mods.";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(277, 112);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // AboutForm
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonOK;
            this.ClientSize = new Size(364, 147);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelText);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

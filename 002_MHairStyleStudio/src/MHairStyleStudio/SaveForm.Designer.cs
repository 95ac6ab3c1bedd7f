#nullable disable
namespace MHairStyleStudio;

partial class SaveForm {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        labelName = new System.Windows.Forms.Label();
        textBoxName = new System.Windows.Forms.TextBox();
        checkBoxSkin = new System.Windows.Forms.CheckBox();
        checkBoxHairstyle = new System.Windows.Forms.CheckBox();
        checkBoxColorScheme = new System.Windows.Forms.CheckBox();
        groupBox1 = new System.Windows.Forms.GroupBox();
        buttonSave = new System.Windows.Forms.Button();
        buttonCancel = new System.Windows.Forms.Button();
        groupBox1.SuspendLayout();
        SuspendLayout();
        // 
        // labelName
        // 
        labelName.AutoSize = true;
        labelName.Location = new System.Drawing.Point(12, 21);
        labelName.Name = "labelName";
        labelName.Size = new System.Drawing.Size(35, 13);
        labelName.TabIndex = 0;
        labelName.Text = "Name";
        // 
        // textBoxName
        // 
        textBoxName.Location = new System.Drawing.Point(53, 18);
        textBoxName.Name = "textBoxName";
        textBoxName.Size = new System.Drawing.Size(242, 20);
        textBoxName.TabIndex = 1;
        textBoxName.TextChanged += textBoxName_TextChanged;
        // 
        // checkBoxSkin
        // 
        checkBoxSkin.AutoSize = true;
        checkBoxSkin.Location = new System.Drawing.Point(6, 23);
        checkBoxSkin.Name = "checkBoxSkin";
        checkBoxSkin.Size = new System.Drawing.Size(47, 17);
        checkBoxSkin.TabIndex = 2;
        checkBoxSkin.Text = "Skin";
        checkBoxSkin.UseVisualStyleBackColor = true;
        checkBoxSkin.CheckedChanged += checkBoxSkin_CheckedChanged;
        // 
        // checkBoxHairstyle
        // 
        checkBoxHairstyle.AutoSize = true;
        checkBoxHairstyle.Location = new System.Drawing.Point(6, 46);
        checkBoxHairstyle.Name = "checkBoxHairstyle";
        checkBoxHairstyle.Size = new System.Drawing.Size(66, 17);
        checkBoxHairstyle.TabIndex = 3;
        checkBoxHairstyle.Text = "Hairstyle";
        checkBoxHairstyle.UseVisualStyleBackColor = true;
        checkBoxHairstyle.CheckedChanged += checkBoxHairstyle_CheckedChanged;
        // 
        // checkBoxColorScheme
        // 
        checkBoxColorScheme.AutoSize = true;
        checkBoxColorScheme.Location = new System.Drawing.Point(6, 68);
        checkBoxColorScheme.Name = "checkBoxColorScheme";
        checkBoxColorScheme.Size = new System.Drawing.Size(90, 17);
        checkBoxColorScheme.TabIndex = 4;
        checkBoxColorScheme.Text = "Color scheme";
        checkBoxColorScheme.UseVisualStyleBackColor = true;
        checkBoxColorScheme.CheckedChanged += checkBoxColorScheme_CheckedChanged;
        // 
        // groupBox1
        // 
        groupBox1.Controls.Add(checkBoxSkin);
        groupBox1.Controls.Add(checkBoxColorScheme);
        groupBox1.Controls.Add(checkBoxHairstyle);
        groupBox1.Location = new System.Drawing.Point(15, 48);
        groupBox1.Name = "groupBox1";
        groupBox1.Size = new System.Drawing.Size(280, 98);
        groupBox1.TabIndex = 5;
        groupBox1.TabStop = false;
        groupBox1.Text = "Bundled elements";
        // 
        // buttonSave
        // 
        buttonSave.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        buttonSave.DialogResult = System.Windows.Forms.DialogResult.OK;
        buttonSave.Location = new System.Drawing.Point(139, 160);
        buttonSave.Name = "buttonSave";
        buttonSave.Size = new System.Drawing.Size(75, 23);
        buttonSave.TabIndex = 6;
        buttonSave.Text = "Save";
        buttonSave.UseVisualStyleBackColor = true;
        // 
        // buttonCancel
        // 
        buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        buttonCancel.Location = new System.Drawing.Point(220, 160);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new System.Drawing.Size(75, 23);
        buttonCancel.TabIndex = 7;
        buttonCancel.Text = "Cancel";
        buttonCancel.UseVisualStyleBackColor = true;
        // 
        // SaveForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(311, 195);
        Controls.Add(buttonCancel);
        Controls.Add(buttonSave);
        Controls.Add(groupBox1);
        Controls.Add(textBoxName);
        Controls.Add(labelName);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "SaveForm";
        SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        Text = "Save Mod";
        groupBox1.ResumeLayout(false);
        groupBox1.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Label labelName;
    private System.Windows.Forms.TextBox textBoxName;
    private System.Windows.Forms.CheckBox checkBoxSkin;
    private System.Windows.Forms.CheckBox checkBoxHairstyle;
    private System.Windows.Forms.CheckBox checkBoxColorScheme;
    private System.Windows.Forms.GroupBox groupBox1;
    private System.Windows.Forms.Button buttonSave;
    private System.Windows.Forms.Button buttonCancel;
}

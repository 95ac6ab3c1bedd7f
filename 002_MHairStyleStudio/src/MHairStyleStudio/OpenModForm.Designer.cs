#nullable disable
namespace MHairStyleStudio;

partial class OpenModForm {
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
        listBoxMods = new System.Windows.Forms.ListBox();
        labelMods = new System.Windows.Forms.Label();
        buttonCancel = new System.Windows.Forms.Button();
        buttonOpen = new System.Windows.Forms.Button();
        groupBoxModFiles = new System.Windows.Forms.GroupBox();
        labelFilesList = new System.Windows.Forms.Label();
        groupBoxModFiles.SuspendLayout();
        SuspendLayout();
        // 
        // listBoxMods
        // 
        listBoxMods.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
        listBoxMods.FormattingEnabled = true;
        listBoxMods.Location = new System.Drawing.Point(12, 38);
        listBoxMods.Name = "listBoxMods";
        listBoxMods.Size = new System.Drawing.Size(270, 329);
        listBoxMods.TabIndex = 0;
        listBoxMods.SelectedIndexChanged += listBoxMods_SelectedIndexChanged;
        listBoxMods.MouseDoubleClick += listBoxMods_MouseDoubleClick;
        // 
        // labelMods
        // 
        labelMods.AutoSize = true;
        labelMods.Location = new System.Drawing.Point(9, 14);
        labelMods.Name = "labelMods";
        labelMods.Size = new System.Drawing.Size(85, 13);
        labelMods.TabIndex = 1;
        labelMods.Text = "Mod sub-folders:";
        // 
        // buttonCancel
        // 
        buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        buttonCancel.Location = new System.Drawing.Point(449, 351);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new System.Drawing.Size(75, 23);
        buttonCancel.TabIndex = 2;
        buttonCancel.Text = "Cancel";
        buttonCancel.UseVisualStyleBackColor = true;
        // 
        // buttonOpen
        // 
        buttonOpen.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
        buttonOpen.DialogResult = System.Windows.Forms.DialogResult.OK;
        buttonOpen.Location = new System.Drawing.Point(368, 351);
        buttonOpen.Name = "buttonOpen";
        buttonOpen.Size = new System.Drawing.Size(75, 23);
        buttonOpen.TabIndex = 3;
        buttonOpen.Text = "Open";
        buttonOpen.UseVisualStyleBackColor = true;
        // 
        // groupBoxModFiles
        // 
        groupBoxModFiles.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
        groupBoxModFiles.Controls.Add(labelFilesList);
        groupBoxModFiles.Location = new System.Drawing.Point(288, 38);
        groupBoxModFiles.Name = "groupBoxModFiles";
        groupBoxModFiles.Size = new System.Drawing.Size(236, 278);
        groupBoxModFiles.TabIndex = 4;
        groupBoxModFiles.TabStop = false;
        groupBoxModFiles.Text = "Mod files";
        // 
        // labelFilesList
        // 
        labelFilesList.AutoSize = true;
        labelFilesList.Location = new System.Drawing.Point(7, 20);
        labelFilesList.Name = "labelFilesList";
        labelFilesList.Size = new System.Drawing.Size(35, 13);
        labelFilesList.TabIndex = 0;
        labelFilesList.Text = "label1";
        // 
        // OpenModForm
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        ClientSize = new System.Drawing.Size(536, 391);
        Controls.Add(groupBoxModFiles);
        Controls.Add(buttonOpen);
        Controls.Add(buttonCancel);
        Controls.Add(labelMods);
        Controls.Add(listBoxMods);
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "OpenModForm";
        SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        Text = "Open Mod Project";
        groupBoxModFiles.ResumeLayout(false);
        groupBoxModFiles.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion

    private System.Windows.Forms.ListBox listBoxMods;
    private System.Windows.Forms.Label labelMods;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Button buttonOpen;
    private System.Windows.Forms.GroupBox groupBoxModFiles;
    private System.Windows.Forms.Label labelFilesList;
}

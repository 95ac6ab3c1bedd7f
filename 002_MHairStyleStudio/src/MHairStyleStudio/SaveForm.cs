/*
 * Collects a mod name and which of three elements to bundle, and keeps Save disabled until the
 * choice is usable. Every change to the name or to a checkbox reruns the same check. The CheckBox
 * properties hand out the controls themselves, so the caller can preset or read their states.
 */
#nullable enable
using System;
using System.Windows.Forms;

namespace MHairStyleStudio;

public partial class SaveForm : Form {
    public string ModName {
        get => textBoxName.Text;
        set => textBoxName.Text = value;
    }

    public CheckBox CheckBoxSkin {
        get => checkBoxSkin;
        set => checkBoxSkin = value;
    }

    public CheckBox CheckBoxHairStyle {
        get => checkBoxHairstyle;
        set => checkBoxHairstyle = value;
    }

    public CheckBox CheckBoxColorScheme {
        get => checkBoxColorScheme;
        set => checkBoxColorScheme = value;
    }

    public SaveForm() {
        InitializeComponent();
        buttonSave.Enabled = false; // starts disabled, because there's no name by default
    }

    private void UpdateButtonEnabledState() {
        // Whitespace-only names count as empty, so "  " disables Save, while "Hair" with only Skin
        // checked enables it.
        if (textBoxName.Text.Trim().Length > 0)
            buttonSave.Enabled = checkBoxSkin.Checked || checkBoxHairstyle.Checked || checkBoxColorScheme.Checked;
        else
            buttonSave.Enabled = false;
    }

    private void textBoxName_TextChanged(object sender, EventArgs e) {
        UpdateButtonEnabledState();
    }

    private void checkBoxSkin_CheckedChanged(object sender, EventArgs e) {
        UpdateButtonEnabledState();
    }

    private void checkBoxHairstyle_CheckedChanged(object sender, EventArgs e) {
        UpdateButtonEnabledState();
    }

    private void checkBoxColorScheme_CheckedChanged(object sender, EventArgs e) {
        UpdateButtonEnabledState();
    }
}

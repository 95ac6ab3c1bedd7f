/*
 * Lets the user pick one mod folder under a given path. LoadModFolders fills the list box and
 * fullPaths side by side, so a list index maps to the same index in fullPaths. Selecting an entry
 * sets SelectedPath and lists that folder's files. Open, or a double-click, ends the dialog with
 * OK, and the caller then reads SelectedPath.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace MHairStyleStudio;

public partial class OpenModForm : Form {
    public string SelectedPath { get; set; }

    private List<string> fullPaths = new List<string>();

    public OpenModForm() {
        InitializeComponent();
        // Starts with nothing selected, so the file box is hidden and Open is disabled.
        DeselectMod();
    }

    public void LoadModFolders(string modPath) {
        listBoxMods.Items.Clear(); fullPaths.Clear();

        var directories = System.IO.Directory.GetDirectories(modPath);
        foreach (var d in directories) {
            var isWorkshop = false;
            var currentPath = d;
            // Follows the first subfolder down until it reaches a folder that has none, e.g.
            // modPath/123/MyMod is stored as that path and shown as "[Workshop] MyMod", while a
            // folder with no subfolders is listed as itself.
            while(true) {
                var dirs = System.IO.Directory.GetDirectories(currentPath);
                if (dirs.Length == 0)
                    break;
                currentPath = dirs[0];
                isWorkshop = true;
            }
            var directoryName = new DirectoryInfo(currentPath).Name;
            if (isWorkshop) directoryName = "[Workshop] " + directoryName;
            listBoxMods.Items.Add(directoryName);
            fullPaths.Add(currentPath);
        }
    }

    private void listBoxMods_SelectedIndexChanged(object sender, System.EventArgs e) {
        if (listBoxMods.SelectedItem == null) { DeselectMod(); return; }

        var index = listBoxMods.SelectedIndex;
        SelectMod(index);
    }

    void DeselectMod() {
        SelectedPath = null;
        groupBoxModFiles.Visible = false;
        buttonOpen.Enabled = false;
    }

    void SelectMod(int index) {
        SelectedPath = fullPaths[index];
        groupBoxModFiles.Visible = true;

        var fileList = "";
        var filePaths = System.IO.Directory.GetFiles(SelectedPath);
        foreach (var fp in filePaths) {
            var fileName = Path.GetFileName(fp);
            fileList += System.Environment.NewLine + "- " + fileName;
        }
        labelFilesList.Text = fileList;

        buttonOpen.Enabled = true;
        // A folder with no files keeps Open disabled, which also blocks the double-click route.
        if (filePaths.Length == 0) {
            buttonOpen.Enabled = false;
            labelFilesList.Text = "[ empty folder ]";
        }
    }

    private void listBoxMods_MouseDoubleClick(object sender, MouseEventArgs e) {
        if (listBoxMods.SelectedItem != null && buttonOpen.Enabled) {
            Close(); DialogResult = DialogResult.OK;
        }
    }
}

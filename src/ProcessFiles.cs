/*
 * Dialog that collects a list of input files and an existing output folder, then hands them to the
 * caller through GetFiles, Destination and ClearFirst after it closes with OK. The last export
 * folder and the last browsed directory are loaded from user settings on construction and written
 * back only when OK is pressed. UpdateButtons runs again after each change to the file list or the
 * folder text, so OK stays enabled only while a file is listed and the folder exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BelneLia.Ethylene.Furnace
{
    public partial class ProcessFiles : Form
    {
        public ProcessFiles()
        {
            InitializeComponent();

            BelneLia.Ethylene.Common.ECHelpSupport.SetConfigHelpTopic(this, "Generating_Regressions_from_Simulation_Files_Dialog_Box");

            // This replaces the designer default for the folder text. When the text actually
            // changes, TextChanged fires and the OK state is worked out again.
            tbOutput.Text = Properties.Settings.Default.RegressionProcessFilesExportFolder;
            openFileDialog1.InitialDirectory = Properties.Settings.Default.RegressionProcessFilesOpenFiles;
        }

        private void lbFiles_SelectedValueChanged(object sender, EventArgs e)
        {
            bRemove.Enabled = (lbFiles.SelectedIndices.Count > 0);
        }

        private void bRemove_Click(object sender, EventArgs e)
        {
            // Works from the highest selected index down so that each removal does not shift the
            // indices still waiting to be removed. With items 1 and 3 selected, 3 is removed
            // first, then 1.
            for (int pos = lbFiles.SelectedIndices.Count - 1; pos >= 0; pos--)
            {
                lbFiles.Items.RemoveAt(lbFiles.SelectedIndices[pos]);
            }
            UpdateButtons();
        }

        private void bAdd_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
            {
                // Files are added as picked, with no duplicate check, and the sorted list box puts
                // each one in its sorted place.
                lbFiles.Items.AddRange(openFileDialog1.FileNames);
                // Remembers the folder of FileName for the next browse; it is persisted only if
                // the dialog ends with OK.
                openFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
            }
            UpdateButtons();
        }

        private void bSelect_Click(object sender, EventArgs e)
        {
            exportFolderBrowse.SelectedPath = tbOutput.Text;
            if (exportFolderBrowse.ShowDialog(this) == DialogResult.OK)
            {
                tbOutput.Text = exportFolderBrowse.SelectedPath;
            }
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            // Settings are saved only on this path, so Cancel leaves the stored folders as they
            // were.
            DialogResult = DialogResult.OK;

            Properties.Settings.Default.RegressionProcessFilesExportFolder = tbOutput.Text;

            Properties.Settings.Default.RegressionProcessFilesOpenFiles = openFileDialog1.InitialDirectory;

            Properties.Settings.Default.Save();

            Close();
        }

        void UpdateButtons()
        {
            // Directory.Exists returns false for a folder that is missing or cannot be checked, so
            // such a path keeps OK disabled.
            bOk.Enabled = lbFiles.Items.Count > 0
                && tbOutput.Text.Length > 0
                && System.IO.Directory.Exists(tbOutput.Text);
        }

        private void tbOutput_TextChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        public List<string> GetFiles()
        {
            // Items come back in the list box's sorted order, not the order in which they were
            // added.
            List<string> files = new List<string>();
            for (int pos = 0; pos < lbFiles.Items.Count; pos++)
            {
                files.Add((string)lbFiles.Items[pos]);
            }
            return files;
        }

        public void SetFiles(List<string> files)
        {
            // A null list leaves the current entries untouched; otherwise the list is replaced,
            // not merged.
            if (files != null)
            {
                lbFiles.Items.Clear();
                foreach (string file in files)
                {
                    lbFiles.Items.Add(file);
                }
                UpdateButtons();
            }
        }

        public string Destination
        {
            get
            {
                return tbOutput.Text;
            }
        }

        public bool ClearFirst
        {
            get
            {
                return cbClear.Checked;
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            BelneLia.Ethylene.Common.ECHelpSupport.ShowConfigHelpTopic(this, "Generating_Regressions_from_Simulation_Files_Dialog_Box");
        }
    }
}

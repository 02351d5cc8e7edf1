namespace BelneLia.Ethylene.Furnace
{
    partial class ProcessFiles
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProcessFiles));
            this.gbInput = new System.Windows.Forms.GroupBox();
            this.bRemove = new System.Windows.Forms.Button();
            this.lbFiles = new System.Windows.Forms.ListBox();
            this.bAdd = new System.Windows.Forms.Button();
            this.gbOutput = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbClear = new System.Windows.Forms.CheckBox();
            this.tbOutput = new System.Windows.Forms.TextBox();
            this.bSelect = new System.Windows.Forms.Button();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.exportFolderBrowse = new System.Windows.Forms.FolderBrowserDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.btnHelp = new System.Windows.Forms.Button();
            this.gbInput.SuspendLayout();
            this.gbOutput.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbInput
            // 
            resources.ApplyResources(this.gbInput, "gbInput");
            this.gbInput.Controls.Add(this.bRemove);
            this.gbInput.Controls.Add(this.lbFiles);
            this.gbInput.Controls.Add(this.bAdd);
            this.gbInput.Name = "gbInput";
            this.gbInput.TabStop = false;
            // 
            // bRemove
            // 
            this.bRemove.Name = "bRemove";
            resources.ApplyResources(this.bRemove, "bRemove");
            this.bRemove.UseVisualStyleBackColor = true;
            this.bRemove.Click += new System.EventHandler(this.bRemove_Click);
            // 
            // lbFiles
            // 
            this.lbFiles.FormattingEnabled = true;
            resources.ApplyResources(this.lbFiles, "lbFiles");
            this.lbFiles.Name = "lbFiles";
            this.lbFiles.SelectionMode = System.Windows.Forms.SelectionMode.MultiSimple;
            this.lbFiles.Sorted = true;
            this.lbFiles.SelectedValueChanged += new System.EventHandler(this.lbFiles_SelectedValueChanged);
            // 
            // bAdd
            // 
            this.bAdd.Name = "bAdd";
            resources.ApplyResources(this.bAdd, "bAdd");
            this.bAdd.UseVisualStyleBackColor = true;
            this.bAdd.Click += new System.EventHandler(this.bAdd_Click);
            // 
            // gbOutput
            // 
            resources.ApplyResources(this.gbOutput, "gbOutput");
            this.gbOutput.Controls.Add(this.label1);
            this.gbOutput.Controls.Add(this.cbClear);
            this.gbOutput.Controls.Add(this.tbOutput);
            this.gbOutput.Controls.Add(this.bSelect);
            this.gbOutput.Name = "gbOutput";
            this.gbOutput.TabStop = false;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // cbClear
            // 
            resources.ApplyResources(this.cbClear, "cbClear");
            this.cbClear.Name = "cbClear";
            this.cbClear.UseVisualStyleBackColor = true;
            // 
            // tbOutput
            // 
            resources.ApplyResources(this.tbOutput, "tbOutput");
            this.tbOutput.Name = "tbOutput";
            this.tbOutput.Text = global::BelneLia.Ethylene.Furnace.Properties.Settings.Default.Test;
            this.tbOutput.TextChanged += new System.EventHandler(this.tbOutput_TextChanged);
            // 
            // bSelect
            // 
            this.bSelect.Name = "bSelect";
            resources.ApplyResources(this.bSelect, "bSelect");
            this.bSelect.UseVisualStyleBackColor = true;
            this.bSelect.Click += new System.EventHandler(this.bSelect_Click);
            // 
            // bOk
            // 
            this.bOk.Name = "bOk";
            resources.ApplyResources(this.bOk, "bOk");
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Name = "bCancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // exportFolderBrowse
            // 
            this.exportFolderBrowse.RootFolder = System.Environment.SpecialFolder.MyComputer;
            resources.ApplyResources(this.exportFolderBrowse, "exportFolderBrowse");
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Multiselect = true;
            this.openFileDialog1.SupportMultiDottedExtensions = true;
            resources.ApplyResources(this.openFileDialog1, "openFileDialog1");
            // 
            // btnHelp
            // 
            this.btnHelp.Name = "btnHelp";
            resources.ApplyResources(this.btnHelp, "btnHelp");
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // ProcessFiles
            // 
            this.AcceptButton = this.bOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bCancel;
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.gbOutput);
            this.Controls.Add(this.gbInput);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "ProcessFiles";
            this.ShowInTaskbar = false;
            this.gbInput.ResumeLayout(false);
            this.gbOutput.ResumeLayout(false);
            this.gbOutput.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox gbInput;
        private System.Windows.Forms.Button bAdd;
        private System.Windows.Forms.Button bRemove;
        private System.Windows.Forms.ListBox lbFiles;
        private System.Windows.Forms.GroupBox gbOutput;
        private System.Windows.Forms.CheckBox cbClear;
        private System.Windows.Forms.TextBox tbOutput;
        private System.Windows.Forms.Button bSelect;
        private System.Windows.Forms.Button bOk;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.FolderBrowserDialog exportFolderBrowse;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnHelp;
    }
}

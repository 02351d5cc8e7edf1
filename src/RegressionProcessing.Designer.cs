namespace BelneLia.Ethylene.Furnace
{
    partial class RegressionProcessing
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (toolTip1 != null)
            {
                toolTip1.RemoveAll();
                toolTip1 = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RegressionProcessing));
            this.label1 = new System.Windows.Forms.Label();
            this.bCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.furnaceType = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.regressionSet = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.regressionProgress = new BelneLia.Common.Library.ProgressBox();
            this.done = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader6 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.simulations = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.CloseButton = new System.Windows.Forms.Button();
            this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.status1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.lbFinishedEstimate = new System.Windows.Forms.Label();
            this.tbOptimisation = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.caseProgress = new BelneLia.Common.Library.ProgressBox();
            this.fileName = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // bCancel
            // 
            resources.ApplyResources(this.bCancel, "bCancel");
            this.bCancel.Name = "bCancel";
            this.toolTip1.SetToolTip(this.bCancel, resources.GetString("bCancel.ToolTip"));
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // furnaceType
            // 
            this.furnaceType.BackColor = System.Drawing.SystemColors.Control;
            this.furnaceType.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.furnaceType.ForeColor = System.Drawing.SystemColors.WindowText;
            resources.ApplyResources(this.furnaceType, "furnaceType");
            this.furnaceType.Name = "furnaceType";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // regressionSet
            // 
            this.regressionSet.BackColor = System.Drawing.SystemColors.Control;
            this.regressionSet.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.regressionSet.ForeColor = System.Drawing.SystemColors.WindowText;
            resources.ApplyResources(this.regressionSet, "regressionSet");
            this.regressionSet.Name = "regressionSet";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.regressionProgress);
            this.groupBox1.Controls.Add(this.done);
            this.groupBox1.Controls.Add(this.simulations);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // regressionProgress
            // 
            resources.ApplyResources(this.regressionProgress, "regressionProgress");
            this.regressionProgress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.regressionProgress.LineColour = System.Drawing.Color.Blue;
            this.regressionProgress.Name = "regressionProgress";
            this.regressionProgress.Prefix = "";
            this.regressionProgress.Suffix = "";
            // 
            // done
            // 
            this.done.Activation = System.Windows.Forms.ItemActivation.OneClick;
            resources.ApplyResources(this.done, "done");
            this.done.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader6,
            this.columnHeader5});
            this.done.GridLines = true;
            this.done.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.done.HotTracking = true;
            this.done.HoverSelection = true;
            this.done.MultiSelect = false;
            this.done.Name = "done";
            this.toolTip1.SetToolTip(this.done, resources.GetString("done.ToolTip"));
            this.done.UseCompatibleStateImageBehavior = false;
            this.done.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // columnHeader6
            // 
            resources.ApplyResources(this.columnHeader6, "columnHeader6");
            // 
            // columnHeader5
            // 
            resources.ApplyResources(this.columnHeader5, "columnHeader5");
            // 
            // simulations
            // 
            this.simulations.BackColor = System.Drawing.SystemColors.Control;
            this.simulations.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.simulations.ForeColor = System.Drawing.SystemColors.WindowText;
            resources.ApplyResources(this.simulations, "simulations");
            this.simulations.Name = "simulations";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // CloseButton
            // 
            resources.ApplyResources(this.CloseButton, "CloseButton");
            this.CloseButton.Name = "CloseButton";
            this.toolTip1.SetToolTip(this.CloseButton, resources.GetString("CloseButton.ToolTip"));
            this.CloseButton.UseVisualStyleBackColor = true;
            this.CloseButton.Click += new System.EventHandler(this.CloseButton_Click);
            // 
            // backgroundWorker
            // 
            this.backgroundWorker.WorkerReportsProgress = true;
            this.backgroundWorker.WorkerSupportsCancellation = true;
            this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker_DoWork);
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker_RunWorkerCompleted);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker_ProgressChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.status1});
            resources.ApplyResources(this.statusStrip1, "statusStrip1");
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.SizingGrip = false;
            // 
            // status1
            // 
            resources.ApplyResources(this.status1, "status1");
            this.status1.Name = "status1";
            this.status1.Spring = true;
            // 
            // lbFinishedEstimate
            // 
            resources.ApplyResources(this.lbFinishedEstimate, "lbFinishedEstimate");
            this.lbFinishedEstimate.Name = "lbFinishedEstimate";
            // 
            // tbOptimisation
            // 
            this.tbOptimisation.BackColor = System.Drawing.SystemColors.Control;
            this.tbOptimisation.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.tbOptimisation.ForeColor = System.Drawing.SystemColors.WindowText;
            resources.ApplyResources(this.tbOptimisation, "tbOptimisation");
            this.tbOptimisation.Name = "tbOptimisation";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // caseProgress
            // 
            resources.ApplyResources(this.caseProgress, "caseProgress");
            this.caseProgress.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.caseProgress.LineColour = System.Drawing.Color.Blue;
            this.caseProgress.Name = "caseProgress";
            this.caseProgress.Prefix = "";
            this.caseProgress.Suffix = "";
            // 
            // fileName
            // 
            this.fileName.AutoEllipsis = true;
            this.fileName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.fileName.ForeColor = System.Drawing.SystemColors.WindowText;
            resources.ApplyResources(this.fileName, "fileName");
            this.fileName.Name = "fileName";
            // 
            // RegressionProcessing
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.fileName);
            this.Controls.Add(this.caseProgress);
            this.Controls.Add(this.tbOptimisation);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.lbFinishedEstimate);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.regressionSet);
            this.Controls.Add(this.furnaceType);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.CloseButton);
            this.Controls.Add(this.bCancel);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "RegressionProcessing";
            this.ShowInTaskbar = false;
            this.Shown += new System.EventHandler(this.RegressionProcessing_Shown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button bCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label furnaceType;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label regressionSet;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label simulations;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ListView done;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button CloseButton;
        private System.ComponentModel.BackgroundWorker backgroundWorker;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel status1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label lbFinishedEstimate;
        private System.Windows.Forms.Label tbOptimisation;
        private System.Windows.Forms.Label label7;
        private BelneLia.Common.Library.ProgressBox regressionProgress;
        private BelneLia.Common.Library.ProgressBox caseProgress;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.Label fileName;
    }
}

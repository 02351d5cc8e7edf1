namespace BelneLia.Ethylene.Furnace
{
  partial class ComponentDistributionControl
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ListView lvComponents;
    private System.Windows.Forms.ColumnHeader columnHeader1;
    private System.Windows.Forms.ColumnHeader columnHeader2;
    private System.Windows.Forms.ListView lvFeedstock;
    private System.Windows.Forms.ColumnHeader columnHeader3;
    private System.Windows.Forms.ColumnHeader columnHeader4;
    private System.Windows.Forms.CheckBox cbNormalise;
    private System.Windows.Forms.SplitContainer splitContainer1;
    private System.Windows.Forms.Label lbLumps;
    private System.Windows.Forms.Panel panel1;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ComponentDistributionControl));
      this.lvComponents = new System.Windows.Forms.ListView();
      this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
      this.lvFeedstock = new System.Windows.Forms.ListView();
      this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
      this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
      this.cbNormalise = new System.Windows.Forms.CheckBox();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.lbLumps = new System.Windows.Forms.Label();
      this.panel1 = new System.Windows.Forms.Panel();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      // 
      // lvComponents
      // 
      this.lvComponents.Activation = System.Windows.Forms.ItemActivation.OneClick;
      this.lvComponents.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.columnHeader1,
        this.columnHeader2});
      resources.ApplyResources(this.lvComponents, "lvComponents");
      this.lvComponents.FullRowSelect = true;
      this.lvComponents.GridLines = true;
      this.lvComponents.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.lvComponents.HideSelection = false;
      this.lvComponents.MultiSelect = false;
      this.lvComponents.Name = "lvComponents";
      this.lvComponents.OwnerDraw = true;
      this.lvComponents.UseCompatibleStateImageBehavior = false;
      this.lvComponents.View = System.Windows.Forms.View.Details;
      this.lvComponents.ItemActivate += new System.EventHandler(this.lvComponents_SelectedIndexChanged);
      this.lvComponents.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.lvComponents_DrawSubItem);
      this.lvComponents.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.lvComponents_DrawColumnHeader);
      // 
      // columnHeader1
      // 
      resources.ApplyResources(this.columnHeader1, "columnHeader1");
      // 
      // columnHeader2
      // 
      resources.ApplyResources(this.columnHeader2, "columnHeader2");
      // 
      // lvFeedstock
      // 
      this.lvFeedstock.Activation = System.Windows.Forms.ItemActivation.OneClick;
      this.lvFeedstock.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.columnHeader3,
        this.columnHeader4});
      resources.ApplyResources(this.lvFeedstock, "lvFeedstock");
      this.lvFeedstock.FullRowSelect = true;
      this.lvFeedstock.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
      this.lvFeedstock.HideSelection = false;
      this.lvFeedstock.Name = "lvFeedstock";
      this.lvFeedstock.UseCompatibleStateImageBehavior = false;
      this.lvFeedstock.View = System.Windows.Forms.View.Details;
      this.lvFeedstock.ItemActivate += new System.EventHandler(this.lvFeedstock_SelectedIndexChanged);
      // 
      // columnHeader3
      // 
      resources.ApplyResources(this.columnHeader3, "columnHeader3");
      // 
      // columnHeader4
      // 
      resources.ApplyResources(this.columnHeader4, "columnHeader4");
      // 
      // cbNormalise
      // 
      resources.ApplyResources(this.cbNormalise, "cbNormalise");
      this.cbNormalise.Checked = true;
      this.cbNormalise.CheckState = System.Windows.Forms.CheckState.Checked;
      this.cbNormalise.Name = "cbNormalise";
      this.cbNormalise.UseVisualStyleBackColor = true;
      this.cbNormalise.CheckedChanged += new System.EventHandler(this.cbNormalise_CheckedChanged);
      // 
      // splitContainer1
      // 
      this.splitContainer1.BackColor = System.Drawing.SystemColors.ControlDark;
      resources.ApplyResources(this.splitContainer1, "splitContainer1");
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Control;
      this.splitContainer1.Panel1.Controls.Add(this.lvComponents);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Control;
      this.splitContainer1.Panel2.Controls.Add(this.lvFeedstock);
      this.splitContainer1.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
      // 
      // lbLumps
      // 
      resources.ApplyResources(this.lbLumps, "lbLumps");
      this.lbLumps.AutoEllipsis = true;
      this.lbLumps.Name = "lbLumps";
      // 
      // panel1
      // 
      this.panel1.Controls.Add(this.lbLumps);
      this.panel1.Controls.Add(this.cbNormalise);
      resources.ApplyResources(this.panel1, "panel1");
      this.panel1.Name = "panel1";
      // 
      // ComponentDistributionControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.splitContainer1);
      this.Controls.Add(this.panel1);
      this.Name = "ComponentDistributionControl";
      this.Resize += new System.EventHandler(this.ComponentDistributionControl_Resize);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
    }
  }
}

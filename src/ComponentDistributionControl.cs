/*
 * Shows, for each component, how its values spread across a set of feedstocks, and suggests extra
 * blended feedstocks that fill large gaps. SetDistributions runs ComponentDistributions.Process,
 * which names each distribution, drops constant ones and may merge correlated ones into lumps, and
 * then lists the components in Sorter order. Each component row is owner-drawn as a line from
 * minimum to maximum with one mark per feedstock. Activating a row lists its feedstocks by value,
 * and activating a feedstock circles it in every row. The blend search reads the data given to
 * SetDistributions and adds midpoint feedstocks to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Globalization;

namespace BelneLia.Ethylene.Furnace
{
  /// <summary>
  /// A control for showing component distribution in a collection of feedstocks.
  /// </summary>
  public partial class ComponentDistributionControl : UserControl
  {
    #region Private Fields

    /// <summary>
    /// Distribution read by CompareFeedstocks. It is set just before a List.Sort and cleared right
    /// after, because the comparison method receives only the two names.
    /// </summary>
    private ComponentDistribution _sort;
    private ComponentDistributions _data;
    /// <summary>
    /// Name of the feedstock chosen in lvFeedstock. Null or empty means no feedstock is circled
    /// when rows are drawn.
    /// </summary>
    private string _feedstock;

    #endregion

    #region Public Constructor

    public ComponentDistributionControl()
    {
      InitializeComponent();
    }

    private void ComponentDistributionControl_Resize(object sender, EventArgs e)
    {
      ResizeColumns();
    }

    #endregion

    #region Private Methods


    /// <summary>
    /// Stretches the second column of each list to take whatever client width the first column
    /// leaves. It is called on resize and when the splitter moves.
    /// </summary>
    private void ResizeColumns()
    {
      lvFeedstock.Columns[1].Width = lvFeedstock.ClientSize.Width - lvFeedstock.Columns[0].Width;
      lvComponents.Columns[1].Width = lvComponents.ClientSize.Width - lvComponents.Columns[0].Width;
    }

    #endregion

    /// <summary>
    /// Keeps a reference to data and processes it in place, so constant components are removed
    /// before listing and, when lumping is configured, correlated ones are replaced. Each row
    /// carries its ComponentDistribution in Tag, plus an empty second cell that
    /// lvComponents_DrawSubItem paints. Rows end up ordered with the widest range first.
    /// </summary>
    public void SetDistributions(ComponentDistributions data)
    {
      _data = data;
      _data.Process();

      // The feedstock list belongs to the previous selection, so it is emptied as well.
      lvFeedstock.Items.Clear();
      lvComponents.BeginUpdate();
      try
      {
        lvComponents.Items.Clear();
        foreach (string name in _data.Keys)
        {
          ListViewItem item = new ListViewItem(name);
          item.Tag = _data[name];
          item.SubItems.Add(string.Empty);
          lvComponents.Items.Add(item);
        }
        
        lvComponents.ListViewItemSorter = new Sorter();
        lvComponents.Sort();
      }
      finally
      {
        lvComponents.EndUpdate();
      }
    }

    /// <summary>
    /// Paints each cell. The name column gets the selection highlight and focus rectangle. The
    /// second column is drawn as a horizontal scale for the row's distribution.
    /// </summary>
    private void lvComponents_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
    {
      e.DrawBackground();

      if (e.ColumnIndex == 0)
      {
        if (e.Item.Selected)
          e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
        e.DrawFocusRectangle(e.Bounds);
        e.DrawText();
        return;
      }

      ComponentDistribution distribution = (ComponentDistribution)e.Item.Tag;
      double fmin, fmax;

      // When normalised, the scale spans this component's own minimum to maximum, so its line
      // fills the width; a zero range is widened by 1 to avoid dividing by zero. Otherwise every
      // row shares a fixed 0 to 100 scale.
      if (cbNormalise.Checked)
      {
        fmin = distribution.Minimum;
        fmax = distribution.Maximum;
        if (fmax <= fmin)
          fmax = fmin + 1;
      }
      else
      {
        fmin = 0.0;
        fmax = 100.0;
      }

      double factor;
      // radius is a quarter of the row height, and the scale is inset by two radii at each end so
      // marks at the extremes stay inside the cell. Example: bounds 100..300 wide and 16 high give
      // radius 4, left 108 and right 292. On the 0 to 100 scale the factor is 1.84, so a value of
      // 50 lands at x 200.
      int radius = (e.Bounds.Bottom - e.Bounds.Top) / 4;
      int left = e.Bounds.Left + radius*2;
      int right = e.Bounds.Right - radius*2;
      int ypos = (e.Bounds.Top + e.Bounds.Bottom) / 2;
      factor = (right - left) / (fmax - fmin);
      e.Graphics.DrawLine(Pens.Blue, left + (int)Math.Round((distribution.Minimum-fmin)*factor), ypos,
        left + (int)Math.Round((distribution.Maximum-fmin)*factor), ypos);

      // Draws a red tick for each feedstock, or a purple circle for the feedstock selected in
      // lvFeedstock.
      foreach (string name in distribution.Keys)
      {
        int x = left + (int)Math.Round((distribution[name]-fmin)*factor);

        if (!string.IsNullOrEmpty(_feedstock) && name == _feedstock)
          e.Graphics.DrawEllipse(Pens.Purple, x - radius, ypos - radius, radius * 2, radius * 2);
        else
          e.Graphics.DrawLine(Pens.Red, x, ypos - radius, x, ypos + radius);
      }
    }

    /// <summary>
    /// Orders feedstock names by ascending value in _sort. Math.Sign turns the double difference
    /// into -1, 0 or 1 for the int result.
    /// </summary>
    private int CompareFeedstocks(string item1, string item2)
    {
      return Math.Sign(_sort[item1] - _sort[item2]);
    }

    /// <summary>
    /// Wired to ItemActivate. Shows the member names of a lump (only lumps have Lumps set) and
    /// lists the feedstocks in ascending value order, with the value to one decimal first and the
    /// name second. Any feedstock highlight is then cleared and the rows are redrawn.
    /// </summary>
    private void lvComponents_SelectedIndexChanged(object sender, EventArgs e)
    {
      lbLumps.Text = "";
      lvFeedstock.BeginUpdate();
      try
      {
        lvFeedstock.Items.Clear();
        if (lvComponents.SelectedItems.Count > 0)
        {
          ComponentDistribution distribution = (ComponentDistribution)lvComponents.SelectedItems[0].Tag;

          if (distribution.Lumps != null)
          {
            StringBuilder builder = new StringBuilder();
            foreach (string name in distribution.Lumps)
            {
              if (builder.Length > 0)
                builder.Append(", ");
              builder.Append(name);
            }
            lbLumps.Text = builder.ToString();
          }

          List<string> order = new List<string>();
          foreach (string feedstock in distribution.Keys)
            order.Add(feedstock);

          // CompareFeedstocks depends on _sort being set for the whole sort.
          _sort = distribution;
          order.Sort(CompareFeedstocks);
          _sort = null;

          foreach (string feedstock in order)
          {
            ListViewItem item = new ListViewItem(distribution[feedstock].ToString("F1", CultureInfo.CurrentCulture));
            item.SubItems.Add(feedstock);
            lvFeedstock.Items.Add(item);
            item.Tag = distribution[feedstock];
          }
          _feedstock = null;
          lvComponents.Invalidate();
        }
      }
      finally
      {
        lvFeedstock.EndUpdate();
      }
    }

    /// <summary>
    /// Only the drawing depends on the checkbox, so a repaint is enough.
    /// </summary>
    private void cbNormalise_CheckedChanged(object sender, EventArgs e)
    {
      lvComponents.Invalidate();
    }

    /// <summary>
    /// Headers keep their default look; only sub-items are owner-drawn.
    /// </summary>
    private void lvComponents_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
    {
      e.DrawDefault = true;
    }

    /// <summary>
    /// Wired to ItemActivate. Reads the feedstock name from the second column and repaints only
    /// when the choice has changed.
    /// </summary>
    private void lvFeedstock_SelectedIndexChanged(object sender, EventArgs e)
    {
      string selectedFeedstock;

      if (lvFeedstock.SelectedItems.Count == 0)
        selectedFeedstock = null;
      else
        selectedFeedstock = lvFeedstock.SelectedItems[0].SubItems[1].Text;

      if (_feedstock != selectedFeedstock)
      {
        _feedstock = selectedFeedstock;
        lvComponents.Invalidate();
      }
    }

    /// <summary>
    /// Searches every component for the widest gap between two neighbouring feedstocks, measured as
    /// a fraction of that component's range, that exceeds limit. limit is raised to each gap found,
    /// so the pair returned is the widest over all components. Example: values 0, 10 and 100 give
    /// gaps 0.1 and 0.9, so with limit 0.4 the pair holding 10 and 100 is returned. Returns false,
    /// with both names null, when no gap exceeds limit.
    /// </summary>
    public bool FindRecommendBlend(double limit, out string blend1, out string blend2)
    {
      blend1 = blend2 = null;
      foreach (string name in _data.Keys)
      {
        ComponentDistribution distribution = _data[name];
        List<string> order = new List<string>();

        foreach (string feedstock in distribution.Keys)
          order.Add(feedstock);

        _sort = distribution;
        order.Sort(CompareFeedstocks);
        _sort = null;

        double range = distribution.Maximum - distribution.Minimum;
        // A constant component has no gaps and would divide by zero.
        if (range <= 0.0)
          continue;

        for (int i = 0; i < order.Count - 1; i++)
        {
          double difference = (distribution[order[i + 1]] - distribution[order[i]]) / range;
          if (difference > limit)
          {
            limit = difference;
            blend1 = order[i];
            blend2 = order[i + 1];
          }
        }
      }

      return !string.IsNullOrEmpty(blend1);
    }

    /// <summary>
    /// Reads the gap threshold from configuration as an invariant-culture number, using 0.4 when it
    /// is not set.
    /// </summary>
    public void FindRecommendedBlends(List<string> blend1, List<string> blend2)
    {
      double fillInLimit = double.Parse(RegressionBuilder.Config("compositionFillInFactor") ?? "0.4",
        CultureInfo.InvariantCulture);

      FindRecommendedBlends(blend1, blend2, fillInLimit);
    }

    /// <summary>
    /// Repeatedly takes the widest gap and adds a new feedstock at the midpoint of that pair to
    /// every component, recording the pair at the same index in blend1 and blend2. Each midpoint
    /// halves a gap, e.g. 0.9 becomes 0.45 and then 0.225, until no gap exceeds fillInLimit.
    /// Nothing happens if either list is null or their lengths differ.
    /// </summary>
    public void FindRecommendedBlends(List<string> blend1, List<string> blend2, double fillInLimit)
    {
      if (blend1 == null || blend2 == null || blend1.Count != blend2.Count)
        return;
      string name1, name2;

      while(FindRecommendBlend(fillInLimit, out name1, out name2))
      {
        blend1.Add(name1);
        blend2.Add(name2);
        foreach (string name in _data.Keys)
        {
          ComponentDistribution distribution = _data[name];
          // Every component must hold both names, otherwise the Dictionary indexer throws
          // KeyNotFoundException. Minimum and Maximum are not updated, since a midpoint cannot
          // fall outside the two values it averages.
          double midpoint = 0.5 * (distribution[name1] + distribution[name2]);
          // The new feedstock is named by the count after adding; for example, a component with 5
          // feedstocks gets "6".
          distribution.Add((distribution.Count + 1).ToString(CultureInfo.InvariantCulture), midpoint);
        }
      }
    }

    private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
    {
      ResizeColumns();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) 
        components.Dispose();
      base.Dispose(disposing);
    }
  }

  /// <summary>
  /// Maps each feedstock name to this component's value. Minimum and Maximum are not derived from
  /// the entries; ComponentDistributions sets them. Lumps is null except on merged components,
  /// where it lists the merged names.
  /// </summary>
  public class ComponentDistribution : Dictionary<string, double>
  {
    private List<string> _lumps;
    private double _maximum;
    private double _minimum;
    private string _name;

    public double Range
    {
      get
      {
        return Maximum - Minimum;
      }
    }
    public List<string> Lumps { get { return _lumps; } set { _lumps = value; } }
    public double Minimum { get { return _minimum; } set { _minimum = value; } }
    public double Maximum { get { return _maximum; } set { _maximum = value; } }
    public string Name { get { return _name; } set { _name = value; } }
  }

  /// <summary>
  /// Maps each component name to its distribution and cleans the set before it is displayed.
  /// </summary>
  public class ComponentDistributions : Dictionary<string, ComponentDistribution>
  {
    #region Private Fields

    private bool _useLumping;
    private double _crossCorrelationLimit;

    #endregion

    #region Public Constructors
    /// <summary>
    /// Reads lumping (default false) and crossCorrelationLimit (default 1) from configuration. With
    /// the default limit, only coefficients of magnitude at least 1 cause merging.
    /// </summary>
    public ComponentDistributions()
    {
      _useLumping = bool.Parse(RegressionBuilder.Config("lumping") ?? "false");
      _crossCorrelationLimit = double.Parse(
        RegressionBuilder.Config("crossCorrelationLimit") ?? "1", CultureInfo.InvariantCulture);
    }

    #endregion
    #region Public Methods

    /// <summary>
    /// The order matters. Names must be set before lumping removes entries by Name, and the minimum
    /// and maximum set by ProcessMissing supply the ranges that lumping sums.
    /// </summary>
    public void Process()
    {
      ProcessNames();
      ProcessMissing();
      ProcessLumps();
    }

    #endregion

    #region Private Methods

    private void ProcessNames()
    {
      foreach (string name in Keys)
        this[name].Name = name;
    }

    /// <summary>
    /// Computes each component's minimum and maximum and removes any whose values are all equal,
    /// including an empty one where both stay 0. Enumeration restarts after each removal because a
    /// Dictionary cannot change while it is being enumerated, so entries already processed are
    /// recomputed.
    /// </summary>
    private void ProcessMissing()
    {
      bool removeFound = true;

      while (removeFound)
      {
        removeFound = false;
        foreach (string name in Keys)
        {
          ComponentDistribution distribution = this[name];
          double fmin = 0.0, fmax = 0.0;
          bool first = true;
          foreach (string feedstock in distribution.Keys)
          {
            if (first)
            {
              fmin = fmax = distribution[feedstock];
              first = false;
            }
            else
            {
              fmin = Math.Min(fmin, distribution[feedstock]);
              fmax = Math.Max(fmax, distribution[feedstock]);
            }
          }

          distribution.Maximum = fmax;
          distribution.Minimum = fmin;

          if (fmax == fmin)
          {
            Remove(name);
            removeFound = true;
            break;
          }
        }
      }
    }

    /// <summary>
    /// When enabled, repeatedly finds an unlumped component whose correlation with others reaches
    /// the limit. The matches are split into a positive group that holds the seed and a negative
    /// group. The group with the larger summed range is kept and the other is deleted, and the kept
    /// group is replaced by a single lump.
    /// </summary>
    private void ProcessLumps()
    {
      if (!_useLumping)
        return;

      int lumpCount = 0;
      List<ComponentDistribution> deltaP = new List<ComponentDistribution>();
      List<ComponentDistribution> deltaN = new List<ComponentDistribution>();
      bool found;
      double rangeP = 0.0, rangeN = 0.0;


      while (true)
      {
        found = false;
        foreach (string name in Keys)
        {
          ComponentDistribution distribution1 = this[name];
          if (distribution1.Lumps != null)
            continue;
          deltaP.Clear();
          deltaN.Clear();
          deltaP.Add(distribution1);
          rangeP = distribution1.Range;
          rangeN = 0.0;

          foreach (string name2 in Keys)
          {
            if (name == name2)
              continue;

            ComponentDistribution distribution2 = this[name2];
            if (distribution2.Lumps != null)
              continue;

            double cross = Correlate(distribution1, distribution2);

            if (Math.Abs(cross) >= _crossCorrelationLimit)
            {
              if (cross < 0)
              {
                deltaN.Add(distribution2);
                rangeN += distribution2.Range;
              }
              else
              {
                deltaP.Add(distribution2);
                rangeP += distribution2.Range;
              }
            }
          }

          if (deltaP.Count > 1 || deltaN.Count > 0)
          {
            found = true;
            break;
          }
        }
        if (!found)
          break;

        // Keeps the side with the larger total range; the other side is discarded entirely.
        if (rangeP < rangeN)
        {
          List<ComponentDistribution> temp = deltaP;
          deltaP = deltaN;
          deltaN = temp;
        }

        foreach (ComponentDistribution distribution in deltaN)
          Remove(distribution.Name);

        if (deltaP.Count > 0)
        {
          // A lump's values are the per-feedstock sums of its members, and its Minimum and Maximum
          // are the sums of theirs rather than the extremes of the summed values. Its non-null
          // Lumps makes later passes skip it.
          ComponentDistribution lump = new ComponentDistribution();
          lump.Lumps = new List<string>();
          lump.Minimum = 0.0;
          lump.Maximum = 0.0;
          lump.Name = "Lump" + (++lumpCount).ToString(CultureInfo.InvariantCulture);
          Add(lump.Name, lump);
          foreach (string feedstock in deltaP[0].Keys)
            lump.Add(feedstock, 0.0);
          foreach (ComponentDistribution distribution in deltaP)
          {
            lump.Lumps.Add(distribution.Name);
            Remove(distribution.Name);

            foreach (string feedstock in distribution.Keys)
              lump[feedstock] += distribution[feedstock];

            lump.Minimum += distribution.Minimum;
            lump.Maximum += distribution.Maximum;
          }
        }
      }
    }

    /// <summary>
    /// Returns 0 for differing feedstock counts, so such pairs are not merged at any positive
    /// limit. Otherwise it pairs values by distribution1's feedstock names, which distribution2
    /// must also hold, and returns the coefficient negated when the correlation is not reported as
    /// positive.
    /// </summary>
    private static double Correlate(ComponentDistribution distribution1, ComponentDistribution distribution2)
    {
      if (distribution1.Count != distribution2.Count)
        return 0.0;
      BelneLia.ProcessTools.Maths.Correlation correlation = new BelneLia.ProcessTools.Maths.Correlation();

      foreach (string feedstock in distribution1.Keys)
        correlation.Add(distribution1[feedstock], distribution2[feedstock]);
      double coefficient = correlation.CorrelationCoefficient;
      if (correlation.IsPositiveCorrelation)
        return coefficient;
      else
        return -coefficient;
    }
    #endregion
  }

  /// <summary>
  /// Orders component rows by descending Range, then by Name ignoring case. Arguments that are not
  /// ListViewItems throw.
  /// </summary>
  public class Sorter : System.Collections.IComparer
  {

    public int Compare(object x, object y)
    {
      ListViewItem item1 = x as ListViewItem;
      ListViewItem item2 = y as ListViewItem;
      if (item1 == null)
        throw new ArgumentNullException("x");
      if (item2 == null)
        throw new ArgumentNullException("y");

      ComponentDistribution compare1 = (ComponentDistribution)item1.Tag;
      ComponentDistribution compare2 = (ComponentDistribution)item2.Tag;
      if (compare1.Range > compare2.Range)
        return -1;
      if (compare1.Range < compare2.Range)
        return 1;

      return string.Compare(compare1.Name, compare2.Name, true, CultureInfo.CurrentCulture);
    }
  }
}

/*
 * Records check results as XML in memory and turns them into an HTML report. The constructor opens
 * a check root element. SectionStart/SectionEnd and BlockStart/BlockEnd nest section and block
 * elements, and each Item writes an item element, counts it by level and updates the summary shown
 * by an optional progress dialog. Html closes the document and runs an XSLT file named in
 * configuration, so it must come after every section and block has ended, and it can be called
 * only once.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Globalization;

using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace.Properties;

namespace BelneLia.Ethylene.Furnace
{
  /// <summary>
  /// A check that generates an XML document containing the outcome of the check.
  /// </summary>
  public class RegressionCheck : IRegressionCheck, IProgressDialog, IDisposable
  {
    #region Private Fields

    /// <summary>
    /// In-memory XML buffer, released by Dispose.
    /// </summary>
    private MemoryStream _stream;
    private XmlWriter _writer;
    private string _title;
    private IProgressDialog _progressDialog;
    /// <summary>
    /// Per-level item counts, shown in the progress summary and by ShowDone.
    /// </summary>
    private int _countInformation;
    private int _countWarning;
    private int _countError;
    private int _countSevere;
    private bool _disposed;

    #endregion

    #region Destructor

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the memory stream is released, and only on the disposing path; the finalizer path just
    /// sets the flag.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
          if (_stream != null)
          {
            _stream.Dispose();
            _stream = null;
          }

        _disposed = true;
      }
    }

    ~RegressionCheck()
    {
      Dispose(false);
    }
    #endregion

    #region Public Constructor

    /// <summary>
    /// progressDialog may be null, in which case every progress member does nothing.
    /// </summary>
    public RegressionCheck(string title, IProgressDialog progressDialog)
    {
      _progressDialog = progressDialog;
      _stream = new MemoryStream();
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      settings.Encoding = Encoding.UTF8;
      _writer = XmlWriter.Create(_stream, settings);
      _writer.WriteStartElement("check");
      _writer.WriteAttributeString("title", _title = title);
    }

    #endregion

    #region Public Properties

    public string Title
    {
      get
      {
        return _title;
      }
    }

    #endregion

    #region Public Methods

    public void SectionStart(string title)
    {
      _writer.WriteStartElement("section");
      _writer.WriteAttributeString("title", title);
      IncrementProgress(title);
    }

    public void SectionEnd()
    {
      _writer.WriteEndElement();
      IncrementProgress();
    }

    public void BlockStart(string title)
    {
      _writer.WriteStartElement("block");
      _writer.WriteAttributeString("title", title);
      IncrementProgress(title);
    }

    public void BlockEnd()
    {
      _writer.WriteEndElement();
      IncrementProgress();
    }

    /// <summary>
    /// Returns the most serious level whose flag is set, or None when no flag is set; for example,
    /// (false, true, true, false) gives Error.
    /// </summary>
    public RegressionCheckLevel SelectLevel(bool severe, bool error, bool warning, bool information)
    {
      if (severe)
        return RegressionCheckLevel.Severe;
      else if (error)
        return RegressionCheckLevel.Error;
      else if (warning)
        return RegressionCheckLevel.Warning;
      else if (information)
        return RegressionCheckLevel.Information;
      else
        return RegressionCheckLevel.None;
    }

    /// <summary>
    /// Items at level None are dropped without being written or counted.
    /// </summary>
    public void Item(RegressionCheckCategory category, RegressionCheckLevel level, string message)
    {
      if (level == RegressionCheckLevel.None)
        return;

      _writer.WriteStartElement("item");
      _writer.WriteAttributeString("category", category.ToString());
      _writer.WriteAttributeString("level", level.ToString());
      _writer.WriteAttributeString("message", message);
      _writer.WriteEndElement();
      ItemNote(level);
    }

    /// <summary>
    /// Each item also advances progress by one step.
    /// </summary>
    private void ItemNote(RegressionCheckLevel level)
    {
      switch (level)
      {
        case RegressionCheckLevel.Information: _countInformation++; break;
        case RegressionCheckLevel.Warning: _countWarning++; break;
        case RegressionCheckLevel.Error: _countError++; break;
        case RegressionCheckLevel.Severe: _countSevere++; break;
      }

      IncrementProgress();
      SetSecondaryText(string.Format(CultureInfo.CurrentCulture, Resources.CheckSummary, _countInformation, _countWarning,
        _countError, _countSevere));
    }

    /// <summary>
    /// The data entries become attributes data1, data2 and so on, so two strings give data1 and
    /// data2. A null array writes none.
    /// </summary>
    public void Item(RegressionCheckCategory category, RegressionCheckLevel level, string type, params string[] data)
    {
      if (level == RegressionCheckLevel.None)
        return;

      _writer.WriteStartElement("item");
      _writer.WriteAttributeString("category", category.ToString());
      _writer.WriteAttributeString("level", level.ToString());
      _writer.WriteAttributeString("type", type);
      if (data != null)
        for (int i=0; i < data.Length; i++)
          _writer.WriteAttributeString("data" + (i + 1).ToString(CultureInfo.InvariantCulture), data[i]);
      _writer.WriteEndElement();
      ItemNote(level);
    }

    /// <summary>
    /// Ends the check root, closes the writer and reparses the buffer from the start. A relative
    /// checkReportFile path is resolved against the executable's folder. If the stylesheet is
    /// missing, a warning is logged when log is given and null is returned. Otherwise the result is
    /// a new stream positioned at 0, which the caller must dispose.
    /// </summary>
    public Stream Html(IMessage log)
    {
      _writer.WriteEndElement();
      _writer.Close();

      _stream.Position = 0;
      XPathDocument document = new XPathDocument(_stream);

      string file = RegressionBuilder.Config("checkReportFile");

      if (!Path.IsPathRooted(file))
        file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), file);

      if (!File.Exists(file))
      {
        if (log != null)
          log.Log(MessageType.Warning, string.Format(CultureInfo.CurrentCulture, Resources.FileNotFound, file));
        return null;
      }

      XslCompiledTransform transform = new XslCompiledTransform();
      transform.Load(file);

      MemoryStream result = new MemoryStream();
      transform.Transform(document.CreateNavigator(), null, result);
      result.Position = 0;
      
      return result;
    }

    #endregion

    #region IProgressDialog Members

    #region Properties

    public bool CanCancel
    {
      get
      {
        return _progressDialog != null && _progressDialog.CanCancel;
      }

      set
      {
        if (_progressDialog != null)
          _progressDialog.CanCancel = value;
      }
    }

    public bool Canceled
    {
      get
      {
        return _progressDialog != null && _progressDialog.Canceled;
      }
      set
      {
        if (_progressDialog != null)
          _progressDialog.Canceled = value;
      }
    }
    #endregion

    #region Methods

    public void IncrementProgress(string text)
    {
      if (_progressDialog != null)
        _progressDialog.IncrementProgress(text);
    }

    public void IncrementProgress()
    {
      if (_progressDialog != null)
        _progressDialog.IncrementProgress();
    }

    public void SetSecondaryText(string text)
    {
      if (_progressDialog != null)
        _progressDialog.SetSecondaryText(text);
    }

    #endregion

    #endregion

    #region Public Methods

    /// <summary>
    /// Literal backslash-n sequences in the CheckDone resource become line breaks.
    /// </summary>
    public void ShowDone(IWin32Window parent)
    {
      MessageBox.Show(parent, string.Format(CultureInfo.CurrentCulture, Resources.CheckDone, _countInformation,
        _countWarning, _countError, _countSevere).Replace("\\n", "\r\n"), _title,
        MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    #endregion
  }
}

/*
 * Records the IRegressionCheck calls made on it in one flat list, each as a Method tag followed by
 * its arguments, so they can later be replayed in order on another check. Progress members are not
 * recorded; they go straight to the optional progress dialog.
 */
using System;
using System.Collections;

using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
  /// <summary>
  /// A check that records the calls made to it so they can be replayed
  /// to another check later.
  /// </summary>
  public partial class RegressionCheckCache : IRegressionCheck, IProgressDialog
  {
    #region Private Enumeration

    enum Method
    {
      Item3,
      Item4,
      BlockStart,
      BlockEnd,
      SectionStart,
      SectionEnd
    }

    #endregion

    #region Private Fields

    private IProgressDialog _progress;
    /// <summary>
    /// Flat call log. For example, BlockStart("A") followed by a three-argument Item gives
    /// [BlockStart, "A", Item3, category, level, message].
    /// </summary>
    private ArrayList _list = new ArrayList();

    #endregion

    #region Public Constructor

    public RegressionCheckCache(IProgressDialog progress)
    {
      _progress = progress;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Reads a tag, then consumes exactly the argument slots that the matching recording method
    /// added; i has already moved past the tag when the arguments are read. An unknown tag stops
    /// the replay. The list is not cleared, so replaying again repeats every call.
    /// </summary>
    public void Replay(IRegressionCheck destination)
    {
      int i = 0;
      while (i < _list.Count)
        switch ((Method)_list[i++])
        {
          case Method.BlockEnd:
            destination.BlockEnd();
            break;
          case Method.BlockStart:
            destination.BlockStart((string)_list[i++]);
            break;
          case Method.Item3:
            destination.Item((RegressionCheckCategory)_list[i],
              (RegressionCheckLevel)_list[i + 1], (string)_list[i + 2]);
            i += 3;
            break;
          case Method.Item4:
            destination.Item((RegressionCheckCategory)_list[i],
              (RegressionCheckLevel)_list[i + 1], (string)_list[i + 2],
              (string[])_list[i + 3]);
            i += 4;
            break;
          case Method.SectionEnd:
            destination.SectionEnd();
            break;
          case Method.SectionStart:
            destination.SectionStart((string)_list[i++]);
            break;
          default:
            return;
        }
    }

    #endregion

    #region IRegressionCheck Methods

    #region Item

    public void Item(RegressionCheckCategory category, RegressionCheckLevel level, 
      string message)
    {
      _list.Add(Method.Item3);
      _list.Add(category);
      _list.Add(level);
      _list.Add(message);
    }

    /// <summary>
    /// data is stored as a single slot whatever its length, so Replay reads it back as one string
    /// array.
    /// </summary>
    public void Item(RegressionCheckCategory category, RegressionCheckLevel level, 
      string type, params string[] data)
    {
      _list.Add(Method.Item4);
      _list.Add(category);
      _list.Add(level);
      _list.Add(type);
      _list.Add(data);
    }

    #endregion

    public void BlockStart(string title)
    {
      _list.Add(Method.BlockStart);
      _list.Add(title);
    }

    public void BlockEnd()
    {
      _list.Add(Method.BlockEnd);
    }

    public void SectionStart(string title)
    {
      _list.Add(Method.SectionStart);
      _list.Add(title);
    }

    public void SectionEnd()
    {
      _list.Add(Method.SectionEnd);
    }

    #endregion
    
    #region IProgressDialog Methods

    #region Properties

    /// <summary>
    /// Without a progress dialog, cancelling is never possible and never reported.
    /// </summary>
    public bool CanCancel
    {
      get
      {
        if (_progress == null)
          return false;
        else
          return _progress.CanCancel;
      }
      set
      {
        if (_progress != null)
          _progress.CanCancel = value;
      }
    }
    public bool Canceled
    {
      get
      {
        if (_progress == null)
          return false;
        else
          return _progress.Canceled;
      }
      set
      {
        if (_progress != null)
          _progress.Canceled = value;
      }
    }

    #endregion

    #region Methods

    public void IncrementProgress(string text)
    {
      if (_progress != null)
        _progress.IncrementProgress(text);
    }

    public void IncrementProgress()
    {
      if (_progress != null)
        _progress.IncrementProgress();
    }

    public void SetSecondaryText(string text)
    {
      if (_progress != null)
        _progress.SetSecondaryText(text);
    }
    #endregion

    #endregion
  }
}

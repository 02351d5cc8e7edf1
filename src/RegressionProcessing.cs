/*
 * Turns each input simulation-results XML file into a regression XML file, showing progress in a
 * modal dialog, and separately offers a static quality check of those same input files. Show
 * stores the parallel input and output lists and a message sink, then opens the dialog; the Shown
 * handler starts the background worker. DoWork runs off the UI thread and reports to it only
 * through ReportProgress, sending either plain strings, which go to Note, or Progress objects that
 * ProgressChanged dispatches by type on the UI thread. The counter fields are written by both
 * sides and feed UpdateTime's finish estimate. CheckSimulations needs no dialog: it writes nested
 * sections, blocks and items into a RegressionCheck, closing every section and block in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Globalization;
using System.Xml.XPath;
using System.Xml;
using System.Text;

namespace BelneLia.Ethylene.Furnace
{
    public partial class RegressionProcessing : Form
    {
        public RegressionProcessing()
        {
            InitializeComponent();
            // Links the dialog to its help topic by key.
            Ethylene.Common.ECHelpSupport.SetConfigHelpTopic(this, "Generating_Regressions_Dialog_Box");
        }

        /// <summary>
        /// Update the finished estimate time.
        /// </summary>
        private void UpdateTime()
        {
            // Work is counted in units of one correlation of one case: finished cases times
            // correlations per case, plus the current correlation. With 4 files, 10 correlations,
            // case 1 and correlation 3, that is 40 units in total and 13 done.
            int totalRoutines = _caseNumber * _correlationNumber;
            int totalProgressRoutines = _casePosition * _correlationNumber + _correlationPosition;
            // The estimate is cleared when there is no known total, when progress runs past the
            // total, or when nothing is done yet, because the division below needs a nonzero
            // count.
            if (totalRoutines <= 0 || totalProgressRoutines > totalRoutines || totalProgressRoutines == 0)
            {
                lbFinishedEstimate.Text = string.Empty;
            }
            else
            {
                // Elapsed time is scaled by total over done. With 26 seconds elapsed for 13 of 40
                // units, the finish time shown is the start time plus 80 seconds.
                TimeSpan timeTaken = DateTime.Now - _started;
                lbFinishedEstimate.Text = string.Format(CultureInfo.CurrentCulture, Properties.Resources.FinishEstimate, _started.AddSeconds(timeTaken.TotalSeconds * totalRoutines / totalProgressRoutines));
            }
        }

        /// <summary>
        /// Parallel lists: output file p is written from input file p, so both must have at least
        /// as many entries as the input list.
        /// </summary>
        List<string> _inputFiles, _outputFiles;
        /// <summary>
        /// _cancelled becomes Show's return value; it is set by a confirmed cancel and also by any
        /// run that ends cancelled or with an error.
        /// </summary>
        bool _cancelled, _closeWhenDone;
        /// <summary>
        /// Log file for the file being processed; it is opened by a SetLogFile report and closed
        /// when the next one arrives or when the run completes.
        /// </summary>
        StreamWriter _log;
        /// <summary>
        /// DoWork resets these counters at its start, and the ProgressCase and ProgressRegression
        /// reports update them on the UI thread.
        /// </summary>
        int _caseNumber, _casePosition, _correlationNumber, _correlationPosition;
        /// <summary>
        /// Optional message sink; Note skips it when it is null.
        /// </summary>
        IMessage _message;
        /// <summary>
        /// Set before the dialog opens, so the finish estimate also counts any time spent waiting
        /// for another instance.
        /// </summary>
        DateTime _started;

        /// <summary>
        /// Blocks until the dialog closes and disposes it on return. It returns true when the run
        /// was cancelled or failed. With closeWhenDone the dialog closes itself on completion;
        /// otherwise the user must press Close.
        /// </summary>
        public static bool Show(IWin32Window parentWindowHandle, List<string> inputFiles, List<string> outputFiles, bool closeWhenDone, IMessage log)
        {
            using (RegressionProcessing dialog = new RegressionProcessing())
            {
                dialog._closeWhenDone = closeWhenDone;
                dialog._inputFiles = inputFiles;
                dialog._outputFiles = outputFiles;
                dialog._message = log;
                dialog._started = DateTime.Now;
                dialog.ShowDialog(parentWindowHandle);
                return dialog._cancelled;
            }
        }

        private void RegressionProcessing_Shown(object sender, EventArgs e)
        {
            // Progress is still zero at this point, so this clears the estimate label.
            UpdateTime();
            // Close stays disabled until the completion handler runs, so the dialog cannot be
            // closed while the worker is still running.
            CloseButton.Enabled = false;
            bCancel.Enabled = true;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs only after the user confirms. CancelAsync only raises CancellationPending, and
        /// DoWork checks that flag only while waiting for the semaphore, before parsing each file
        /// and after writing each output file.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (BelneLia.Common.Library.Support.MessageBoxShow(this, Properties.Resources.ConfirmCancelRegressions, Properties.Resources.ConfirmCancelRegressionsTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                _cancelled = true;
                bCancel.Enabled = false;
                backgroundWorker.CancelAsync();
                status1.Text = Properties.Resources.Cancelling;
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Text may start with a MessageType name followed by ": ". Error text is kept out of the
        /// status bar, and tabs become spaces in what is shown there. The log file gets the full
        /// text with a timestamp. The sink gets the level taken from the prefix, with the prefix
        /// removed; the +2 skips the colon and space. For example, "Warning: x" is logged as
        /// Warning "x", and text without a prefix is logged as Normal.
        /// </summary>
        private void Note(string text)
        {
            if (!text.StartsWith(MessageType.Error + ": "))
                status1.Text = text.Replace('\t', ' ');
            if (_log != null)
                _log.WriteLine(string.Format(CultureInfo.CurrentCulture, "{0} : {1}", DateTime.Now, text));
            if (_message != null)
            {
                if (text.StartsWith(MessageType.Error + ": "))
                    _message.Log(MessageType.Error, text.Substring(MessageType.Error.ToString().Length + 2));
                else if (text.StartsWith(MessageType.Debug + ": "))
                    _message.Log(MessageType.Debug, text.Substring(MessageType.Debug.ToString().Length + 2));
                else if (text.StartsWith(MessageType.Information + ": "))
                    _message.Log(MessageType.Information, text.Substring(MessageType.Information.ToString().Length + 2));
                else if (text.StartsWith(MessageType.Panic + ": "))
                    _message.Log(MessageType.Panic, text.Substring(MessageType.Panic.ToString().Length + 2));
                else if (text.StartsWith(MessageType.Warning + ": "))
                    _message.Log(MessageType.Warning, text.Substring(MessageType.Warning.ToString().Length + 2));
                else if (text.StartsWith(MessageType.Trace + ": "))
                    _message.Log(MessageType.Trace, text.Substring(MessageType.Trace.ToString().Length + 2));
                else
                    _message.Log(MessageType.Normal, text);
            }
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns or throws.
        /// </summary>
        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            bCancel.Enabled = false;
            CloseButton.Enabled = true;
            // A worker cancellation, an exception thrown in DoWork or a confirmed user cancel all
            // count as not completed. Debug and Error notes record which of these happened, and
            // _cancelled is forced to true so Show reports failure.
            if (e.Cancelled || e.Error != null || _cancelled)
            {
                Note(Properties.Resources.RegressionsDidNotComplete);
                if (_cancelled)
                    Note("Debug: internal cancel");
                if (e.Cancelled)
                    Note("Debug: thread cancel");
                if (e.Error != null)
                    Note("Error: thread error: " + e.Error.Message);
                _cancelled = true;
            }
            else
                Note(Properties.Resources.RegressionsCompleted);
            // The log is closed only after the final notes, so they are written into the log of
            // the last file.
            if (_log != null)
            {
                _log.Close();
                _log = null;
            }
            if (_closeWhenDone)
                Close();
        }

        /// <summary>
        /// Runs on the UI thread. Progress.Info must match the type: a string for most types, a
        /// string array for Regressed, and an int array of {position, count} for ProgressCase and
        /// ProgressRegression.
        /// </summary>
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState is string)
                Note((string)e.UserState);
            else if (e.UserState is Progress)
            {
                Progress progress = (Progress)e.UserState;
                switch (progress.Type)
                {
                    default:
                        break;
                    case ProgressType.Furnace:
                        furnaceType.Text = (string)progress.Info;
                        break;
                    case ProgressType.RegressionSet:
                        regressionSet.Text = (string)progress.Info;
                        break;

                    // Adds a row for the file, holding its name and three empty cells, above the
                    // result rows for that file.
                    case ProgressType.FileName:
                        fileName.Text = (string)progress.Info;
                        var item = new ListViewItem(Path.GetFileNameWithoutExtension(fileName.Text));
                        item.SubItems.Add(string.Empty);
                        item.SubItems.Add(string.Empty);
                        item.SubItems.Add(string.Empty);
                        done.Items.Add(item).EnsureVisible();
                        break;

                    case ProgressType.Simulations:
                        simulations.Text = (string)progress.Info;
                        break;
                    case ProgressType.Regressing:
                        regressionProgress.Suffix = (string)progress.Info;
                        break;
                    // The first element fills the row's first column, and at most five more
                    // elements become cells, to match the six columns; any further elements are
                    // dropped. A width of -1 sizes the last column to its longest entry.
                    case ProgressType.Regressed:
                        string[] split = (string[])progress.Info;
                        item = new ListViewItem(split[0]);
                        for (int i = 1; i < split.Length && i < 6; i++)
                        {
                            item.SubItems.Add(split[i]);
                        }
                        done.Items.Add(item).EnsureVisible();
                        done.Columns[5].Width = -1;
                        break;

                    case ProgressType.Status:
                        Note((string)progress.Info);
                        break;

                    // A new case resets the correlation position and the regression bar.
                    // _correlationNumber keeps the previous file's count until a
                    // ProgressRegression report replaces it.
                    case ProgressType.ProgressCase:
                        _caseNumber = ((int[])progress.Info)[1];
                        _casePosition = ((int[])progress.Info)[0];
                        _correlationPosition = 0;
                        caseProgress.Upper = _caseNumber;
                        caseProgress.Value = _casePosition;
                        regressionProgress.Value = 0;
                        UpdateTime();
                        break;
                    case ProgressType.ProgressRegression:
                        _correlationNumber = ((int[])progress.Info)[1];
                        _correlationPosition = ((int[])progress.Info)[0];
                        regressionProgress.Value = _correlationPosition;
                        regressionProgress.Upper = _correlationNumber;
                        UpdateTime();
                        break;

                    // Closes any previous log and creates or overwrites the file at the given
                    // path. DoWork sends the output path with ".log" appended.
                    case ProgressType.SetLogFile:
                        if (_log != null)
                            _log.Close();
                        _log = File.CreateText((string)progress.Info);
                        break;
                    case ProgressType.SetOptimisation:
                        tbOptimisation.Text = (string)progress.Info;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. _correlationNumber starts at 1, so until the first regression
        /// report the estimate counts whole files only.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var relay = new MessageRelay(backgroundWorker);
            _caseNumber = _inputFiles.Count;
            _casePosition = 0;
            _correlationNumber = 1;
            _correlationPosition = 0;
            // A named semaphore with a count of one, so only one process on the machine runs
            // regressions at a time.
            System.Threading.Semaphore semaphore = new System.Threading.Semaphore(1, 1, "BelneLia.Ethylene.Furnace.Regression");
            // Block until this instance of the application is the only one
            while (!semaphore.WaitOne(1000, false))
            {
                // The one-second wait lets a cancel stop the waiting and lets the waiting message
                // repeat. This exit skips Release because the semaphore was never acquired.
                if (backgroundWorker.CancellationPending)
                {
                    semaphore.Close();
                    return;
                }
                backgroundWorker.ReportProgress(0, Properties.Resources.WaitingForAnother);
            }
            // The finally block frees the semaphore even when a file throws. The exception then
            // skips the remaining files and reaches RunWorkerCompleted as e.Error.
            try
            {
                for (int p = 0; p < _inputFiles.Count; p++)
                {
                    // The log file is set before the other reports for this file are sent, so the
                    // notes that follow are written to this file's log.
                    backgroundWorker.ReportProgress(0, new Progress(ProgressType.SetLogFile, _outputFiles[p] + ".log"));
                    backgroundWorker.ReportProgress(0, Properties.Resources.StartingNewSimulationSet);
                    backgroundWorker.ReportProgress(0, new Progress(ProgressType.FileName, _inputFiles[p]));
                    // p is zero-based, so the case bar shows the files finished so far.
                    backgroundWorker.ReportProgress(0, new Progress(ProgressType.ProgressCase, new int[] { p, _inputFiles.Count }));
                    if (backgroundWorker.CancellationPending)
                        break;

                    backgroundWorker.ReportProgress(0, string.Format(CultureInfo.CurrentCulture, Properties.Resources.ParsingFile, _inputFiles[p]));
                    // The optimization attribute is optional; when it is absent, the builder
                    // receives null and no optimisation text is shown.
                    XPathNavigator results = new XPathDocument(_inputFiles[p]).CreateNavigator();
                    XPathNavigator optimization = results.SelectSingleNode("/simulationResults/@optimization");
                    if (optimization != null)
                        backgroundWorker.ReportProgress(0, new Progress(ProgressType.SetOptimisation, optimization.Value));
                    RegressionBuilder builder = new RegressionBuilder(relay, optimization == null ? null : optimization.Value);
                    // Variables are read before the simulation data, and the furnace type and
                    // regression set are reported once the variables are read.
                    builder.ReadVariables(results);

                    backgroundWorker.ReportProgress(0, new Progress(ProgressType.Furnace, builder.FurnaceType));
                    backgroundWorker.ReportProgress(0, new Progress(ProgressType.RegressionSet, builder.RegressionSet));
                    builder.ReadSimulationData(results);
                    // Dropping the parsed document and forcing a collection lets its memory be
                    // reclaimed before the regression runs.
                    results = null;
                    optimization = null;

                    // Clean up.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    backgroundWorker.ReportProgress(0, new Progress(ProgressType.Simulations, builder.Simulations.Count.ToString(CultureInfo.CurrentCulture)));

                    // Statistics fills in the Min and Max values used below. A variable with equal
                    // Min and Max is constant across the simulations: correction types are
                    // switched to None and offset types to Constant.
                    FurnaceSupport.Statistics(builder.Variables, builder.Simulations, ref builder.Values);
                    foreach (VariableBuildInfo variable in builder.Variables)
                    {
                        if (variable.Min == variable.Max)
                        {
                            switch (variable.Type)
                            {
                                case VariableType.LinearCorrection:
                                case VariableType.ReciprocalCorrection:
                                    variable.Type = VariableType.None;
                                    break;
                                case VariableType.Offset:
                                case VariableType.Offset2:
                                    variable.Type = VariableType.Constant;
                                    break;
                            }
                        }
                    }
                    // Statistics are computed again only when the cross-correlation step reports
                    // that it changed something.
                    if (builder.EliminateCrossCorrelations())
                        FurnaceSupport.Statistics(builder.Variables, builder.Simulations, ref builder.Values);
                    backgroundWorker.ReportProgress(0, Properties.Resources.Regressing);
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.Encoding = Encoding.UTF8;
                    // The output file is created or overwritten. Its root element carries the
                    // source details, with the simulation count in invariant culture so the file
                    // does not depend on the user's locale.
                    using (FileStream stream = File.Create(_outputFiles[p]))
                    using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    {
                        writer.WriteStartDocument(true);
                        writer.WriteStartElement("regression");
                        writer.WriteAttributeString("furnaceType", builder.FurnaceType);
                        writer.WriteAttributeString("regressionSet", builder.RegressionSet);
                        writer.WriteAttributeString("sourceFile", _inputFiles[p]);
                        writer.WriteAttributeString("simulations", builder.Simulations.Count.ToString(CultureInfo.InvariantCulture));

                        // Clean up.
                        GC.Collect();

                        // Regress writes its results inside the root element, using the relay for
                        // its reports.
                        builder.Regress(relay, relay, false, writer);

                        writer.WriteEndElement();
                        writer.WriteEndDocument();
                        writer.Close();
                    }
                    // A cancel seen here leaves this file's regression written but without the
                    // statistics pass below.
                    if (backgroundWorker.CancellationPending)
                        break;
                    backgroundWorker.ReportProgress(0, "Updating statistics.");
                    // The input is parsed again because the earlier navigator was released. The
                    // regression just written is loaded as a DOM, the normalisation statistics are
                    // added, and the file is saved over itself.
                    results = new XPathDocument(_inputFiles[p]).CreateNavigator();
                    XmlDocument regressionFile = new XmlDocument();
                    regressionFile.Load(_outputFiles[p]);
                    RegressionBuilder.GenerateNormalisationStatistics(results, regressionFile);
                    regressionFile.Save(_outputFiles[p]);
                }
            }
            finally
            {
                semaphore.Release();
                semaphore.Close();
            }
            // Fills the case bar to its end. This line is also reached when the loop stops early
            // because of a cancel.
            backgroundWorker.ReportProgress(0, new Progress(ProgressType.ProgressCase, new int[] { _inputFiles.Count, _inputFiles.Count }));
            backgroundWorker.ReportProgress(0, Properties.Resources.Completed);
        }

        /// <summary>
        /// A string longer than at is cut to at minus 3 characters plus "...", so the result is
        /// exactly at long; for example, 100 characters with at set to 80 give 77 characters plus
        /// "...". Null and empty strings are returned as they are.
        /// </summary>
        private static string Truncate(string s, int at)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            else if (s.Length > at)
                return s.Substring(0, at - 3) + "...";
            else
                return s;
        }

        /// <summary>
        /// For each file, it checks the Canceled flag first, then opens a section for the furnace
        /// type. Inside it are three subsections: run performance grouped by feedstock, the
        /// extremes of each operating parameter, and the spread of input values.
        /// </summary>
        public static void CheckSimulations(RegressionCheck check, List<string> inputFiles)
        {
            for (int p = 0; p < inputFiles.Count; p++)
            {
                if (check.Canceled)
                    return;

                check.IncrementProgress(Properties.Resources.ProcInOut);

                XPathNavigator results = new XPathDocument(inputFiles[p]).CreateNavigator();
                // This builder is given no relay and no optimisation, so it only reads the data;
                // nothing is regressed.
                RegressionBuilder builder = new RegressionBuilder(null, null);
                builder.ReadVariables(results);
                builder.ReadSimulationData(results);
                FurnaceSupport.Statistics(builder.Variables, builder.Simulations, ref builder.Values);

                check.SectionStart(string.Format(CultureInfo.CurrentCulture, Properties.Resources.SimulationsForFurnaceType, builder.FurnaceType));
                try
                {
                    check.SectionStart(Properties.Resources.SimulationPerformance);

                    XPathNodeIterator nodes;
                    try
                    {
                        string feedstock = string.Empty;
                        // Only results with a nonzero weight are checked. A new feedstock section
                        // opens whenever feedstockType differs from the previous result's, so
                        // results of the same type that are not next to each other get separate
                        // sections.
                        nodes = results.Select("//simulationResult[number(@weight)!=0]");
                        try
                        {
                            while (nodes.MoveNext())
                            {
                                if (nodes.Current.GetAttribute("feedstockType", "") != feedstock)
                                {
                                    if (!string.IsNullOrEmpty(feedstock)) check.SectionEnd();
                                    feedstock = nodes.Current.GetAttribute("feedstockType", "");
                                    check.SectionStart(feedstock);
                                }

                                // One block per result, titled with its feedstock name cut to 80
                                // characters.
                                check.BlockStart(Truncate(nodes.Current.GetAttribute("feedstockName", ""), 80));
                                try
                                {
                                    CheckSimulationQuality(check, nodes.Current.Select("spyroRun"));
                                }
                                finally
                                {
                                    check.BlockEnd();
                                }
                            }
                        }
                        finally
                        {
                            if (!string.IsNullOrEmpty(feedstock)) check.SectionEnd();
                        }
                    }
                    finally
                    {
                        check.SectionEnd();
                    }

                    check.SectionStart(Properties.Resources.CheckingSimulationParameterLimits);
                    try
                    {
                        // Parameter names come from the first run of the first weighted result.
                        // Each name is then scanned across all weighted runs for its minimum and
                        // maximum.
                        nodes = results.Select("//simulationResult[number(@weight)!=0][1]/spyroRun[1]/inputs/operatingParameters/@*");
                        while (nodes.MoveNext())
                        {
                            XPathNodeIterator subNodes;
                            string parameter = nodes.Current.Name;
                            string text, minText = string.Empty, maxText = string.Empty;
                            double value, min = double.NaN, max = double.NaN;
                            subNodes = results.Select("//simulationResult[number(@weight)!=0]/spyroRun/inputs/operatingParameters/@" + parameter);
                            while (subNodes.MoveNext())
                            {
                                text = subNodes.Current.Value;
                                // Values are parsed in invariant culture, and text that is not a
                                // number in that format throws. A NaN value is skipped. The
                                // original text is kept so the lookups below match the exact
                                // attribute string; for the values "1.0", "0.5" and "2", minText
                                // is "0.5" and maxText is "2".
                                value = double.Parse(text, CultureInfo.InvariantCulture);
                                if (!double.IsNaN(value))
                                {
                                    if (double.IsNaN(min) || value < min)
                                    {
                                        min = value;
                                        minText = text;
                                    }
                                    if (double.IsNaN(max) || value > max)
                                    {
                                        max = value;
                                        maxText = text;
                                    }
                                }
                            }
                            check.SectionStart(parameter);
                            try
                            {
                                check.BlockStart(minText);
                                try
                                {
                                    // Matches runs whose attribute equals the minimum text as a
                                    // string, so a value written in a different form would not
                                    // match.
                                    CheckSimulationQuality(check, results.Select("//simulationResult[number(@weight)!=0]/spyroRun[inputs/operatingParameters/@" + parameter + "='" + minText + "']"));
                                }
                                finally
                                {
                                    check.BlockEnd();
                                }

                                check.BlockStart(maxText);
                                try
                                {
                                    CheckSimulationQuality(check, results.Select("//simulationResult[number(@weight)!=0]/spyroRun[inputs/operatingParameters/@" + parameter + "='" + maxText + "']"));
                                }
                                finally
                                {
                                    check.BlockEnd();
                                }
                            }
                            finally
                            {
                                check.SectionEnd();
                            }
                        }
                    }
                    finally
                    {
                        check.SectionEnd();
                    }

                    check.SectionStart(Properties.Resources.SimulationInputs);
                    try
                    {
                        VariableBuildInfo variable;
                        List<double> values = new List<double>();
                        for (int i = 0; i < builder.Variables.Count; i++)
                        {
                            variable = builder.Variables[i];
                            // Only unmodified input variables are checked. A constant one is
                            // reported as information, unless it is an Offset.
                            if (!variable.IsModified && variable.IsInput)
                            {
                                if (variable.Min == variable.Max)
                                {
                                    if (variable.Type != VariableType.Offset)
                                        check.Item(RegressionCheckCategory.Simulation, RegressionCheckLevel.Information, "SimulationInputConstant", variable.Title);
                                }
                                else
                                {
                                    values.Clear();
                                    for (int j = 0; j < builder.Simulations.Count; j++)
                                    {
                                        // Collects the distinct values of variable i over
                                        // simulations j that are enabled and have a positive
                                        // weight.
                                        if (builder.Simulations[j].Enabled && builder.Simulations[j].Weight > 0 &&
                                            !values.Contains(builder.Values[i, j]))
                                        {
                                            values.Add(builder.Values[i, j]);
                                        }
                                    }

                                    if (values.Count <= 4)
                                    {
                                        // Four or fewer distinct values are reported. The flags
                                        // passed to SelectLevel are: exactly two values, exactly
                                        // three, and always true.
                                        check.Item(RegressionCheckCategory.Simulation, check.SelectLevel(values.Count == 2, values.Count == 3, true, false),
                                            "SimulationInputValueCount", variable.Title, values.Count.ToString(CultureInfo.CurrentCulture));
                                    }

                                    values.Sort();

                                    // Each gap between neighbouring sorted values is taken as a
                                    // fraction of the variable's range, and gaps above 0.3 are
                                    // reported. For a range of 0 to 10 with values 0, 2, 8 and 10,
                                    // only the middle gap of 0.6 is reported, shown as 60; of its
                                    // flags, 0.6 > 0.6 is false and 0.6 > 0.5 is true.
                                    double range = variable.Max - variable.Min;
                                    for (int j = 0; j < values.Count - 1; j++)
                                    {
                                        double changePercent = (values[j + 1] - values[j]) / range;
                                        if (changePercent > 0.3)
                                            check.Item(RegressionCheckCategory.Simulation, check.SelectLevel(changePercent > 0.6, changePercent > 0.5, changePercent > 0.4, true),
                                                "SimulationInputRange", variable.Title, Math.Round(100.0 * changePercent, 0).ToString(CultureInfo.CurrentCulture), values[j].ToString("G4", CultureInfo.CurrentCulture), values[j + 1].ToString("G4", CultureInfo.CurrentCulture));
                                    }
                                }
                            }
                        }

                        for (int i = 0; i < builder.Variables.Count; i++)
                        {
                            variable = builder.Variables[i];
                            // An output that never varies across the simulations is reported as a
                            // warning.
                            if (variable.IsOutput && variable.Min == variable.Max)
                            {
                                check.Item(RegressionCheckCategory.Simulation, RegressionCheckLevel.Warning, "SimulationOutputConstant", variable.Title);
                            }
                        }
                    }
                    finally
                    {
                        check.SectionEnd();
                    }
                }
                finally
                {
                    check.SectionEnd();
                }
                // Releases the parsed document before the next file is read.
                results = null;

                // Clean up.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// A run counts as good only when its result attribute is "OK"; a missing or different
        /// result counts as bad. Every description, including an empty one, is tallied.
        /// </summary>
        private static void CheckSimulationQuality(RegressionCheck check, XPathNodeIterator nodes)
        {
            int ok = 0, bad = 0;
            Dictionary<string, int> messages = new Dictionary<string, int>();
            string description;
            while (nodes.MoveNext())
            {
                if (nodes.Current.GetAttribute("result", "") == "OK") ok++;
                else bad++;
                description = nodes.Current.GetAttribute("resultDescription", "");
                if (messages.ContainsKey(description))
                    messages[description]++;
                else
                    messages.Add(description, 1);
            }
            // Integer division sets the threshold. With 10 good runs and 3 bad, the threshold is
            // 10 / 4 = 2, so the runs are reported, and the flags are 3 > 10, 3 > 5 and 3 > 3, all
            // false, then true. With no runs at all, 0 > 0 is false and nothing is reported.
            if (bad > ok / 4)
                check.Item(RegressionCheckCategory.None, check.SelectLevel(bad > ok, bad > ok / 2, bad > ok / 3, true),
                    "BadSpyroRuns", ok.ToString(CultureInfo.CurrentCulture), bad.ToString(CultureInfo.CurrentCulture), (bad + ok).ToString(CultureInfo.CurrentCulture));
            // Each distinct description is reported with the number of runs that gave it.
            foreach (string message in messages.Keys)
                check.Item(RegressionCheckCategory.None, RegressionCheckLevel.Information,
                    "SpyroMessages", message, messages[message].ToString(CultureInfo.CurrentCulture));
        }
    }
}

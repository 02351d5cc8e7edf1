/*
 * Turns XML simulation results into a variable list and a numeric matrix that the regression works
 * on, and writes settings, input ranges and fit statistics back out as XML. ReadVariables runs
 * first and builds the ordered variable list from the specification and configuration.
 * ReadSimulationData then fills Values, whose first index follows that list and whose second index
 * is the kept run. Variable equations resolve names and read values through OnArithmeticCheck and
 * OnArithmeticValue, using the run held in _row. EliminateCrossCorrelations, the attempt-list
 * builders and RegressPrepare then change the same Values and variable list in place.
 * Configuration comes from appSettings and an additionalTerms section, cached in static fields for
 * the whole process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using BelneLia.Common.Library;
using BelneLia.Ethylene;
using BelneLia.Ethylene.Common;
using BelneLia.Ethylene.Furnace.Properties;
using BelneLia.ProcessTools.Maths;
using Microsoft.VisualBasic.Devices;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// Builds regression functions.
	/// Takes simulation data and produces simulation correlations.
	/// </summary>
	public partial class RegressionBuilder
	{
		/// <summary>
		/// Filled on first use and then kept for the life of the process, shared by every instance;
		/// the two caches below follow the same pattern.
		/// </summary>
		private static System.Configuration.Configuration _configCache;
		private static KeyValueConfigurationCollection _appSettingsCache;
		/// <summary>
		/// Maps an output name to the title pairs parsed from the additionalTerms section; built on
		/// the first AdditionalTerms call.
		/// </summary>
		private static Dictionary<string, List<StringPair>> _additionalSettingsCache;
		private RegressionData _data;
		/// <summary>
		/// Indexed [variable, run]: the first index follows _variables and the second follows
		/// _simulations. ReadSimulationData sets variable 0 to 1 in each run.
		/// </summary>
		public double[,] Values;
		private List<VariableBuildInfo> _variables;
		/// <summary>
		/// Run column read by OnArithmeticValue; ReadSimulationData sets it before each equation
		/// evaluation.
		/// </summary>
		private int _row;
		private List<FurnaceSimulationInfo> _simulations;
		private string _furnaceType;
		private string _regressionSet;
		private Dictionary<int, RegressionFormula> _rejectedFormulae = new Dictionary<int, RegressionFormula>();
		private IMessage _log;
		private string _selector;
		private bool _generateSequence;
		private object _lockFormula = new object();
		private object _lockCache = new object();
		private int _correlationsDone;
		private int _correlationsToDo;

		/// <summary>
		/// Settings are read for the given optimisation selector. Sequence generation starts on
		/// only when SequenceGenerationLimit is positive. GenerateSequence can change this before
		/// ReadVariables assigns sequence numbers.
		/// </summary>
		public RegressionBuilder(IMessage log, string optimisation)
		{
			_log = log.ValidMessage();
			_selector = optimisation;
			_data = new RegressionData(_selector);
			_generateSequence = _data.SequenceGenerationLimit > 0;
		}

		/// <summary>
		/// Whether to generate the regression sequence.
		/// </summary>
		public bool GenerateSequence { get { return _generateSequence; } set { _generateSequence = value; } }

		private void Log(MessageType messageType, string text)
		{
			_log.Log(messageType, text);
		}

		/// <summary>
		/// Formats with the current culture, so numbers in the logged text follow the user's
		/// locale.
		/// </summary>
		private void Log(MessageType messageType, string format, params object[] items)
		{
			_log.Log(messageType, string.Format(CultureInfo.CurrentCulture, format, items));
		}

		/// <summary>
		/// The furnace type shorthand, obtained from simulation run data.
		/// </summary>
		public string FurnaceType { get { return _furnaceType; } }

		/// <summary>
		/// The regression set name.
		/// </summary>
		public string RegressionSet { get { return _regressionSet; } }

		/// <summary>
		/// The independent and dependent variable definitions.
		/// </summary>
		public List<VariableBuildInfo> Variables { get { return _variables; } }

		/// <summary>
		/// The simulation data.
		/// </summary>
		public List<FurnaceSimulationInfo> Simulations { get { return _simulations; } }

		/// <summary>
		/// Resolves a name used in a variable equation to a variable index. Only calls with no
		/// parameters can match, and the name must be a prefix plus the variable title, compared
		/// case-insensitively. Inputs accept Input_ or Inlet_, outputs accept Output_ or Outlet_,
		/// and None or Ignored variables accept all four prefixes. The first match in list order
		/// wins, and its index goes into checkData for OnArithmeticValue; for example "inlet_x"
		/// matches an Input titled "X".
		/// </summary>
		public bool OnArithmeticCheck(object callbackData, string name, int numberParameters, out object checkData)
		{
			if (numberParameters == 0)
			{
				for (int i = 0; i < _variables.Count; i++)
				{
					VariableBuildInfo variable = _variables[i];
					switch (variable.Type)
					{
						case VariableType.None:
						case VariableType.Ignored:
							if (String.Compare("Input_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0 ||
								String.Compare("Inlet_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0 ||
								String.Compare("Output_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0 ||
								String.Compare("Outlet_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0)
							{
								checkData = i;
								return true;
							}
							break;
						case VariableType.Input:
						case VariableType.InputComposition:
							if (String.Compare("Input_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0 ||
								String.Compare("Inlet_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0)
							{
								checkData = i;
								return true;
							}
							break;
						case VariableType.Output:
						case VariableType.OutputComposition:
							if (String.Compare("Output_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0 ||
								String.Compare("Outlet_" + variable.Title, name, true, CultureInfo.InvariantCulture) == 0)
							{
								checkData = i;
								return true;
							}
							break;
					}
				}
			}
			// When nothing matches, or the call has parameters, the method reports failure and
			// leaves a dummy index of 0.
			checkData = 0;
			return false;
		}

		/// <summary>
		/// Reads the resolved variable at the run selected by _row, so a result only makes sense
		/// once Values exists and _row has been set. The parameters are not used.
		/// </summary>
		public bool OnArithmeticValue(object callbackData, object checkData, object[] parameters, out object result)
		{
			int index = (int)checkData;
			result = Values[index, _row];
			return true;
		}

		/// <summary>
		/// Opens the configuration belonging to the location that Support.Location gives for the
		/// executing assembly, and does so only once.
		/// </summary>
		private static System.Configuration.Configuration ConfigManager
		{
			get
			{
				if (_configCache == null)
				{
					_configCache = ConfigurationManager.OpenExeConfiguration(BelneLia.Common.Library.Support.Location(Assembly.GetExecutingAssembly()));
				}
				return _configCache;
			}
		}

		/// <summary>
		/// The GetSection result is cast directly to AppSettingsSection, and its settings
		/// collection is reused for all later lookups.
		/// </summary>
		public static KeyValueConfigurationCollection AppSettings
		{
			get
			{
				if (_appSettingsCache == null)
				{
					_appSettingsCache = ((AppSettingsSection)ConfigManager.GetSection("appSettings")).Settings;
				}
				return _appSettingsCache;
			}
		}

		/// <summary>
		/// Returns null rather than throwing when the key is absent; callers take null to mean "not
		/// configured".
		/// </summary>
		public static string Config(string name)
		{
			KeyValueConfigurationElement item = AppSettings[name];
			if (item == null)
			{
				return null;
			}
			return item.Value;
		}

		/// <summary>
		/// Looks up "name/selector" first and falls back to the plain name. For example,
		/// Config("priority", "fast") reads priority/fast and then priority. A null or empty
		/// selector goes straight to the plain name.
		/// </summary>
		public static string Config(string name, string selector)
		{
			if (string.IsNullOrEmpty(selector))
			{
				return Config(name);
			}
			string result = Config(name + "/" + selector);
			if (result == null)
			{
				return Config(name);
			}
			return result;
		}

		/// <summary>
		/// Parses the section on the first call. Each value is a comma-separated list of
		/// Title1.Title2 entries, and entries that do not split into exactly two parts on '.' are
		/// dropped, so "A.B,C" gives the single pair (A, B). Keys match outputs case-sensitively,
		/// and an output with no entry gives null.
		/// </summary>
		private static List<StringPair> AdditionalTerms(string output)
		{
			if (_additionalSettingsCache == null)
			{
				KeyValueConfigurationCollection section = ((AppSettingsSection)ConfigManager.GetSection("additionalTerms")).Settings;
				_additionalSettingsCache = new Dictionary<string, List<StringPair>>();
				foreach (string key in section.AllKeys)
				{
					string[] pairs = section[key].Value.Split(',');
					List<StringPair> list = new List<StringPair>();
					foreach (string pair in pairs)
					{
						string[] items = pair.Split('.');
						if (items.Length == 2)
						{
							list.Add(new StringPair(items[0], items[1]));
						}
					}
					_additionalSettingsCache.Add(key, list);
				}
			}
			if (_additionalSettingsCache.ContainsKey(output))
			{
				return _additionalSettingsCache[output];
			}
			return null;
		}

		/// <summary>
		/// Returns true if two input fractions can be combined in a term.
		/// </summary>
		/// <remarks>
		/// The test relies on the observation that it does not make sense to
		/// consider a combination term if the data does not cover a reasonable range
		/// within the subset of feedstocks which contain both components.
		/// </remarks>
		/// <param name="index1">The index of the first variable.</param>
		/// <param name="index2">The index of the second variable.</param>
		/// <returns>Whether the data is deemed satisfactory.</returns>
		private bool IsDataCompatible(int index1, int index2)
		{
			// A limit of 1.0 or more rejects every pair without looking at the data.
			if (_data.CrossTermRangeLimit >= 1.0)
			{
				return false;
			}
			// The run count comes from Values, so _simulations must line up with its columns.
			int runs = Values.GetLength(1);
			double mixedMinimum = 0;
			double mixedMaximum = 0;
			double totalMinimum = 0;
			double totalMaximum = 0;
			bool firstMixed = true;
			bool firstTotal = true;
			// Over runs with positive weight, tracks the second variable's range across all runs,
			// and separately across only the runs where the first variable is non-zero.
			for (int i = 0; i < runs; i++)
			{
				if (_simulations[i].Weight > 0)
				{
					double input = Values[index2, i];
					if (firstTotal)
					{
						totalMinimum = totalMaximum = input;
						firstTotal = false;
					}
					else
					{
						totalMinimum = Math.Min(totalMinimum, input);
						totalMaximum = Math.Max(totalMaximum, input);
					}
					if (Values[index1, i] != 0)
					{
						if (firstMixed)
						{
							mixedMinimum = mixedMaximum = input;
							firstMixed = false;
						}
						else
						{
							mixedMinimum = Math.Min(mixedMinimum, input);
							mixedMaximum = Math.Max(mixedMaximum, input);
						}
					}
				}
			}
			// Rejects the pair when the second variable's range inside the runs that contain the
			// first is smaller than the limit fraction of its full range. For example, with limit
			// 0.2, a full range of 0–10 and a mixed range of 4–5, 1 < 2, so the pair is logged and
			// rejected. If the first variable is never non-zero, both mixed bounds stay 0.
			if (mixedMaximum - mixedMinimum < _data.CrossTermRangeLimit * (totalMaximum - totalMinimum))
			{
				_log.Log(MessageType.Information,
					string.Format(
						CultureInfo.CurrentCulture,
						"Regression terms {0}.{1} eliminated; non-zero {1} cover only a small ({2:G3}-{3:G3}) range of {1} values ({4:G3}-{5:G3}).",
						_variables[index1].Title,
						_variables[index2].Title,
						mixedMinimum,
						mixedMaximum,
						totalMinimum,
						totalMaximum));

				return false;
			}
			return true;
		}

		/// <summary>
		/// Adds a combination term to a list, but only if it is worth trying.
		/// </summary>
		/// <remarks>
		/// The method checks that the combination is possible.
		/// </remarks>
		/// <param name="list">The list to update.</param>
		/// <param name="inputIndex1">The first variable index.</param>
		/// <param name="inputIndex2">The second variable index.</param>
		/// <returns>Whether the &quot;combination&quot; was added.</returns>
		private bool CheckAddAttempt(List<AttemptTerm> list, int inputIndex1, int inputIndex2, int sequence)
		{
			// Filters run in order, and the pair is added only if all of them pass. The first
			// index must be an unmodified input. The second must be an input that the first does
			// not mark as incompatible.
			if (inputIndex1 == inputIndex2)
			{
				return false;
			}
			VariableBuildInfo input1 = _variables[inputIndex1];
			if (!input1.IsInput)
			{
				return false;
			}
			if (input1.IsModified)
			{
				return false;
			}
			VariableBuildInfo input2 = _variables[inputIndex2];
			if (!input2.IsInput)
			{
				return false;
			}
			if (input1.IsIncompatible(input2))
			{
				return false;
			}
			// For two unmodified inputs only first < second is kept, so x·y is added once. A
			// modified second input is allowed at any index, because a modified input can never be
			// the first index.
			if (!input2.IsModified && inputIndex1 > inputIndex2)
			{
				return false;
			}
			// Skips the pair only when both root names are on the do-not-combine list; one listed
			// root alone does not block it.
			if (_data.DoNotCombine.Contains(input1.RootName) && _data.DoNotCombine.Contains(input2.RootName))
			{
				return false;
			}
			// For two composition inputs the range test runs in both directions, and either
			// failure drops the pair.
			if (_data.CrossTermRangeLimit > 0.0 && input1.Type == VariableType.InputComposition && input2.Type == VariableType.InputComposition)
			{
				if (!IsDataCompatible(inputIndex1, inputIndex2))
				{
					return false;
				}
				if (!IsDataCompatible(inputIndex2, inputIndex1))
				{
					return false;
				}
			}
			// Drops the pair if its reverse is already in the list, for example (j, i) when an
			// earlier call added (i, j).
			bool foundReverse = false;
			foreach (AttemptTerm attempt in list)
			{
				if (inputIndex1 == attempt.Index2 && inputIndex2 == attempt.Index1)
				{
					foundReverse = true;
					break;
				}
			}
			if (foundReverse)
			{
				return false;
			}
			list.Add(new AttemptTerm(inputIndex1, inputIndex2, sequence));
			return true;
		}

		/// <summary>
		/// Builds a full list of product terms to attempt.
		/// </summary>
		/// <remarks>
		/// The list may include some terms which have already been selected, or derivable by other means
		/// (such as temperature being part of temperature^2).
		/// </remarks>
		/// <returns>The attempt list.</returns>
		private List<AttemptTerm> BuildDefaultAttemptList(int lastInput)
		{
			List<AttemptTerm> list = new List<AttemptTerm>();

			StringBuilder message = new StringBuilder();
			// Each unmodified input i is tried with every index j up to lastInput. CheckAddAttempt
			// decides which pairs enter the list, all with sequence 0. One log line per input
			// names the partners it accepted.
			for (int i = 0; i <= lastInput; i++)
			{
				VariableBuildInfo inputi = _variables[i];
				if (inputi.IsInput && !inputi.IsModified)
				{
					message.Length = 0;
					message.AppendFormat(Resources.AttemptTerm, inputi.Title);
					int matches = 0;
					for (int j = 0; j <= lastInput; j++)
					{
						if (CheckAddAttempt(list, i, j, 0))
						{
							message.Append(' ');
							message.Append(_variables[j].Title);
							matches++;
						}
					}
					if (matches > 0)
					{
						Log(MessageType.Information, message.ToString());
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Builds the actual list of product terms to attempt from a default list.
		/// </summary>
		/// <remarks>
		/// The definative list of attempts is built from the default list, augmented with additional checks.
		/// </remarks>
		/// <param name="defaultList">The default list of product terms to attempt.</param>
		/// <param name="outputName">The name of the output variable for which the list is to be built.</param>
		/// <returns>The attempt list.</returns>
		private List<AttemptTerm> BuildAttemptList(List<AttemptTerm> defaultList, string outputName)
		{
			// An output with no configured extra terms gets the default list object itself, not a
			// copy.
			List<StringPair> terms = AdditionalTerms(outputName);
			if (terms == null)
			{
				return defaultList;
			}
			// The copy holds the same AttemptTerm objects as the default list, so flags set on a
			// term through either list are shared.
			List<AttemptTerm> actualList = new List<AttemptTerm>();
			actualList.AddRange(defaultList);
			// Each configured pair is matched to variable titles case-insensitively, using the
			// first match only. If either title is not found, nothing is added. Added terms bypass
			// the CheckAddAttempt filters, so they can repeat or reverse a default term.
			foreach (StringPair term in terms)
			{
				for (int i = 0; i < _variables.Count; i++)
				{
					if (String.Compare(_variables[i].Title, term.Item1, true, CultureInfo.InvariantCulture) == 0)
					{
						for (int j = 0; j < _variables.Count; j++)
						{
							if (String.Compare(_variables[j].Title, term.Item2, true, CultureInfo.InvariantCulture) == 0)
							{
								actualList.Add(new AttemptTerm(i, j, 0));
								break;
							}
						}
						break;
					}
				}
			}
			return actualList;
		}

		/// <summary>
		/// Clears the &quot;failed&quot; state on a list of attempts.
		/// </summary>
		/// <param name="list">The list to update.</param>
		private static void ClearFailed(List<AttemptTerm> list)
		{
			// Resets each Failed flag to its FailedOnFirst value rather than to false.
			foreach (AttemptTerm attempt in list)
			{
				attempt.Failed = attempt.FailedOnFirst;
			}
		}

		/// <summary>
		/// Clears the &quot;excluded&quot; state on a list of attempts.
		/// </summary>
		/// <param name="list">The list to update.</param>
		private static void ClearExcluded(List<AttemptTerm> list)
		{
			foreach (AttemptTerm attempt in list)
			{
				attempt.Exclude = false;
			}
		}

		/// <summary>
		/// Applies scaling to the regression data.
		/// </summary>
		private void Scale()
		{
			// Divides each variable's row by its Scale, by multiplying with the reciprocal; for
			// example, Scale 50 turns 100 into 2. Variables of type None keep their raw values.
			int runs = Values.GetLength(1);
			int variables = Values.GetLength(0);
			Log(MessageType.Information, Resources.Scaling);
			for (int i = 0; i < variables; i++)
			{
				VariableBuildInfo variable = _variables[i];
				if (variable.Type != VariableType.None)
				{
					double recip = 1.0 / variable.Scale;
					for (int j = 0; j < runs; j++)
					{
						Values[i, j] *= recip;
					}
				}
			}
		}

		/// <summary>
		/// Returns a message describing the process's memory usage.
		/// </summary>
		/// <returns>The memory usage message.</returns>
		private static string MemoryInfo()
		{
			// Each figure is converted from bytes to whole megabytes by integer division; for
			// example, 3,000,000 bytes becomes 2.
			Process process = Process.GetCurrentProcess();
			return string.Format(
				CultureInfo.CurrentCulture,
				Resources.MemoryUsage,
				process.WorkingSet64 / 1024 / 1024,
				process.PeakWorkingSet64 / 1024 / 1024,
				process.PagedMemorySize64 / 1024 / 1024,
				process.PeakPagedMemorySize64 / 1024 / 1024,
				process.VirtualMemorySize64 / 1024 / 1024,
				process.PeakVirtualMemorySize64 / 1024 / 1024,
				process.PagedSystemMemorySize64 / 1024 / 1024,
				process.NonpagedSystemMemorySize64 / 1024 / 1024);
		}

		/// <summary>
		/// Forces a full collection and waits for pending finalizers to finish.
		/// </summary>
		private static void MemoryClear()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Returns a message describing the process's processor info.
		/// </summary>
		/// <returns>The processor message.</returns>
		private static string ProcessorTimeInfo()
		{
			Process process = Process.GetCurrentProcess();
			return string.Format(
				CultureInfo.CurrentCulture,
				Resources.ProcessorTime,
				process.UserProcessorTime,
				process.PrivilegedProcessorTime,
				process.TotalProcessorTime);
		}

		/// <summary>
		/// Returns a message describing the utilisation of the cache.
		/// </summary>
		/// <returns>The cache utilisation message.</returns>
		private static string OccupancyInfo(DataCache cache)
		{
			return string.Format(
				CultureInfo.CurrentCulture,
				Resources.CacheOccupancy,
				cache.Occupancy(),
				cache.Occupancy2(),
				cache.Hits,
				cache.Misses);
		}

		/// <summary>
		/// Logs the available virtual memory. When it is below 10,000,000 bytes, the method empties
		/// the cache and forces a collection so the cached data can be reclaimed.
		/// </summary>
		private void MemoryFreeCheck(DataCache cache)
		{
			ComputerInfo info = new ComputerInfo();
			_log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, "Available memory {0}", info.AvailableVirtualMemory));
			if (info.AvailableVirtualMemory < 10000000)
			{
				_log.Log(MessageType.Information, "Releasing cache to free memory.");
				cache.Clear();
				GC.Collect();
			}
		}

		/// <summary>
		/// Prepare for the regression process.
		/// </summary>
		/// <param name="lastInput">Receives the index of the last input variable.</param>
		/// <param name="firstOutput">Receives the index of the first output variable.</param>
		/// <param name="lastOutput">Receives the index of the last output variable.</param>
		/// <returns>Whether the regression can continue.</returns>
		private bool RegressPrepare(out int lastInput, out int firstOutput, out int lastOutput)
		{
			int runs = Values.GetLength(1);
			int variables = Values.GetLength(0);

			Log(MessageType.Status, Resources.PreparingRegression);

			try
			{
				// With no runs, all three indices are set to 0 and false tells the caller to stop.
				if (runs <= 0)
				{
					Log(MessageType.Warning, Resources.NoData);
					firstOutput = lastOutput = lastInput = 0;
					return false;
				}
				Log(MessageType.Information, Resources.ProcInOut);
				int inCount = 0;
				lastInput = -1;
				// Counts the inputs and keeps the index of the last one. lastInput stays -1 when
				// there are none. Non-inputs that fall inside 0..lastInput are filtered out later
				// by CheckAddAttempt.
				for (int i = 0; i < variables; i++)
				{
					if (_variables[i].IsInput)
					{
						inCount++;
						lastInput = i;
						Log(MessageType.Information, Resources.Input, inCount, _variables[i]);
					}
				}
				int outCount = 0;
				lastOutput = firstOutput = -1;
				// firstOutput and lastOutput stay -1 when there are no outputs.
				for (int i = 0; i < variables; i++)
				{
					if (_variables[i].IsOutput)
					{
						outCount++;
						if (firstOutput == -1)
						{
							firstOutput = i;
						}
						lastOutput = i;
						Log(MessageType.Information, Resources.Output, outCount, _variables[i]);
					}
				}
				// A composition output whose minimum is below a positive LogThreshold is marked
				// for the log domain and keeps a scale of 1. Every other variable takes its Mean
				// as its scale; for example, a mean of 850 divides its values by 850.
				for (int i = 0; i < variables; i++)
				{
					if (_data.LogThreshold > 0 && _variables[i].Type == VariableType.OutputComposition && _variables[i].Min < _data.LogThreshold)
					{
						_variables[i].IsLogDomain = true;
						_variables[i].Scale = 1.0;
					}
					else
					{
						_variables[i].Scale = _variables[i].Mean;
					}
				}
				// Values is divided here, so running preparation twice would scale the data twice.
				Scale();
				return true;
			}
			finally
			{
				// StatusClear is logged whether preparation succeeds, returns early or throws.
				Log(MessageType.StatusClear, null);
			}
		}

		private partial class FormulaFit
		{
			/// <summary>
			/// Takes the builder's Values array itself, indexed [variable, run].
			/// </summary>
			private double[,] _data;
			private double[] _weights;
			/// <summary>
			/// Sized runs by formula terms and filled by ComputeTemp when the object is
			/// constructed.
			/// </summary>
			private double[,] _temp;
			/// <summary>
			/// Weight of the negative-value penalty in the total that Evaluate returns.
			/// </summary>
			private double _factor;
			private int _rows;
			private int _length;
			private int _outputIndex;
			private RegressionFormula _formula;
			private double _error;
			private double _bad;
			private IMessage _log;

			internal FormulaFit(RegressionFormula formula, double[,] data, double[] weights, int outputIndex, double factor, IMessage log)
			{
				_formula = formula;
				_length = _formula.Count;
				_data = data;
				_weights = weights;
				// The row count is taken from the weights array, so that array must have one entry
				// per run in the data.
				_rows = _weights.Length;
				_outputIndex = outputIndex;
				_temp = new double[_rows, _length];
				_factor = factor;
				_log = log;
				ComputeTemp();
			}

			/// <summary>
			/// Objective for the optimiser. After Calculate runs for the given coefficients, the
			/// total is _error plus _factor times _bad; for example, error 0.4, bad 0.05 and factor
			/// 10 give 0.9. Each evaluation is logged only when a log was supplied.
			/// </summary>
			internal double Evaluate(double[] coefficients)
			{
				Calculate(coefficients);
				double total = _error + _factor * _bad;
				if (_log != null)
				{
					_log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, "Total {0}, error {1}, negative {2}", total, _error, _bad));
				}
				return total;
			}
		}

		/// <summary>
		/// Adjusts a formula's coefficients so that its estimates avoid negative values.
		/// </summary>
		private void EnsurePositive(RegressionFormula formula, double[] weights, double[] residuals, int outputIndex, double factor)
		{
			// The fit gets no log, so the optimiser's repeated evaluations are not written out.
			FormulaFit fit = new FormulaFit(formula, Values, weights, outputIndex, factor, null);

			double[] coefficients = new double[formula.Count];
			double[] increments = new double[formula.Count];
			Log(MessageType.Detail,
				string.Format(
					CultureInfo.CurrentCulture,
					Resources.Progress2,
					_variables[outputIndex].Title,
					formula.Count,
					formula.Fit,
					formula.Error,
					formula.HowManyNegative,
					formula.NegativeError,
					"after regression.",
					formula.Disparity));

			// Converts each coefficient to the scaled space of Values: divide by the output's
			// scale, then multiply by both factor scales of the term. For example, raw 6 with
			// output scale 2 and factor scales 3 and 1 gives 9. Each starting search step is 10%
			// of the coefficient's size, so a zero coefficient gets a zero step.
			for (int i = 0; i < coefficients.Length; i++)
			{
				coefficients[i] = formula.Coefficient[i] / _variables[outputIndex].Scale * (_variables[formula.Index1[i]].Scale * _variables[formula.Index2[i]].Scale);
				increments[i] = Math.Abs(coefficients[i]) * 0.1;
			}
			// The most negative value correction must be added to the coefficients.
			coefficients[0] -= formula.MostNegative / _variables[outputIndex].Scale;
			// The other coefficients are multiplied by 1 + 2·MostNegative/(Minimum + Maximum); for
			// example, MostNegative 1, Minimum 0 and Maximum 10 give 1.2. Coefficient 0 is only
			// shifted, never multiplied.
			double offsetFactor = 1.0 + 2.0 * formula.MostNegative / (formula.Minimum + formula.Maximum);
			for (int i = 1; i < coefficients.Length; i++)
			{
				coefficients[i] *= offsetFactor;
			}
			// Recomputes the formula's error statistics for these trial coefficients so the log
			// shows the effect of the offset.
			RegressCalculateError(weights.Length, weights, outputIndex, formula, residuals, coefficients);
			Log(MessageType.Detail,
				string.Format(
					CultureInfo.CurrentCulture,
					Resources.Progress2,
					_variables[outputIndex].Title,
					formula.Count,
					formula.Fit,
					formula.Error,
					formula.HowManyNegative,
					formula.NegativeError,
					"after offset.",
					formula.Disparity));

			// The Powell search uses tolerance 0.001 and at most 200 iterations. It minimises
			// FormulaFit.Evaluate starting from the offset coefficients, and the coefficients
			// array is then read as the result.
			RootN optimiser = new RootN() { Tolerance = 0.001, IterationLimit = 200 };
			// A NaN result from Powell means no usable optimum was found. The formula's
			// coefficients then stay as they were before the offset.
			if (!double.IsNaN(optimiser.Powell(fit.Evaluate, coefficients, increments)))
			{
				RegressCalculateError(weights.Length, weights, outputIndex, formula, residuals, coefficients);
				Log(MessageType.Detail,
					string.Format(
						CultureInfo.CurrentCulture,
						Resources.Progress2,
						_variables[outputIndex].Title,
						formula.Count,
						formula.Fit,
						formula.Error,
						formula.HowManyNegative,
						formula.NegativeError,
						"after optimisation.",
						formula.Disparity));
				// Applies a second shift using the MostNegative just recomputed, then undoes the
				// scaling of the first conversion. With output scale 2 and factor scales 3 and 1,
				// a scaled 9 becomes 6 again.
				coefficients[0] -= formula.MostNegative / _variables[outputIndex].Scale;
				for (int i = 0; i < coefficients.Length; i++)
				{
					formula.Coefficient[i] = coefficients[i] * _variables[outputIndex].Scale / (_variables[formula.Index1[i]].Scale * _variables[formula.Index2[i]].Scale);
				}
				// Statistics are recomputed once the final coefficients have been written into the
				// formula.
				RegressCalculateError(weights.Length, weights, outputIndex, formula, residuals, coefficients);
				Log(MessageType.Detail,
					string.Format(
					CultureInfo.CurrentCulture,
					Resources.Progress2,
					_variables[outputIndex].Title,
					formula.Count,
					formula.Fit,
					formula.Error,
					formula.HowManyNegative,
					formula.NegativeError,
					"after residual offset.",
					formula.Disparity));
			}
		}

		/// <summary>
		/// Records every regression setting as attributes of one settings element. List settings
		/// become comma-joined child elements, with one RegressionSequence element per sequence.
		/// Numbers and booleans go through XmlConvert, so the text does not depend on the culture.
		/// </summary>
		private void WriteSettingsXml(XmlWriter output)
		{
			output.WriteStartElement("settings");
            output.WriteAttributeString("ApplicationVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString());
            output.WriteAttributeString("CompositionForms", _data.CompositionForms);
			output.WriteAttributeString("CrossCorrelationLimit", XmlConvert.ToString(_data.CrossCorrelationLimit));
			output.WriteAttributeString("CrossTermRangeLimit", XmlConvert.ToString(_data.CrossTermRangeLimit));
			output.WriteAttributeString("Exclude", XmlConvert.ToString(_data.Exclude));
			// The solver algorithm comes from configuration with the selector fallback, not from
			// _data.
			output.WriteAttributeString("FittingSolverAlgorithm", Config("fittingSolverAlgorithm", _selector));
			output.WriteAttributeString("FullSearchSwitch", XmlConvert.ToString(_data.FullSearchSwitch));
			output.WriteAttributeString("ImproveLimit", XmlConvert.ToString(_data.ImproveLimit));
			output.WriteAttributeString("LogThreshold", XmlConvert.ToString(_data.LogThreshold));
			output.WriteAttributeString("MultiThread", XmlConvert.ToString(_data.MultiThread));
			output.WriteAttributeString("OffsetName", _data.OffsetName);
			output.WriteAttributeString("OutputThreshold", XmlConvert.ToString(_data.OutputThreshold));
			output.WriteAttributeString("PriorityFullSearchSwitch", XmlConvert.ToString(_data.PriorityFullSearchSwitch));
			output.WriteAttributeString("PriorityTermLimit", XmlConvert.ToString(_data.PriorityTermLimit));
			output.WriteAttributeString("RejectTermContribution", XmlConvert.ToString(_data.RejectTermContribution));
			output.WriteAttributeString("RegressionLimit", XmlConvert.ToString(_data.RegressionLimit));
			output.WriteAttributeString("RegressionOmitDerivedInputs", XmlConvert.ToString(_data.RegressionOmitDerivedInputs));
			output.WriteAttributeString("RmsLimit", XmlConvert.ToString(_data.RmsLimit));
			output.WriteAttributeString("SuppressNegativeCompositions", XmlConvert.ToString(_data.SuppressNegativeCompositions));
			output.WriteAttributeString("TermFullStep", XmlConvert.ToString(_data.TermFullStep));
			output.WriteAttributeString("TermLimit", XmlConvert.ToString(_data.TermLimit));
			output.WriteAttributeString("UseLumping", XmlConvert.ToString(_data.UseLumping));
			output.WriteAttributeString("SequenceGenerationThreshold", XmlConvert.ToString(_data.SequenceGenerationThreshold));
			output.WriteAttributeString("SequenceGenerationLimit", XmlConvert.ToString(_data.SequenceGenerationLimit));
			output.WriteAttributeString("SequenceGenerationMustImprove", XmlConvert.ToString(_data.SequenceGenerationMustImprove));
			output.WriteElementString("DoNotCombine", string.Join(", ", _data.DoNotCombine.ToArray()));
			output.WriteElementString("FixedOutputs", string.Join(", ", _data.FixedOutputs.ToArray()));
			output.WriteElementString("RegressionSequenceReuse", string.Join(", ", _data.RegressionSequenceReuse.ToArray()));
			foreach (List<string> sequence in _data.RegressionSequence)
			{
				output.WriteElementString("RegressionSequence", string.Join(", ", sequence.ToArray()));
			}
			output.WriteEndElement();
		}

		/// <summary>
		/// Writes one correlation element per output, holding its fit, its error and the range of
		/// its simulated data. A log-domain marker is added when the output was fitted in the log
		/// domain. The formula then writes its own terms, using the variable list for titles.
		/// </summary>
		private void WriteRegressionXmlCorrelationSection(XmlWriter output, int outputIndex, RegressionFormula formula)
		{
			VariableBuildInfo variable = _variables[outputIndex];
			output.WriteStartElement("correlation");
            output.WriteAttributeString("name", variable.Title);
            output.WriteAttributeString("correlation", XmlConvert.ToString(formula.Fit));
			output.WriteAttributeString("error", XmlConvert.ToString(formula.Error));
			output.WriteAttributeString("simulationDataMinimum", XmlConvert.ToString(variable.Min));
			output.WriteAttributeString("simulationDataMaximum", XmlConvert.ToString(variable.Max));
			if (variable.IsLogDomain)
			{
				output.WriteAttributeString("domain", "log");
			}
			formula.WriteXml(output, null, _variables);
			output.WriteEndElement();
		}

		/// <summary>
		/// Lists each input with its range and any defining equation, with lumped variables nested
		/// as lump elements. Ignored variables are also listed as inputs with an ignored flag, so
		/// their ranges are still recorded. Ranges are written with the invariant culture.
		/// </summary>
		private void WriteRegressionXmlInputSection(XmlWriter output)
		{
			output.WriteStartElement("inputs");
			foreach (VariableBuildInfo input in _variables)
			{
				if (input.IsInput)
				{
					output.WriteStartElement("input");
					output.WriteAttributeString("name", input.Title);
					output.WriteAttributeString("minimum", input.Min.ToString(CultureInfo.InvariantCulture));
					output.WriteAttributeString("maximum", input.Max.ToString(CultureInfo.InvariantCulture));
					if (input.Equation != null)
					{
						output.WriteAttributeString("equation", input.Equation.Equation);
					}
					if (input.Lumped != null)
					{
						foreach (VariableBuildInfo lumped in input.Lumped)
						{
							output.WriteStartElement("lump");
							output.WriteAttributeString("name", lumped.Title);
							output.WriteAttributeString("minimum", lumped.Min.ToString(CultureInfo.InvariantCulture));
							output.WriteAttributeString("maximum", lumped.Max.ToString(CultureInfo.InvariantCulture));
							if (input.Equation != null)
							{
								output.WriteAttributeString("equation", lumped.Equation.Equation);
							}
							output.WriteEndElement();
						}
					}
					output.WriteEndElement();
				}
				if (input.Type == VariableType.Ignored)
				{
					output.WriteStartElement("input");
					output.WriteAttributeString("name", input.Title);
					output.WriteAttributeString("minimum", input.Min.ToString(CultureInfo.InvariantCulture));
					output.WriteAttributeString("maximum", input.Max.ToString(CultureInfo.InvariantCulture));
					// bool.ToString gives "True" with a capital, unlike the lowercase "true" that
					// XmlConvert gives elsewhere.
					output.WriteAttributeString("ignored", true.ToString());
					output.WriteEndElement();
				}
			}
			output.WriteEndElement();
		}

		/// <summary>
		/// Excludes conflicting product terms.
		/// </summary>
		/// <remarks>
		/// Term exclusions are read from the application setting exclude.&lt;modifier&gt;, a comma-separated list of modifiers.
		/// </remarks>
		private void ExcludeConflictingTerms(int index1, int index2, List<AttemptTerm> attemptList)
		{
			// The setting key uses the first variable's modifier name, or "value" when it is
			// unmodified. If no such setting exists, nothing is excluded.
			string excludeValue;
			// Given variable1.variable2
			excludeValue = Config("exclude." + (_variables[index1].Modifier == null ? "value" : _variables[index1].Modifier.Modifier));
			if (!string.IsNullOrEmpty(excludeValue))
			{
				string root1 = _variables[index1].RootName;
				string root2 = _variables[index2].RootName;
				List<string> excludeList = new List<string>();
				excludeList.AddRange(excludeValue.Split(','));
				// Marks as excluded every live term (not yet excluded or failed) that joins the
				// same two roots. For terms in the given order, the test is whether the second
				// variable's modifier name is listed. For terms stored in reverse order, the first
				// variable's modifier name is tested. For example, given log A with plain B, and
				// exclude.<log> set to "value", every live A·B pairing is excluded.
				foreach (AttemptTerm attempt in attemptList)
				{
					if (!attempt.Exclude && !attempt.Failed)
					{
						if (_variables[attempt.Index1].RootName == root1 && _variables[attempt.Index2].RootName == root2)
						{
							if (excludeList.Contains(_variables[index2].Modifier == null ? "value" : _variables[index2].Modifier.Modifier))
							{
								attempt.Exclude = true;
							}
						}
						if (_variables[attempt.Index2].RootName == root1 && _variables[attempt.Index1].RootName == root2)
						{
							if (excludeList.Contains(_variables[index1].Modifier == null ? "value" : _variables[index1].Modifier.Modifier))
							{
								attempt.Exclude = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns at once if a variable with this title and type already exists, so an input found
		/// in several sources is added only once.
		/// </summary>
		private static void AddVariables(List<VariableBuildInfo> variables, string name, VariableType type, FittingType fit, BelneLia.Common.Library.Arithmetic equation, string forms)
		{
			foreach (VariableBuildInfo variable in variables)
			{
				if (variable.Title == name && variable.Type == type)
				{
					return;
				}
			}
			if (string.IsNullOrEmpty(forms))
			{
				variables.Add(new VariableBuildInfo(name, type, fit));
			}
            else
            {
                List<VariableBuildInfo> additional = new List<VariableBuildInfo>();
                // Break forms up
                string[] formsArray = forms.Split(',');
                // Each comma-separated form adds one variant. "none" in any case adds an Ignored
                // copy. A known correlation function adds a variant carrying either the equation
                // (when the function has no Xml) or the function as its modifier. An unknown form
                // adds nothing, so three forms with one unknown give two variants.
                foreach (string form in formsArray)
                {
                    if (string.Compare(form, "none", true, CultureInfo.InvariantCulture) == 0)
                    {
                        VariableBuildInfo ignored = new VariableBuildInfo(name, VariableType.Ignored, FittingType.None);
                        if (equation != null)
                        {
                            ignored.Equation = equation;
                        }
                        additional.Add(ignored);
                    }
                    else
                    {
                        CorrelationFunction function = CorrelationFunction.GetFunction(form);
                        if (function != null)
                        {
                            VariableBuildInfo variable = new VariableBuildInfo(name, type, fit);
                            if (string.IsNullOrEmpty(function.Xml))
                            {
                                if (equation != null)
                                {
                                    variable.Equation = equation;
                                }
                            }
                            else
                            {
                                variable.Modifier = function;
                            }

                            additional.Add(variable);
                        }
                    }
                }
                // Records every pair of the variants just made as incompatible, from the earlier
                // one to the later. Three variants give three pairs, and CheckAddAttempt consults
                // them through IsIncompatible.
                for (int i = 0; i < (additional.Count - 1); i++)
                {
                    for (int j = i + 1; j < additional.Count; j++)
                    {
                        additional[i].AddIncompatible(additional[j]);
                    }
                }
                variables.AddRange(additional);
            }
        }

		public static List<string> ConfigList(string name)
		{
			return ConfigList(name, null);
		}

		/// <summary>
		/// Splits on commas without trimming, so "a, b" yields "a" and " b". A missing or empty
		/// value gives null, not an empty list.
		/// </summary>
		public static List<string> ConfigList(string name, string selector)
		{
			string value = Config(name, selector);
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}

			return new List<string>(value.Split(','));
		}

		/// <summary>
		/// Extracts the variable set from the specification file.
		/// </summary>
		/// <param name="specification">The specification document.</param>
		public void ReadVariables(XPathNavigator specification)
		{
			XPathNodeIterator i;
			// Enumerate available variables.
			List<VariableBuildInfo> variables = new List<VariableBuildInfo>();
			List<string> exclude = null;
			List<string> fixedOutputs = _data.FixedOutputs;
			List<string> onlyRegress = _data.OnlyRegress;

			#region Derived Inputs (regressed from above)
			// The offset is added first, matching the 1 that ReadSimulationData writes into
			// variable 0 of every run.
			variables.Add(new VariableBuildInfo(_data.OffsetName, VariableType.Offset));
			// When derived inputs are omitted, each derivedInput name goes into an exclusion list
			// that every input source below checks.
			if (_data.RegressionOmitDerivedInputs)
			{
				exclude = new List<string>();
				i = specification.Select("//derivedInputs/derivedInput");
				while (i.MoveNext())
				{
					exclude.Add(i.Current.GetAttribute("name", ""));
				}
			}
			#endregion

			#region Standard Furnace Inputs
			i = specification.Select("//functions/function");
			while (i.MoveNext())
			{
				XPathNavigator item = i.Current;
				string name = item.GetAttribute("name", "");
				// A function becomes a variable only if its name is a standard furnace input. Its
				// equation text is passed on, with forms read from modifiers.<name> for the
				// selector.
				if (FurnaceSupport.StandardFurnaceInputs.Contains(name))
				{
					BelneLia.Common.Library.Arithmetic equation = new BelneLia.Common.Library.Arithmetic();
					equation.Equation = item.GetAttribute("equation", "");

					// Remove standard furnace inputs that are already regressed.
					if (exclude == null || !exclude.Contains(name))
					{
						AddVariables(variables, name, VariableType.Input, FittingType.None, equation, Config("modifiers." + name, _selector));
					}
				}
			}
			#endregion

			// Ensure we got furnace type and regression set data.
			_furnaceType = specification.SelectSingleNode("//simulationResults/@furnaceType").ToString();
			// These attributes are read before the successful-run check, so they are set even when
			// the method returns early.
			_regressionSet = specification.SelectSingleNode("//simulationResults/@regressionSet").ToString();

			#region Simulation Inputs
			// Variable names come from the first successful run only, and later runs are matched
			// against them by ReadSimulationData. With no successful run, the method returns and
			// _variables is left unchanged.
			i = specification.Select("//spyroRun[@result=\"OK\"]");
			if (i.Count == 0)
			{
				return;
			}
			// For now we read just one scenario.
			i.MoveNext();
			// Operating parameter inputs
			XPathNodeIterator j = i.Current.Select("inputs/operatingParameters/@*");
			// Operating parameters become inputs only if they are standard furnace inputs. Any
			// already added from functions are skipped by AddVariables' duplicate check.
			while (j.MoveNext())
			{
				string name = j.Current.Name;
				if (exclude == null || !exclude.Contains(name))
				{
					if (FurnaceSupport.StandardFurnaceInputs.Contains(name))
					{
						AddVariables(variables, name, VariableType.Input, FittingType.None, null, Config("modifiers." + name, _selector));
					}
				}
			}
			// fullAnalysis inputs
			j = i.Current.Select("inputs/fullAnalysis/@*");
			// Every feed composition entry becomes a composition input. Its forms come from the
			// per-name modifiers setting, or from the general composition forms when that setting
			// is absent.
			while (j.MoveNext())
			{
				string name = j.Current.Name;
				if (exclude == null || !exclude.Contains(name))
				{
					AddVariables(variables, name, VariableType.InputComposition, FittingType.None, null, Config("modifiers." + name, _selector) ?? _data.CompositionForms);
				}
			}
			#endregion

			#region Simulation Outputs
			// performanceParameters outputs
			j = i.Current.Select("outputs/performanceParameters/@*");
			// A performance output must pass both the fixed-outputs list and the only-regress
			// list; a null list lets every name through.
			while (j.MoveNext())
			{
				string name = j.Current.Name;
				// Check against settings file.
				if (fixedOutputs == null || fixedOutputs.Contains(name))
				{
					if (onlyRegress == null || onlyRegress.Contains(name))
					{
						AddVariables(variables, name, VariableType.Output, FittingType.CorrelationCoefficient, null, null);
					}
				}
			}
			// fullAnalysis outputs
			j = i.Current.Select("outputs/fullAnalysis/@*");
			// Composition outputs are filtered by the only-regress list alone and are fitted by
			// root mean square.
			while (j.MoveNext())
			{
				string name = j.Current.Name;
				// Check against settings file.
				if (onlyRegress == null || onlyRegress.Contains(name))
				{
					AddVariables(variables, name, VariableType.OutputComposition, FittingType.RootMeanSquare, null, null);
				}
			}
			#endregion

			// Sorting must come before equations are compiled, because the indices that
			// OnArithmeticCheck returns during Compile point into the final list order.
			_variables = variables;
			SortVariables();

			#region Evaluate Functions
			foreach (VariableBuildInfo variable in _variables)
			{
				if (variable.Equation != null)
				{
					// Each equation resolves names through OnArithmeticCheck during Compile and
					// reads run values through OnArithmeticValue during evaluation.
					variable.Equation.CallbackData = _variables;
					variable.Equation.OnCheck = OnArithmeticCheck;
					variable.Equation.OnValue = OnArithmeticValue;
					variable.Equation.Compile();
				}
			}
			#endregion

			#region Regression Sequence Numbers
			// Where we have a list of variables which must be regressed together, associate a sequence number with each of
			// the affected variables.
			foreach (VariableBuildInfo variable in _variables)
			{
				// With sequence generation on, every output starts in sequence 0. Otherwise an
				// output takes the index of the first configured sequence that names it, or the
				// sequence count if none does; for example, two sequences and an unlisted output
				// give 2.
				if (variable.IsOutput)
				{
					if (_generateSequence)
					{
						variable.Sequence = 0;
					}
					else
					{
						variable.Sequence = _data.RegressionSequence.Count;
						for (int n = 0; n < _data.RegressionSequence.Count; n++)
						{
							if (_data.RegressionSequence[n].Contains(variable.Title))
							{
								variable.Sequence = n;
								break;
							}
						}
					}
				}
			}
			#endregion
		}

		private void SortVariables()
		{
			// Moves outputs named in the priority setting to the front of the output block, in the
			// setting's order, matching titles case-insensitively. Moved outputs are flagged as
			// priority.
			List<string> priorityList = ConfigList("priority", _selector);
			int priorityStart = -1;
			if (priorityList != null && priorityList.Count > 0)
			{
				for (int i = 0; i < _variables.Count; i++)
				{
					if (_variables[i].IsOutput)
					{
						priorityStart = i;
						break;
					}
				}
				foreach (string priority in priorityList)
				{
					// For example, outputs C, A, B with priority "B,A" first become B, C, A and
					// then B, A, C. priorityStart advances after each match so the next priority
					// output lands after the last one.
					for (int i = priorityStart; i < _variables.Count; i++)
					{
						if (_variables[i].IsOutput && string.Compare(_variables[i].Title, priority, true, CultureInfo.InvariantCulture) == 0)
						{
							if (i != priorityStart)
							{
								VariableBuildInfo variable = _variables[i];
								_variables.RemoveAt(i);
								_variables.Insert(priorityStart, variable);
								variable.IsPriority = true;
							}
							priorityStart++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the simulation data from file.
		/// </summary>
		/// <param name="specification">The simulation results document.</param>
		public void ReadSimulationData(XPathNavigator specification)
		{
			List<double[]> inputOutput = new List<double[]>();
			List<FurnaceSimulationInfo> simulations = new List<FurnaceSimulationInfo>();
			List<VariableBuildInfo> variables = _variables;

			int width = variables.Count;
			double defaultWeight;
			double simulationWeight;

			XPathNodeIterator i = specification.Select("//simulationResult");
			while (i.MoveNext())
			{
				// A simulationResult's weight is the default for its runs; a missing or unparsable
				// weight counts as 1.
				if (!double.TryParse(i.Current.GetAttribute("weight", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out defaultWeight))
				{
					defaultWeight = 1.0;
				}
				XPathNodeIterator j = i.Current.Select("spyroRun[@result=\"OK\"]");
				while (j.MoveNext())
				{
					FurnaceSimulationInfo simulation = new FurnaceSimulationInfo(i.Current);
					// A run's own weight overrides the default. Runs with zero or negative weight
					// are dropped, so they appear in neither Values nor Simulations.
					if (double.TryParse(j.Current.GetAttribute("weight", ""), NumberStyles.Any, CultureInfo.InvariantCulture, out simulationWeight))
					{
						simulation.Weight = simulationWeight;
					}
					else
					{
						simulation.Weight = defaultWeight;
					}
					if (simulation.Weight <= 0.0)
					{
						continue;
					}
					double[] simulationData = new double[width];
					// Variable 0 is the offset, so every run holds a constant 1 there.
					simulationData[0] = 1;
					XPathNodeIterator k = j.Current.Select("inputs/operatingParameters/@*");
					while (k.MoveNext())
					{
						string name = k.Current.Name;
						for (int w = 0; w < width; w++)
						{
							// Every Input or Ignored variable whose title matches receives the
							// value. Variables that no attribute names keep 0.
							if (variables[w].Type == VariableType.Input || variables[w].Type == VariableType.Ignored)
							{
								if (variables[w].Title == name)
								{
									simulationData[w] = k.Current.ValueAsDouble;
								}
							}
						}
					}
					k = j.Current.Select("inputs/fullAnalysis/@*");
					while (k.MoveNext())
					{
						string name = k.Current.Name;
						for (int w = 0; w < width; w++)
						{
							if (variables[w].Type == VariableType.InputComposition && variables[w].Title == name)
							{
								simulationData[w] = k.Current.ValueAsDouble;
							}
						}
					}
					k = j.Current.Select("outputs/performanceParameters/@*");
					while (k.MoveNext())
					{
						string name = k.Current.Name;
						for (int w = 0; w < width; w++)
						{
							if (variables[w].Type == VariableType.Output && variables[w].Title == name)
							{
								simulationData[w] = k.Current.ValueAsDouble;
							}
						}
					}
					k = j.Current.Select("outputs/fullAnalysis/@*");
					while (k.MoveNext())
					{
						string name = k.Current.Name;
						for (int w = 0; w < width; w++)
						{
							if (variables[w].Type == VariableType.OutputComposition && variables[w].Title == name)
							{
								simulationData[w] = k.Current.ValueAsDouble;
							}
						}
					}
					inputOutput.Add(simulationData);
					simulations.Add(simulation);
				}
			}
			int height = inputOutput.Count;
			Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Resources.LoadedData, height));
			// Values points to the new matrix before it is filled, so the equation callbacks below
			// read this same array.
			double[,] temp = new double[width, height];
			Values = temp;
			#region Copy the input/output data from array of arrays to an array.
			for (int j = 0; j < height; j++)
			{
				double[] line = inputOutput[j];
				for (int w = 0; w < width; w++)
				{
					temp[w, j] = line[w];
				}
			}
			#endregion

			#region Evaluate any function expressions in the data.
			Log(MessageType.Information, Resources.EvaluatingFunctions);
			for (int w = 0; w < _variables.Count; w++)
			{
				VariableBuildInfo variable = _variables[w];
				if (variable.Equation != null)
				{
					Log(MessageType.Information, Resources.Evaluating, variable.Title, variable.Equation.Equation);
					for (int j = 0; j < height; j++)
					{
						// Disabled runs are skipped. _row must be set before Value is read,
						// because OnArithmeticValue takes the run from it.
						if (simulations[j].Enabled)
						{
							_row = j;
							try
							{
								temp[w, j] = variable.Equation.Value;
							}
							catch (Exception exception)
							{
								// A run whose equation throws is disabled but stays in Values, and
								// its cell keeps whatever it held before.
								simulations[j].Enabled = false;
								Log(MessageType.Error, Resources.UnableToEvaluate, variable.Title, j);
								Log(MessageType.Error, Resources.Error, exception.Message);
								Log(MessageType.Warning, Resources.SimulationExcluded);
							}
						}
					}
				}
			}
			#endregion

			#region Apply any modification functions.
			// Runs after equation evaluation, so modifiers work on equation results as well as on
			// raw values.
			Log(MessageType.Information, Resources.ProcFuncs);
			for (int w = 0; w < width; w++)
			{
				VariableBuildInfo modifier = variables[w];
				// Each modified input is computed from the first unmodified variable with the same
				// root, by applying its modifier to that variable's value in every run.
				if (modifier.IsInput && modifier.IsModified)
				{
					for (int i2 = 0; i2 < width; i2++)
					{
						VariableBuildInfo modified = variables[i2];
						if (modified.RootName == modifier.RootName && !modified.IsModified)
						{
							Log(MessageType.Information, Resources.Computing, modifier.Title);
							for (int j = 0; j < height; j++)
							{
								temp[w, j] = modifier.Modifier.Value(temp[i2, j]);
							}
							break;
						}
					}
				}
			}
			#endregion

			_simulations = simulations;
			#region Merge the case descriptor where inputs are the same.

			// Each run's case label is built from the unmodified Input variables that directly
			// follow the offset, stopping at the first variable that is not one; for example,
			// T=850 and P=2 give "T=850 P=2".
			for (int simulation = 0; simulation < height; simulation++)
			{
				string caseName = "";
				for (int w = 1; w < width; w++)
				{
					// Not all inputs are used by the regression, but there must be at least one
					// at the beginning of the case name.
					if (variables[w].Type != VariableType.Input || variables[w].IsModified)
					{
						break;
					}
					caseName = caseName + " " + variables[w].Title + "=" + temp[w, simulation].ToString(CultureInfo.InvariantCulture);
				}
				_simulations[simulation].Case = caseName.Trim();
			}
			#endregion
		}

		/// <summary>
		/// Eliminates any variables which are cross-correlated.
		/// </summary>
		/// <remarks>
		/// Two variables can be cross-correlated in the simulation data.
		/// The second effectively repeats much of the information of the first.
		/// This method identifies such pairs, and either combines them into a
		/// single lump, or eliminates one.
		/// </remarks>
		/// <returns>Whether any variables were combined into lumps.</returns>
		public bool EliminateCrossCorrelations()
		{
			bool combined = false;
			int count = 0;
			int ignoreIndex = -1;
			Correlation carrier = new Correlation();
			int runs = Values.GetLength(1);

			// Compares each pair of unmodified composition inputs i < j. At or above the limit
			// with lumping on, a positive correlation folds j into i. A negative correlation
			// starts, or adds to, a second group headed by the first such j. With lumping off, the
			// variable with the smaller range is ignored.
			for (int i = 0; i < _variables.Count; i++)
			{
				if (_variables[i].Type == VariableType.InputComposition && !_variables[i].IsModified)
				{
					VariableBuildInfo combine = null;
					VariableBuildInfo retain = _variables[i];
					for (int j = i + 1; j < _variables.Count; j++)
					{
						if (_variables[j].Type == VariableType.InputComposition && !_variables[j].IsModified)
						{
							// The one Correlation accumulator is cleared for each pair and given
							// both variables' values with each run's weight.
							carrier.Clear();
							for (int k = 0; k < runs; k++)
							{
								carrier.Add(Values[i, k], Values[j, k], _simulations[k].Weight);
							}
							if (carrier.CorrelationCoefficient >= _data.CrossCorrelationLimit)
							{
								if (_data.UseLumping)
								{
									if (carrier.IsPositiveCorrelation)
									{
										// Combine them into a lump.
										retain.AddLumpWith(_variables[j]);
										// j's values are added into i and i's variants are
										// recomputed, so later pairs with i compare against the
										// summed lump.
										CombineValues(i, j);
									}
									else
									{
										// If it is the second lump, ignore it.
										if (combine == null)
										{
											// ignoreIndex keeps the head of the negative group so
											// that later members are added into its values.
											combine = _variables[ignoreIndex = j];
										}
										else
										{
											combine.AddLumpWith(_variables[j]);
											CombineValues(ignoreIndex, j);
										}
									}
									combined = true;
									Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Resources.CrossCorrelationLumping, _variables[i].Title, _variables[j].Title, carrier.CorrelationCoefficient));
								}
								else
								{
									// Eliminate the one with the smallest range.
									int eliminate;
									int keep;
									// A tie eliminates j; for example, ranges 0–5 for i and 0–8
									// for j eliminate i.
									if (_variables[i].Max - _variables[i].Min < _variables[j].Max - _variables[j].Min)
									{
										eliminate = i;
										keep = j;
									}
									else
									{
										eliminate = j;
										keep = i;
									}
									// The kept variable takes on the eliminated one's type
									// behaviour before that type is changed to Ignored.
									_variables[keep].AddBehaviour(_variables[eliminate].Type);
									IgnoreValues(_variables[eliminate]);
									Log(
										MessageType.Information,
										string.Format(
											CultureInfo.CurrentCulture,
											Resources.CrossCorrelationElimination,
											_variables[eliminate].Title,
											_variables[eliminate].Min,
											_variables[eliminate].Max,
											_variables[keep].Title,
											_variables[keep].Min,
											_variables[keep].Max,
											carrier.CorrelationCoefficient,
											_data.CrossCorrelationLimit));
									if (eliminate == i)
									{
										// Once i itself is ignored it is compared no further, and
										// the outer loop moves on.
										break;
									}
								}
							}
						}
					}
					// A group is finalised only if i gathered a lump or a negative group was
					// started. count numbers the groups from 1 and is used in their new names.
					if (retain.Lumped != null || combine != null)
					{
						count++;
						// Retain the lump's information.
						StringBuilder retainInfo = new StringBuilder();
						StringBuilder combineInfo = new StringBuilder();
						if (combine == null)
						{
							// With only a positive lump, i's root and all its variants are renamed
							// LumpN. Each member passes on its type behaviour and is then ignored.
							RenameVariable(retain, "Lump" + count.ToString(CultureInfo.InvariantCulture));
							foreach (VariableBuildInfo copy in retain.Lumped)
							{
								retainInfo.Append(" ");
								retainInfo.Append(copy.RootName);
								retain.AddBehaviour(copy.Type);
								IgnoreValues(copy);
							}
						}
						else
						{
							// This part of the algorithm favours returning two separate lumps to one lump and one ignored variable.
							double retainRange = retain.Max - retain.Min;
							// Totals the ranges of each group's head and members; the group with
							// the larger total becomes the retained one, so totals 0.3 and 0.5
							// keep the second.
							double combineRange = combine.Max - combine.Min;
							if (retain.Lumped != null)
							{
								foreach (VariableBuildInfo lump in retain.Lumped)
								{
									retainRange += lump.Max - lump.Min;
								}
							}
							if (combine.Lumped != null)
							{
								foreach (VariableBuildInfo lump in combine.Lumped)
								{
									combineRange += lump.Max - lump.Min;
								}
							}
							if (combineRange > retainRange)
							{
								VariableBuildInfo held = retain;
								retain = combine;
								combine = held;
							}
							// Only groups that have members are renamed. The discarded group's
							// head and members are all ignored. The retained group's members pass
							// on their behaviour and are then ignored.
							if (retain.Lumped != null)
							{
								RenameVariable(retain, "Lump" + count.ToString(CultureInfo.InvariantCulture));
							}
							if (combine.Lumped != null)
							{
								RenameVariable(combine, "Ignore" + count.ToString(CultureInfo.InvariantCulture));
							}
							IgnoreValues(combine);
							combineInfo.Append(" ");
							combineInfo.Append(combine.RootName);
							if (combine.Lumped != null)
							{
								foreach (VariableBuildInfo copy in combine.Lumped)
								{
									IgnoreValues(copy);
									combineInfo.Append(" ");
									combineInfo.Append(copy.RootName);
								}
							}
							if (retain.Lumped != null)
							{
								foreach (VariableBuildInfo lump in retain.Lumped)
								{
									retain.AddBehaviour(lump.Type);
									IgnoreValues(lump);
									retainInfo.Append(" ");
									retainInfo.Append(lump.RootName);
								}
							}
						}
						_log.Log(MessageType.Information, string.Format(CultureInfo.CurrentCulture, Resources.CrossCorrelationLumped, retain.RootName, retainInfo.ToString(), combineInfo.ToString()));
					}
				}
			}
			return combined;
		}

		/// <summary>
		/// Changes a variable's type to ignored,
		/// and any related lumped variables to ignored too.
		/// </summary>
		/// <param name="eliminate">The variable to be ignored.</param>
		private void IgnoreValues(VariableBuildInfo eliminate)
		{
			// Ignores every variable with the same root and the current type, so all variants of
			// an input go together. The type is read before the loop because the first match
			// changes eliminate's own type.
			VariableType type = eliminate.Type;
			for (int j = 0; j < _variables.Count; j++)
			{
				if (_variables[j].RootName == eliminate.RootName && _variables[j].Type == type)
				{
					_variables[j].Type = VariableType.Ignored;
				}
			}
		}

		private void CombineValues(int retain, int eliminate)
		{
			// Adds the eliminated variable's values into the retained one run by run, then
			// recomputes every modified variant of the retained root from the new sums. For
			// example, 0.2 + 0.1 gives 0.3, and each variant becomes its modifier applied to 0.3.
			// The eliminated variable's own values are left as they were.
			int rows = _simulations.Count;

			VariableBuildInfo retained = _variables[retain];
			for (int simulation = 0; simulation < rows; simulation++)
			{
				Values[retain, simulation] += Values[eliminate, simulation];
			}
			// Calculate any non-measured variables derived from the measurements.
			for (int variable = 0; variable < _variables.Count; variable++)
			{
				VariableBuildInfo variableInfo = _variables[variable];
				// If the variable is a modified basic value.
				if (variableInfo.RootName == retained.RootName && variableInfo.Type == retained.Type && variable != retain && variableInfo.IsModified)
				{
					for (int simulation = 0; simulation < rows; simulation++)
					{
						Values[variable, simulation] = variableInfo.Modifier.Value(Values[retain, simulation]);
					}
				}
			}
		}

		private void RenameVariable(VariableBuildInfo variable, string newName)
		{
			// Renames every variable with the same root and type, so all variants of a lumped
			// input carry the new root together.
			string oldName = variable.RootName;
			for (int i = 0; i < _variables.Count; i++)
			{
				VariableBuildInfo info = _variables[i];
				if (info.RootName == oldName && info.Type == variable.Type)
				{
					info.RootName = newName;
				}
			}
		}

		/// <summary>
		/// Writes normalisation statistics into an XML document.
		/// </summary>
		/// <param name="simulationData">The simulation training data.</param>
		/// <param name="correlationData">The set of correlations in which to write the statistics.</param>
		public static void GenerateNormalisationStatistics(XPathNavigator simulationData, XmlDocument correlationData)
		{
			CorrelationFormulaSet correlations = new CorrelationFormulaSet(correlationData.CreateNavigator());
			List<FurnaceSimulationInfo> simulations = new List<FurnaceSimulationInfo>();
			// Columns follow the correlation set's inputs and then its outputs, so output i is at
			// index Inputs.Count + i.
			double[,] inputOutput = ReadSimulationData(simulationData, correlations.Inputs, correlations.Outputs, simulations);
			double totalWeight = 0;

			Correlation[] correlation = new Correlation[correlations.Outputs.Count];
			Correlation[] correctedCorrelation = new Correlation[correlations.Outputs.Count];
			double[] error = new double[correlations.Outputs.Count];
			double[] correctedError = new double[correlations.Outputs.Count];
			double[] fractionalError = new double[correlations.Outputs.Count];
			double[] meanDeviation = new double[correlations.Outputs.Count];
			double[] input = new double[correlations.Inputs.Count];
			double[] output = new double[correlations.Outputs.Count];
			double[] correctedLowest = new double[correlations.Outputs.Count];
			double[] correctedHighest = new double[correlations.Outputs.Count];
			bool[] composition = new bool[correlations.Outputs.Count];

			for (int i = 0; i < correlations.Outputs.Count; i++)
			{
				correlation[i] = new Correlation();
				correctedCorrelation[i] = new Correlation();
				composition[i] = FurnaceSupport.CompositionNames.IndexOf(correlations.Outputs[i]) >= 0;
				// Lowest and highest start at the opposite extremes so that the first deviation
				// replaces both.
				correctedLowest[i] = double.MaxValue;
				correctedHighest[i] = double.MinValue;
			}

			// With the raw estimates, this pass sums the weighted squared error and a symmetric
			// relative error 2(e − s)/(|s| + |e|). For example, s = 4 and e = 6 give 0.4, which
			// adds 0.16 times the weight. A run where both values are 0 adds no relative error.
			for (int j = 0; j < simulations.Count; j++)
			{
				double weight = simulations[j].Weight;
				if (weight <= 0)
				{
					continue;
				}
				totalWeight += weight;
				for (int i = 0; i < input.Length; i++)
				{
					input[i] = inputOutput[i, j];
				}
				for (int i = 0; i < output.Length; i++)
				{
					output[i] = inputOutput[i + input.Length, j];
				}
				correlations.SetData(input);
				correlations.SetSimulatedOutputData(output);
				for (int i = 0; i < correlations.Outputs.Count; i++)
				{
					double simulation = inputOutput[i + input.Length, j];
					double estimate = correlations.OutputData(i);
					double diff = estimate - simulation;
					correlation[i].Add(estimate, simulation, weight);
					error[i] += weight * diff * diff;
					if (simulation != 0 || estimate != 0)
					{
						diff = 2.0 * diff / (Math.Abs(simulation) + Math.Abs(estimate));
						fractionalError[i] += diff * diff * weight;
					}
				}
			}
			// Stores the weighted RMS fractional error on each formula before the normalised pass
			// runs.
			for (int i = 0; i < correlations.Outputs.Count; i++)
			{
				CorrelationFormula formula = correlations.Correlation(i);
				if (formula != null)
				{
					formula.FractionalError = Math.Sqrt(fractionalError[i] / totalWeight);
				}
			}
			// The second pass feeds the same runs again and uses the normalised estimates. It sums
			// the weighted squared error, tracks the lowest and highest signed deviation, and sums
			// the weighted deviation for the mean.
			for (int j = 0; j < simulations.Count; j++)
			{
				double weight = simulations[j].Weight;
				if (weight <= 0)
				{
					continue;
				}
				for (int i = 0; i < input.Length; i++)
				{
					input[i] = inputOutput[i, j];
				}
				for (int i = 0; i < output.Length; i++)
				{
					output[i] = inputOutput[i + input.Length, j];
				}
				correlations.SetData(input);
				correlations.SetSimulatedOutputData(output);
				double[] estimates = correlations.NormalisedValues();
				for (int i = 0; i < correlations.Outputs.Count; i++)
				{
					double simulation = inputOutput[i + input.Length, j];
					double estimate = estimates[i];
					correctedCorrelation[i].Add(estimate, simulation, weight);
					double deviation = estimate - simulation;
					correctedError[i] += weight * deviation * deviation;
					correctedLowest[i] = Math.Min(correctedLowest[i], deviation);
					correctedHighest[i] = Math.Max(correctedHighest[i], deviation);
					meanDeviation[i] += weight * deviation;
				}
			}
			// Sums are divided by the total weight of the positive-weight runs, and errors are
			// root mean square; for example, a squared sum of 8 over weight 2 gives 2. Outputs
			// with no matching correlation element are skipped.
			for (int i = 0; i < correlations.Outputs.Count; i++)
			{
				XmlElement node = (XmlElement)correlationData.DocumentElement.SelectSingleNode("//correlation[@name='" + correlations.Outputs[i] + "']");
				if (node != null)
				{
					node.SetAttribute("rawCorrelation", XmlConvert.ToString(correlation[i].CorrelationCoefficient));
					node.SetAttribute("rawError", XmlConvert.ToString(Math.Sqrt(error[i] / totalWeight)));
					node.SetAttribute("normalisedCorrelation", XmlConvert.ToString(correctedCorrelation[i].CorrelationCoefficient));
					node.SetAttribute("normalisedError", XmlConvert.ToString(Math.Sqrt(correctedError[i] / totalWeight)));
					node.SetAttribute("normalisedLowestError", XmlConvert.ToString(correctedLowest[i]));
					node.SetAttribute("normalisedHighestError", XmlConvert.ToString(correctedHighest[i]));
					node.SetAttribute("meanDeviation", XmlConvert.ToString(meanDeviation[i] / totalWeight));
					node.SetAttribute("fractionalError", XmlConvert.ToString(Math.Sqrt(fractionalError[i] / totalWeight)));
				}
			}
		}

		/// <summary>
		/// Reads the simulation data from file.
		/// </summary>
		/// <param name="simulationData">The simulation results document.</param>
		/// <param name="inputs">The input variable names.</param>
		/// <param name="outputs">The output variable names.</param>
		/// <param name="simulations">Receives the simulation descriptions.</param>
		/// <returns>The input and output values, or null if there are no successful runs.</returns>
		public static double[,] ReadSimulationData(XPathNavigator simulationData, List<string> inputs, List<string> outputs, List<FurnaceSimulationInfo> simulations)
		{
			// Rows are counted over all successful runs in the document, and null is returned when
			// there are none.
			int height = simulationData.Select("//spyroRun[@result=\"OK\"]").Count;
			if (height == 0)
			{
				return null;
			}
			double[,] inputOutput = new double[inputs.Count + outputs.Count, height];
			#region Find the fixed input and enable it for all simulations.
			// If a CONSTANT input is listed, it is set to 1 in every run.
			int constantIndex = -1;
			for (int i = 0; i < inputs.Count; i++)
			{
				if (inputs[i] == "CONSTANT")
				{
					constantIndex = i;
					break;
				}
			}
			#endregion
			int row = 0;
			// Only results whose feedstock was processed OK are read. Each successful run becomes
			// the next row, and its descriptive data comes from its parent result.
			XPathNodeIterator results = simulationData.Select("//simulationResult[@feedstockProcessed=\"OK\"]");
			while (results.MoveNext())
			{
				XPathNavigator analysis = results.Current;
				string furnaceType = analysis.SelectSingleNode("@furnaceType").Value;
				string feedstockType = analysis.SelectSingleNode("@feedstockType").Value;
				string feedstock = analysis.SelectSingleNode("@feedstockName").Value;
				string time = analysis.SelectSingleNode("@runTime").Value;
				string by = analysis.SelectSingleNode("@runBy").Value;
				string on = analysis.SelectSingleNode("@runOn").Value;
				XPathNodeIterator runs = analysis.Select("spyroRun[@result=\"OK\"]");
				while (runs.MoveNext())
				{
					FurnaceSimulationInfo info = new FurnaceSimulationInfo(feedstock, feedstockType, furnaceType, by, on, Convert.ToDateTime(time, CultureInfo.InvariantCulture));
					info.Id = row;
					simulations.Add(info);
					XPathNodeIterator attributes = runs.Current.Select("inputs/operatingParameters/@*");
					while (attributes.MoveNext())
					{
						string name = attributes.Current.Name;
						for (int a = 0; a < inputs.Count; a++)
						{
							if (inputs[a] == name)
							{
								// Values are parsed with the invariant culture, and a malformed
								// number throws. Names that match no input or output are skipped,
								// and unfilled cells stay 0.
								inputOutput[a, row] = double.Parse(attributes.Current.Value, CultureInfo.InvariantCulture);
								break;
							}
						}
					}
					attributes = runs.Current.Select("inputs/fullAnalysis/@*");
					while (attributes.MoveNext())
					{
						string name = attributes.Current.Name;
						for (int a = 0; a < inputs.Count; a++)
						{
							if (inputs[a] == name)
							{
								inputOutput[a, row] = double.Parse(attributes.Current.Value, CultureInfo.InvariantCulture);
								break;
							}
						}
					}
					attributes = runs.Current.Select("outputs/performanceParameters/@*");
					while (attributes.MoveNext())
					{
						string name = attributes.Current.Name;
						for (int a = 0; a < outputs.Count; a++)
						{
							if (outputs[a] == name)
							{
								inputOutput[a + inputs.Count, row] = double.Parse(attributes.Current.Value, CultureInfo.InvariantCulture);
								break;
							}
						}
					}
					attributes = runs.Current.Select("outputs/fullAnalysis/@*");
					while (attributes.MoveNext())
					{
						string name = attributes.Current.Name;
						for (int a = 0; a < outputs.Count; a++)
						{
							if (outputs[a] == name)
							{
								inputOutput[a + inputs.Count, row] = double.Parse(attributes.Current.Value, CultureInfo.InvariantCulture);
								break;
							}
						}
					}
					if (constantIndex >= 0)
					{
						inputOutput[constantIndex, row] = 1;
					}
					row++;
				}
			}
			// Within each group of runs sharing feedstock and feedstock type, an input is listed
			// when any member differs from the group's first run. Every member's Case then shows
			// those inputs with its own values, such as "T=850, P=2". A feedstock with a single
			// run gets an empty label.
			bool[] variableList = new bool[inputs.Count];
			bool[] merged = new bool[simulations.Count];
			for (int i = 0; i < simulations.Count; i++)
			{
				if (!merged[i])
				{
					for (int j = 0; j < variableList.Length; j++)
					{
						variableList[j] = false;
					}
					for (int j = i + 1; j < simulations.Count; j++)
					{
						if (simulations[j].Feedstock == simulations[i].Feedstock && simulations[j].FeedstockType == simulations[i].FeedstockType)
						{
							for (int k = 0; k < inputs.Count; k++)
							{
								if (inputOutput[k, i] != inputOutput[k, j])
								{
									variableList[k] = true;
								}
							}
						}
					}
					for (int j = i; j < simulations.Count; j++)
					{
						if (simulations[j].Feedstock == simulations[i].Feedstock && simulations[j].FeedstockType == simulations[i].FeedstockType)
						{
							System.Text.StringBuilder message = new System.Text.StringBuilder();
							for (int k = 0; k < inputs.Count; k++)
							{
								if (variableList[k])
								{
									message.AppendFormat(", {0}={1:G4}", inputs[k], inputOutput[k, j]);
								}
							}
							if (message.Length > 1)
							{
								// Removes the leading ", " left by the first entry.
								message.Remove(0, 2);
							}
							simulations[j].Case = message.ToString();
							merged[j] = true;
						}
					}
				}
			}
			return inputOutput;
		}

		private class StringPair
		{
			public string Item1;
			public string Item2;

			public StringPair(string item1, string item2)
			{
				Item1 = item1;
				Item2 = item2;
			}
		}

		private enum SearchStrategy
		{
			Full = 0,
			Restricted = 1,
			SingleFull = 2,
			SingleRestricted = 3,
		}

		private enum XmlReadMode
		{
			None = 0,
			SpyroRun = 1,
			Inputs = 2,
			Outputs = 3,
		}
	}
}

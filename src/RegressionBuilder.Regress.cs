using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using BelneLia.Ethylene.Furnace.Properties;
using BelneLia.ProcessTools.Maths;

namespace BelneLia.Ethylene.Furnace
{
	public partial class RegressionBuilder
	{
		/// <summary>
		/// Log-domain outputs take the logarithm of this floor where their value is at or below it.
		/// </summary>
		private const double LogFloor = 1e-6;

		/// <summary>
		/// Regresses every output against the inputs, and writes the settings, the inputs and one
		/// correlation per output into the element the caller has open.
		/// </summary>
		/// <param name="progress">Receives the progress and each output's result.</param>
		/// <param name="cancelled">Checked between outputs and between terms.</param>
		/// <param name="logTerms">Whether each term chosen is logged in detail.</param>
		/// <param name="output">The regression file being written.</param>
		public void Regress(IProgress progress, ICancelled cancelled, bool logTerms, XmlWriter output)
		{
			int lastInput, firstOutput, lastOutput;
			if (!RegressPrepare(out lastInput, out firstOutput, out lastOutput))
			{
				return;
			}
			WriteSettingsXml(output);
			WriteRegressionXmlInputSection(output);
			output.WriteStartElement("correlations");

			int rows = _simulations.Count;
			double[] weights = new double[rows];
			for (int j = 0; j < rows; j++)
			{
				weights[j] = _simulations[j].Enabled ? _simulations[j].Weight : 0.0;
			}
			DataCache cache = new DataCache(Values, weights, _variables, 10);
			BestTermFinder finder = new BestTermFinder(this, cache, weights);
			List<AttemptTerm> defaultList = BuildDefaultAttemptList(lastInput);
			Log(MessageType.Information, MemoryInfo());

			_correlationsDone = 0;
			_correlationsToDo = firstOutput < 0 ? 0 : lastOutput - firstOutput + 1;
			for (int outputIndex = Math.Max(firstOutput, 0); outputIndex <= lastOutput; outputIndex++)
			{
				VariableBuildInfo variable = _variables[outputIndex];
				if (cancelled.HasCancelled())
				{
					break;
				}
				if (!variable.IsOutput)
				{
					continue;
				}
				progress.Regressing(variable.Title);
				progress.Progress(variable.Title, _correlationsDone, _correlationsToDo);
				MemoryFreeCheck(cache);
				List<AttemptTerm> attemptList = BuildAttemptList(defaultList, variable.Title);
				ClearFailed(attemptList);
				ClearExcluded(attemptList);
				string comment;
				RegressionFormula formula = RegressOutput(outputIndex, weights, cache, finder, attemptList, cancelled, logTerms, out comment);
				if (formula == null)
				{
					break;
				}
				WriteRegressionXmlCorrelationSection(output, outputIndex, formula);
				progress.Regressed(variable.Title, formula.Count, formula.Fit, formula.Error, formula.Disparity, comment);
				_correlationsDone++;
				Log(MessageType.Information, OccupancyInfo(cache));
			}
			progress.Progress(string.Empty, _correlationsDone, _correlationsToDo);
			output.WriteEndElement();
			Log(MessageType.Information, ProcessorTimeInfo());
			Log(MessageType.Information, MemoryInfo());
			MemoryClear();
		}

		/// <summary>
		/// Builds one output's formula term by term, starting from the offset.
		/// </summary>
		/// <returns>The formula, or null when the run was cancelled.</returns>
		private RegressionFormula RegressOutput(int outputIndex, double[] weights, DataCache cache, BestTermFinder finder, List<AttemptTerm> attemptList, ICancelled cancelled, bool logTerms, out string comment)
		{
			VariableBuildInfo variable = _variables[outputIndex];
			int termLimit = Math.Max(1, variable.IsPriority ? _data.PriorityTermLimit : _data.TermLimit);
			double[] residuals = new double[weights.Length];
			RegressionFormula formula = new RegressionFormula(termLimit);
			formula.Add(0, 0, 0.0);
			double error = Refit(formula, weights, cache, outputIndex, residuals);
			if (variable.Range <= 0.0)
			{
				comment = Resources.NegligibleRange;
				return formula;
			}
			if (variable.Max < _data.OutputThreshold)
			{
				comment = Resources.NegligibleValue;
				return formula;
			}

			finder.StartNewInvestigation();
			double targetSquares = 0.0;
			for (int j = 0; j < weights.Length; j++)
			{
				targetSquares += weights[j] * FittingValue(outputIndex, j) * FittingValue(outputIndex, j);
			}
			comment = Resources.OK;
			while (true)
			{
				if (formula.Count >= termLimit)
				{
					comment = Resources.TermLimit;
					break;
				}
				if (cancelled.HasCancelled())
				{
					return null;
				}
				// Every TermFullStep-th term refits every candidate; the others refit only the
				// best few that the finder proposes.
				SearchStrategy strategy = _data.TermFullStep > 0 && formula.Count % _data.TermFullStep == 0 ? SearchStrategy.Full : SearchStrategy.Restricted;
				int tryLimit = strategy == SearchStrategy.Full ? attemptList.Count : (variable.IsPriority ? _data.PriorityFullSearchSwitch : _data.FullSearchSwitch);

				finder.LoadResiduals(residuals);
				RegressionFormula best = null;
				AttemptTerm bestTerm = null;
				double bestError = error;
				double[] trialResiduals = new double[weights.Length];
				foreach (AttemptTerm term in finder.ComputeBestTerm(formula, attemptList, Math.Max(1, tryLimit), variable.Sequence))
				{
					RegressionFormula trial = formula.CloneAdd(term.Index1, term.Index2, 0.0);
					double trialError = Refit(trial, weights, cache, outputIndex, trialResiduals);
					if (double.IsNaN(trialError))
					{
						term.Failed = true;
					}
					else if (trialError < bestError)
					{
						best = trial;
						bestTerm = term;
						bestError = trialError;
					}
				}
				if (best == null || error - bestError < _data.ImproveLimit * error)
				{
					comment = Resources.UnableToImprove;
					break;
				}
				Refit(best, weights, cache, outputIndex, trialResiduals);

				// A term that adds too little to the output is removed again and not tried again.
				int last = best.Count - 1;
				double termSquares = 0.0;
				for (int j = 0; j < weights.Length; j++)
				{
					double value = best.Coefficient[last] / variable.Scale * _variables[best.Index1[last]].Scale * _variables[best.Index2[last]].Scale * Values[best.Index1[last], j] * Values[best.Index2[last], j];
					termSquares += weights[j] * value * value;
				}
				double contribution = Math.Sqrt(termSquares / targetSquares);
				string termName = _variables[bestTerm.Index1].Title + "." + _variables[bestTerm.Index2].Title;
				if (contribution < _data.RejectTermContribution)
				{
					bestTerm.Failed = true;
					Log(MessageType.Information, Resources.Rejected, variable.Title, termName);
					Log(MessageType.Detail, Resources.RejectedInfo, contribution, _data.RejectTermContribution);
					continue;
				}

				formula = best;
				error = bestError;
				Array.Copy(trialResiduals, residuals, residuals.Length);
				if (_data.Exclude)
				{
					ExcludeConflictingTerms(bestTerm.Index1, bestTerm.Index2, attemptList);
				}
				if (logTerms)
				{
					Log(MessageType.Detail, Resources.Progress, variable.Title, formula.Count, formula.Fit, formula.Error, termName);
				}
				if (variable.FittingType == FittingType.CorrelationCoefficient && formula.Fit >= _data.RegressionLimit)
				{
					comment = Resources.CorrelationCoefficientFit;
					break;
				}
				if (variable.FittingType == FittingType.RootMeanSquare && formula.Error <= _data.RmsLimit)
				{
					comment = Resources.RmsFit;
					break;
				}
			}
			if (variable.Type == VariableType.OutputComposition && !variable.IsLogDomain && formula.HowManyNegative > 0 && _data.SuppressNegativeCompositions > 0.0)
			{
				EnsurePositive(formula, weights, residuals, outputIndex, _data.SuppressNegativeCompositions);
			}
			return formula;
		}

		/// <summary>
		/// The value an output is fitted to: its scaled value, or the logarithm in the log domain.
		/// </summary>
		private double FittingValue(int outputIndex, int row)
		{
			double value = Values[outputIndex, row];
			return _variables[outputIndex].IsLogDomain ? Math.Log(Math.Max(value, LogFloor)) : value;
		}

		/// <summary>
		/// Fits the coefficients of every term of the formula by weighted least squares, keeping them
		/// in the data's own units.
		/// </summary>
		/// <returns>The weighted squared error that remains, or NaN when the fit fails.</returns>
		private double Refit(RegressionFormula formula, double[] weights, DataCache cache, int outputIndex, double[] residuals)
		{
			int terms = formula.Count;
			double[,] matrix = new double[terms, terms];
			double[] rhs = new double[terms];
			double[] coefficients = new double[terms];
			for (int a = 0; a < terms; a++)
			{
				for (int b = a; b < terms; b++)
				{
					matrix[a, b] = matrix[b, a] = cache.Sum(formula.Index1[a], formula.Index2[a], formula.Index1[b], formula.Index2[b]);
				}
				for (int j = 0; j < weights.Length; j++)
				{
					rhs[a] += weights[j] * Values[formula.Index1[a], j] * Values[formula.Index2[a], j] * FittingValue(outputIndex, j);
				}
			}
			if (!_data.GetFittingSolver().Solve(matrix, rhs, coefficients))
			{
				return double.NaN;
			}
			for (int a = 0; a < terms; a++)
			{
				formula.Coefficient[a] = coefficients[a] * _variables[outputIndex].Scale / (_variables[formula.Index1[a]].Scale * _variables[formula.Index2[a]].Scale);
			}
			return RegressCalculateError(weights.Length, weights, outputIndex, formula, residuals, coefficients);
		}

		/// <summary>
		/// Evaluates the formula with coefficients for the scaled data, setting the residuals and the
		/// formula's fit, error and negative statistics in the output's own units.
		/// </summary>
		/// <returns>The weighted squared error of the fitted values.</returns>
		private double RegressCalculateError(int rows, double[] weights, int outputIndex, RegressionFormula formula, double[] residuals, double[] coefficients)
		{
			VariableBuildInfo output = _variables[outputIndex];
			Correlation fit = new Correlation();
			double weightSum = 0.0, squares = 0.0, fittedSquares = 0.0, negativeSquares = 0.0;
			double minimum = double.MaxValue, maximum = double.MinValue, mostNegative = 0.0;
			int negative = 0;
			for (int j = 0; j < rows; j++)
			{
				double estimate = 0.0;
				for (int a = 0; a < formula.Count; a++)
				{
					estimate += coefficients[a] * Values[formula.Index1[a], j] * Values[formula.Index2[a], j];
				}
				residuals[j] = FittingValue(outputIndex, j) - estimate;
				if (weights[j] <= 0.0)
				{
					continue;
				}
				fittedSquares += weights[j] * residuals[j] * residuals[j];
				double value = output.IsLogDomain ? Math.Exp(estimate) : estimate * output.Scale;
				double data = Values[outputIndex, j] * output.Scale;
				fit.Add(value, data, weights[j]);
				weightSum += weights[j];
				squares += weights[j] * (value - data) * (value - data);
				minimum = Math.Min(minimum, value);
				maximum = Math.Max(maximum, value);
				if (value < 0.0)
				{
					negative++;
					negativeSquares += weights[j] * value * value;
					mostNegative = Math.Min(mostNegative, value);
				}
			}
			formula.Fit = fit.CorrelationCoefficient;
			formula.Error = Math.Sqrt(squares / weightSum);
			formula.Minimum = minimum;
			formula.Maximum = maximum;
			formula.HowManyNegative = negative;
			formula.MostNegative = mostNegative;
			formula.NegativeError = Math.Sqrt(negativeSquares / weightSum);
			return fittedSquares;
		}

		private partial class FormulaFit
		{
			/// <summary>
			/// Each row's product of each term's two variables.
			/// </summary>
			private void ComputeTemp()
			{
				for (int j = 0; j < _rows; j++)
				{
					for (int a = 0; a < _length; a++)
					{
						_temp[j, a] = _data[_formula.Index1[a], j] * _data[_formula.Index2[a], j];
					}
				}
			}

			/// <summary>
			/// Sets the weighted squared error and the weighted squares of the negative estimates.
			/// </summary>
			private void Calculate(double[] coefficients)
			{
				_error = 0.0;
				_bad = 0.0;
				for (int j = 0; j < _rows; j++)
				{
					double estimate = 0.0;
					for (int a = 0; a < _length; a++)
					{
						estimate += coefficients[a] * _temp[j, a];
					}
					double difference = _data[_outputIndex, j] - estimate;
					_error += _weights[j] * difference * difference;
					if (estimate < 0.0)
					{
						_bad += _weights[j] * estimate * estimate;
					}
				}
			}
		}
	}
}

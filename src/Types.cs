/*
 * Declares enums for progress payload kinds, variable roles and correlation term kinds. The
 * internal ProgressType tags the Progress objects that MessageRelay reports.
 */
namespace BelneLia.Ethylene.Furnace
{
    enum ProgressType
    {
        RegressionSet,
        Furnace,
        FileName,
        Simulations,
        Regressing,
        Regressed,
        Status,
        ProgressCase,
        ProgressRegression,
        SetLogFile,
        SetOptimisation
    }

    /// <summary>
    /// None is 0, so an unset VariableType reads as None.
    /// </summary>
    public enum VariableType
    {
        None,
        Offset,
        Input,
        InputComposition,
        Output,
        OutputComposition,
        Constant,
        Ignored,
        LinearCorrection,
        ReciprocalCorrection,
        Offset2
    }

    public enum CorrelationTermType
    {
        Input,
        InputLump,
        Output,
        Equation
    }
}

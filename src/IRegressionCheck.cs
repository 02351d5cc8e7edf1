/*
 * Declares the fitting types, check categories and severity levels that classify regression
 * checks. It also declares the interface that receives check items, as a plain message or as a
 * type with string data, plus start and end calls for titled blocks and sections.
 */
using System.Xml.Serialization;
using BelneLia.Ethylene.Common;

namespace BelneLia.Ethylene.Furnace
{
    public enum FittingType
    {
        None,
        CorrelationCoefficient,
        RootMeanSquare
    }

    /// <summary>
    /// None is declared last here, so default(RegressionCheckCategory) is Simulation rather than
    /// None.
    /// </summary>
    public enum RegressionCheckCategory
    {
        Simulation,
        Correlation,
        None
    }

    /// <summary>
    /// Values rise from None (0) to Severe (4), so a larger value is a more serious item.
    /// </summary>
    public enum RegressionCheckLevel
    {
        None,
        Information,
        Warning,
        Error,
        Severe
    }

    public interface IRegressionCheck : IProgressDialog
    {
        void Item(RegressionCheckCategory category, RegressionCheckLevel level, string message);

        void Item(RegressionCheckCategory category, RegressionCheckLevel level, string type, params string[] data);

        void BlockStart(string title);

        void BlockEnd();

        void SectionStart(string title);

        void SectionEnd();

        RegressionCheckLevel SelectLevel(bool severe, bool error, bool warning, bool information);
    }
}

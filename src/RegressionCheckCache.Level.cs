namespace BelneLia.Ethylene.Furnace
{
  public partial class RegressionCheckCache
  {
    /// <summary>
    /// The most serious flag wins, as in RegressionCheck; no flags gives None.
    /// </summary>
    public RegressionCheckLevel SelectLevel(bool severe, bool error, bool warning, bool information)
    {
      return severe ? RegressionCheckLevel.Severe : error ? RegressionCheckLevel.Error
        : warning ? RegressionCheckLevel.Warning : information ? RegressionCheckLevel.Information : RegressionCheckLevel.None;
    }
  }
}

namespace zennoren.Executors.ReportGenerator
{
    /// <summary>
    /// Values of a property's Tag: a substance marks with Main (1) the properties its calculation
    /// used (CSubstance.UseProperty), and the report lists only those.
    /// </summary>
    public enum EAllPropertyParamsTags
    {
        Main = 1,
    }
}

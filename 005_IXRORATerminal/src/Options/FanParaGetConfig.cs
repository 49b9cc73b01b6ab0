namespace IXRORA.Terminal.Options
{
    /// <summary>
    /// FanParaGet reply labels, as the unit prints them, to the parameters they report.
    /// </summary>
    public class FanParaGetConfig
    {
        public Dictionary<string, FanParameterConfigOptions> ParameterMap { get; set; } = [];
    }
}

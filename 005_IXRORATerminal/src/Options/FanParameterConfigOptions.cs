namespace IXRORA.Terminal.Options
{
    public class FanParameterConfigOptions
    {
        /// <summary>
        /// The dotted parameter name, e.g. "Ventilation.Calibration.Valid".
        /// </summary>
        public string Name { get; set; } = "";
    }
}

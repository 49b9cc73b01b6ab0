namespace IXRORA.Terminal.Options
{
    /// <summary>
    /// Where a parameter sits on the unit for one command: its id and, for commands that address a
    /// parameter table (settingsparaset), the table's module name.
    /// </summary>
    public class CommandParameterConfig
    {
        public int Id { get; set; }

        public string? Module { get; set; }
    }
}

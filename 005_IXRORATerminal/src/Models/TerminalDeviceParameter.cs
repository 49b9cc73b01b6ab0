namespace IXRORA.Terminal.Models
{
    /// <summary>
    /// One value read from the unit, named Module.Parameter (node) or Module.SubModule.Parameter
    /// (box); Key is the node id where a reply covers several nodes.
    /// </summary>
    public class TerminalDeviceParameter : ITerminalDeviceParameter
    {
        public int? Key { get; set; }

        public object? Value { get; set; }

        public string Name { get; set; } = "";

        public long? Min { get; set; }

        public long? Max { get; set; }

        public long? Inc { get; set; }

        public string Module => Name.Split('.')[0];

        /// <summary>
        /// Empty for two-part names.
        /// </summary>
        public string SubModule => Name.Split('.') is [_, var subModule, _] ? subModule : "";

        public string Parameter => Name.Split('.')[^1];

        public bool IsInfoParameter => !IsConfigParameter;

        /// <summary>
        /// A configurable value carries its range.
        /// </summary>
        public bool IsConfigParameter => Min is not null && Max is not null && Inc is not null;

        public bool IsSystemParameter => Name.Split('.').Length == 3;
    }
}

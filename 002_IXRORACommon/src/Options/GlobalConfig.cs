namespace IXRORA.Common.Options;

/// <summary>
/// Settings that every part shares.
/// </summary>
public class GlobalConfig
{
    /// <summary>
    /// The cloud stage: dev, int, tst or prd.
    /// </summary>
    public string Environment { get; set; } = string.Empty;

    /// <summary>
    /// When set, the bundled product config is used instead of the stored one.
    /// </summary>
    public bool IsDefaultProductConfigEnabled { get; set; }
}

namespace IXRORA.BlazorApp;

/// <summary>
/// Version information.
/// </summary>
public class Version
{
    /// <summary>Product version.</summary>
    public const int ProductVersion = 25999;

    /// <summary>Major version.</summary>
    public const int MajorVersion = 2;
    /// <summary>Minor version.</summary>
    public const int MinorVersion = 1;
    /// <summary>Patch version</summary>
    public const int PatchVersion = 0;
}

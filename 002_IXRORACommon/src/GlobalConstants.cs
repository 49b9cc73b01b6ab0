/*
 * Builds the per-user local application data folder path under which global configuration files
 * are looked up.
 */
namespace IXRORA.Common
{
    public static class GlobalConstants
    {
        public const string APPDATA_FOLDER_NAME = "Nornetix.InstallerServiceTool";

        public static string AppDataDirectory => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ?? "",
            APPDATA_FOLDER_NAME);
    }
}

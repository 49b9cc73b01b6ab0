/*
 * Loads JSON configuration either from a file in the per-user application data folder or from a
 * resource embedded in a given assembly. GetGlobalConfig prefers the on-disk file when it exists
 * and otherwise falls back to BuildConfig, which reads the embedded resource through
 * GetJsonConfigStream.
 */
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace IXRORA.Common
{
    public class JsonConfigFactory
    {
        public static IConfigurationRoot BuildConfig(Assembly assembly, string? filePath)
        {
            var builder = new ConfigurationBuilder();
            // Disposing the stream at the end of the method is fine, because Build reads the JSON
            // before the method returns.
            using var stream = GetJsonConfigStream(assembly, filePath ?? "");
            return builder
                .AddJsonStream(stream)
                .Build();
        }

        public static IConfigurationRoot GetGlobalConfig(Assembly assembly, string fileName)
        {
            var globalConfigurationPath = Path.Combine(GlobalConstants.AppDataDirectory, fileName);

            if (File.Exists(globalConfigurationPath))
            {
                var builder = new ConfigurationBuilder();
                return builder.AddJsonFile(globalConfigurationPath).Build();
            }

            // The fallback looks up the embedded resource at Configuration/fileName inside the
            // assembly.
            return BuildConfig(assembly, $"Configuration\\{fileName}");

        }

        private static Stream GetJsonConfigStream(Assembly assembly, string filePath)
        {
            var provider = new EmbeddedFileProvider(assembly);
            // Backslashes become forward slashes because EmbeddedFileProvider paths are matched
            // with '/' separators.
            var fileInfo = provider.GetFileInfo(filePath.Replace('\\', '/'));
            if (!fileInfo.Exists)
            {
                // A missing resource throws InvalidDataException rather than returning an empty
                // configuration.
                throw new InvalidDataException($"Configuration file '{assembly.FullName}.{filePath}' does not exist!");
            }
            return fileInfo.CreateReadStream();
        }
    }
}

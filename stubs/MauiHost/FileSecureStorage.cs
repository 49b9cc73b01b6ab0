// Stand-in for the platform's secure storage (SecureStorage throws on plain net10.0): keeps the values in a JSON file.
using System.Text.Json;
using Microsoft.Maui.Storage;

internal sealed class FileSecureStorage(string path) : ISecureStorage
{
    public Task<string?> GetAsync(string key) => Task.FromResult(Read().GetValueOrDefault(key));

    /// <summary>
    /// MAUI's SecureStorage throws ArgumentNullException on a null or blank key or a null value;
    /// this stub checks neither.
    /// </summary>
    public Task SetAsync(string key, string value)
    {
        var values = Read();
        values[key] = value;
        Write(values);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var values = Read();
        var removed = values.Remove(key);
        Write(values);
        return removed;
    }

    public void RemoveAll() => Write([]);

    private Dictionary<string, string?> Read() =>
        File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(path))! : [];

    private void Write(Dictionary<string, string?> values)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, JsonSerializer.Serialize(values));
    }
}

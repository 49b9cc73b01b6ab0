/*
 * Maps device error codes through conversion tables chosen by software version, read once from the
 * bound ErrorConversionConfig options. Each lookup uses at most one table for a version, and any
 * code that table lacks is returned unchanged.
 */
using IXRORA.Storage.Options;
using Microsoft.Extensions.Options;

namespace IXRORA.Storage;

public class ErrorConversionService : IErrorConversionService
{
    private readonly ErrorConversionConfig _config;

    public ErrorConversionService(IOptions<ErrorConversionConfig> options)
    {
        _config = options.Value;
    }

    /// <summary>
    /// Returns the first configured conversion whose SwVersions lists the version; with no match it
    /// returns a new default ErrorConversion, so callers never receive null.
    /// </summary>
    private ErrorConversion GetConversion(string swVersion)
    {
        return _config.Conversions.FirstOrDefault(c => c.SwVersions.Contains(swVersion)) ?? new ErrorConversion();
    }
    
    public string ConvertErrorCode(string swVersion, string errorCode)
    {
        var conversion = GetConversion(swVersion);

        return conversion.ErrorCodes.TryGetValue(errorCode, out var convertedCode) ? convertedCode : errorCode;
    }

    private static string ConvertErrorCode(string errorCode, ErrorConversion conversion)
    {
        return conversion.ErrorCodes.TryGetValue(errorCode, out var convertedCode) ? convertedCode : errorCode;
    }

    /// <summary>
    /// The table is looked up once for the whole batch, and the result keeps the input order and
    /// count, e.g. [A, B] with only A mapped to X gives [X, B].
    /// </summary>
    public IEnumerable<string> ConvertErrorCodes(string swVersion, IEnumerable<string> errorCodes)
    {
        var convertedCodes = new List<string>();
        
        var conversion = GetConversion(swVersion);

        foreach (var errorCode in errorCodes)
        {
            convertedCodes.Add(ConvertErrorCode(errorCode, conversion));
        }
        
        return convertedCodes;
    }

    /// <summary>
    /// Searches every table regardless of software version, so true means some version maps the
    /// code, not necessarily the caller's.
    /// </summary>
    public bool HasExistingConversion(string errorCode)
    {
        foreach (var conversion in _config.Conversions)
        {
            if (conversion.ErrorCodes.ContainsKey(errorCode))
                return true;
        }
        return false;
    }
}

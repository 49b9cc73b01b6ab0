/*
 * Declares error-code conversion, for one code or many, keyed by a software version string.
 */
using System.Collections.Generic;

namespace IXRORA.Storage
{
    public interface IErrorConversionService
    {
        bool HasExistingConversion(string errorCode);
        IEnumerable<string> ConvertErrorCodes(string swVersion, IEnumerable<string> errorCodes);
        string ConvertErrorCode(string swVersion, string errorCode);
    }
}

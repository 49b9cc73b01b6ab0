/*
 * Declares read access to the product configuration. It covers version data, a COM port whitelist,
 * product and update checks, and terminal logging flags. It also holds the view, parameter, action
 * and conversion definitions, the localized texts for categories, parameters, errors, enums,
 * forms, ranges and UI elements, and the terminal and view API rules. UpdateProductConfig is the
 * only asynchronous member; every other lookup returns at once. Most localized lookups take the
 * locale as their first argument.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text.Json;
using System.Threading.Tasks;
using IXRORA.Common;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using IXRORA.Common.Models;

namespace IXRORA.Storage
{
    public interface IProductConfigService {
        string ConfigVersion { get; }

        string LatestAvailableAppVersion { get; }

        IEnumerable<string> ComPortWhiteList { get; }

        bool IsSupportedProductId(int productId);

        bool IsUpdateAvailable(Revision currentRevision);

        /// <summary>
        /// DbLogger checks this flag on every log call, so turning it off stops new terminal log
        /// rows from being written.
        /// </summary>
        bool IsTerminalLoggingEnabled { get; }

        bool IsTerminalLogUploadEnabled { get; }

        ImmutableSortedDictionary<string, AppLocaleViewData> LocaleMap { get; }

        ProductIdConversion GetProductIdConversion(int productId);
        BoxSubTypeConversion GetBoxSubTypeConversion(string boxSubTypeConversionName);

        ApiConversion GetApiConversion(string apiConversionName);

        ViewConfig GetViewConfig(string viewName);

        ViewParameter GetViewParameter(string viewParameterName);

        ViewAction GetViewAction(string viewActionName);

        string GetLocalizedCategoryName(string locale, string categoryName);

        string GetLocalizedCategoryInfo(string locale, string categoryName);

        string GetLocalizedParameterName(string locale, string parameterName);

        /// <summary>
        /// Unlike the other localized lookups, the error category comes before the locale, so
        /// callers passing arguments by position must keep this order.
        /// </summary>
        string GetLocalizedErrorDescription(string errorCategory, string locale, string errorCode);

        LocalizedEnum GetLocalizedEnumeration(string locale, string viewParameterName, Common.Models.ApiParameter apiParameter);

        LocalizedMapping GetLocalizedMapping(string locale, string viewParameterName, Common.Models.ApiParameter apiParameter);

        FormLocalization GetFormLocalization(string locale, string formName);

        string GetLocalizedFormField(string locale, string formName, string fieldName);

        IEnumerable<string> GetLocalizedFormFieldOptions(string locale, string formName, string fieldName);

        LocalizedRange GetRangeMapping(string locale, string rangeName, Common.Models.ApiParameter apiParameter);

        string GetExternalLink(string locale, string externalLinkName);

        UserFeedback GetUserFeedbackSettings();

        string GetLocalizedUiElement(string locale, string uiElementName);

        /// <summary>
        /// Returns the full set of rules maps keyed by string, while the next member returns the
        /// map for one endpoint path.
        /// </summary>
        Dictionary<string, TerminalApiRulesMap> GetTerminalApiRules();

        /// <summary>
        /// The nullable result allows for an endpoint path that has no rules map.
        /// </summary>
        TerminalApiRulesMap? GetTerminalApiRulesMapForEndpoint(string apiPath);

        List<ApiRule> GetViewApiRules(string key);

        Task UpdateProductConfig();

        string GetComponentDescription(string locale, string nodeImageFileName);
    }
}

/*
 * Gives read access to a product configuration obtained from an IProductConfigManager: versions,
 * supported product IDs, conversion tables, views, API rules and per-locale text. The config is
 * fetched once in the constructor and replaced only when UpdateProductConfig runs, and every
 * member reads whichever instance is current at the time of the call. Localized lookups start from
 * the Localizations entry for the given locale and then index one of its tables. When the locale
 * or key is absent, most return null, while a few fall back to the raw value, an empty collection
 * or a placeholder. The named lookups built on Single throw instead.
 */
using IXRORA.Common;
using IXRORA.Common.Models;
using IXRORA.Storage.Models;
using IXRORA.Storage.Options;
using System.Collections.Immutable;
using System.Text.Json;
using LocalizedMapping = IXRORA.Storage.Options.LocalizedMapping;

namespace IXRORA.Storage
{
    public class ProductConfigService : IProductConfigService
    {
        #region -- Fields --

        /// <summary>
        /// Kept after construction so UpdateProductConfig can ask the same manager for a fresh
        /// config.
        /// </summary>
        private IProductConfigManager _productConfigManager;

        /// <summary>
        /// Swapped as a whole on update, so a lookup sees either the old config or the new one.
        /// </summary>
        private ProductConfig ProductConfig { get; set; }

        /// <summary>
        /// A new comparer is built on each read from the current config's Locales, so the ordering
        /// follows the config after an update.
        /// </summary>
        private LocaleComparer LocaleComparer => new(ProductConfig.Locales);

        #endregion -- Fields --

        public ProductConfigService(IProductConfigManager productConfigManager)
        {
            _productConfigManager = productConfigManager;
            ProductConfig = _productConfigManager.GetProductConfig();
        }
        public string ConfigVersion => ProductConfig.Version;

        public string? LatestAvailableAppVersion => ProductConfig.ToolInfo?.LatestVersion;

        /// <summary>
        /// Builds a new sorted dictionary on every read, keyed by locale and ordered by
        /// LocaleComparer rather than by plain string order.
        /// </summary>
        public ImmutableSortedDictionary<string, AppLocaleViewData> LocaleMap => ProductConfig.Localizations
            .ToImmutableSortedDictionary(x => x.Key, x => new AppLocaleViewData { LanguageName = x.Value.DisplayName, CountryName = x.Value.DisplayName }, LocaleComparer);

        public bool IsTerminalLoggingEnabled => ProductConfig.ApplicationConfig.IsTerminalLoggingEnabled;
        public bool IsTerminalLogUploadEnabled => ProductConfig.ApplicationConfig.IsTerminalLogUploadEnabled;

        public IEnumerable<string> ComPortWhiteList => ProductConfig.ApplicationConfig.ComPortWhiteList;

        /// <summary>
        /// True as soon as one conversion has the id, so duplicate entries do not matter here,
        /// unlike in GetProductIdConversion.
        /// </summary>
        public bool IsSupportedProductId(int productId)
        {
            return ProductConfig.ProductIdConversions.Any(c => c.ProductId.Equals(productId));
        }

        public bool IsUpdateAvailable(Revision currentRevision)
        {
            // Without ToolInfo no newer version is known, so no update is reported.
            if (ProductConfig.ToolInfo is { } toolInfo)
            {
                var latestRevision = new Revision(toolInfo.LatestVersion);
                return currentRevision.IsLowerVersionThan(latestRevision);
            }

            return false;
        }

        public ProductIdConversion GetProductIdConversion(int productId)
        {
            // Single throws when no conversion, or more than one, has this id; call
            // IsSupportedProductId first to avoid the first case.
            return ProductConfig.ProductIdConversions.Single(c => c.ProductId.Equals(productId));
        }

        public BoxSubTypeConversion GetBoxSubTypeConversion(string boxSubTypeConversionName)
        {
            // Like the other Single lookups below, this throws when the name is missing or appears
            // more than once.
            return ProductConfig.BoxSubTypeConversions.Single(c => c.Name.Equals(boxSubTypeConversionName));
        }

        public ApiConversion GetApiConversion(string apiConversionName)
        {
            return ProductConfig.ApiConversions.Single(c => c.Name.Equals(apiConversionName));
        }

        public ViewConfig GetViewConfig(string viewName)
        {
            return ProductConfig.Views.Single(v => v.Name.Equals(viewName));
        }

        public ViewParameter GetViewParameter(string viewParameterName)
        {
            // The return value of TryGetValue is ignored, so an unknown name yields the default
            // value of ViewParameter.
            ProductConfig.ViewParameters.TryGetValue(viewParameterName, out var viewParameter);
            return viewParameter;
        }

        public ViewAction GetViewAction(string viewActionName)
        {
            // A linear scan over the entries by key; the first entry whose key matches supplies
            // the value.
            return ProductConfig.ViewActions.Where(va => va.Key == viewActionName).FirstOrDefault().Value;
        }

        public string? GetLocalizedCategoryName(string locale, string categoryName)
        {
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
            {
                if (localization.ViewCategories.TryGetValue(categoryName, out string? localizedCategoryName))
                {
                    return localizedCategoryName;
                }
            }

            return null;
        }

        public string? GetLocalizedCategoryInfo(string locale, string categoryName)
        {
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
            {
                if (localization.ViewCategoryInfo.TryGetValue(categoryName, out string? localizedCategoryInfo))
                {
                    return localizedCategoryInfo;
                }
            }

            return null;
        }

        public string? GetLocalizedParameterName(string locale, string parameterName)
        {
            ProductConfig.Localizations.TryGetValue(locale, out var localization);
            if (localization != null)
            {
                localization.ViewParameters.TryGetValue(parameterName, out var localizedParameterName);
                return localizedParameterName;
            }

            return null;
        }

        /// <summary>
        /// Three nested lookups: locale, then error category, then error code. A miss at any level
        /// gives null.
        /// </summary>
        public string? GetLocalizedErrorDescription(string errorCategory, string locale, string errorCode)
        {
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
            {
                if (localization.Errors.TryGetValue(errorCategory, out var localizedErrors))
                {
                    if (localizedErrors.TryGetValue(errorCode, out string? description))
                    {
                        return description;
                    }
                }
            }

            return null;
        }

        public LocalizedEnum? GetLocalizedEnumeration(string locale, string viewParameterName, ApiParameter apiParameter)
        {
            // Stays null when the locale or the enum is missing, and the method then returns null.
            LocalizedEnum? enumeration = null;
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
                localization.Enums.TryGetValue(viewParameterName, out enumeration);

            if (enumeration == null)
                return null;

            // All options are returned so the value can be chosen from them; a value outside the
            // options is added as its own text, as GetLocalizedMapping does.
            var localizedEnum = new LocalizedEnum();
            foreach (var option in enumeration)
                localizedEnum[option.Key] = option.Value;
            // Convert.ToInt64 throws if the parameter value is not numeric. For options {0:"Off",
            // 1:"On"}, a value of 2 adds 2:"2"; a value of 1 keeps "On", because TryAdd does not
            // overwrite.
            localizedEnum.TryAdd(Convert.ToInt64(apiParameter.Value), $"{apiParameter.Value}");

            return localizedEnum;
        }

        public LocalizedMapping GetLocalizedMapping(string locale, string viewParameterName, ApiParameter apiParameter)
        {
            ProductConfig.Localizations.TryGetValue(locale, out var localization);
            LocalizedMapping? mapping = null;
            // A missing locale leaves localization null, so the null-conditional skips the lookup
            // and mapping stays null.
            localization?.Mappings.TryGetValue(viewParameterName, out mapping);

            if (mapping != null)
            {
                var localizedMapping = new LocalizedMapping();
                // The result always holds exactly one entry, keyed by the value as text.
                var apiValueString = $"{apiParameter.Value}";
                // Order of preference: exact match, then the "*" wildcard, then the raw text. For
                // value 3: {"3":"High"} gives "High"; {"*":"Other"} gives "Other"; neither gives
                // "3".
                if (mapping.TryGetValue(apiValueString, out var localizedValue))
                {
                    localizedMapping[apiValueString] = localizedValue;
                }
                else if (mapping.TryGetValue("*", out var wildcardValue))
                {
                    localizedMapping[apiValueString] = wildcardValue;
                }
                else
                {
                    localizedMapping[apiValueString] = apiValueString;
                }

                return localizedMapping;
            }

            // Returns null when the locale or the mapping is missing, despite the non-nullable
            // return type.
            return null;
        }

        public LocalizedRange? GetRangeMapping(string locale, string rangeName, ApiParameter apiParameter)
        {
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
            {
                if (localization.RangeMappings.TryGetValue(rangeName, out var mapping))
                {
                    var apiValue = Convert.ToInt64(apiParameter.Value);
                    // Begin is inclusive and End exclusive, and a null bound is open; the first
                    // match in list order wins. With [null,10) "Low" and [10,null) "High", the
                    // value 10 selects "High".
                    var matchingRange = mapping.FirstOrDefault(range => (range.Begin == null || apiValue >= range.Begin) && (range.End == null || apiValue < range.End));

                    // A known range table with no matching range yields a placeholder with the
                    // text "undefined", not null.
                    return matchingRange ?? new LocalizedRange { Text = "undefined" };
                }
            }

            return null;
        }

        public FormLocalization? GetFormLocalization(string locale, string formName)
        {
            ProductConfig.Localizations.TryGetValue(locale, out var localization);
            if (localization != null)
            {
                // Form keys are stored in camelCase, so "ContactForm" is looked up as
                // "contactForm".
                localization.Forms.TryGetValue(JsonNamingPolicy.CamelCase.ConvertName(formName), out var formLocalization);
                return formLocalization;
            }

            return null;
        }

        public string GetLocalizedFormField(string locale, string formName, string fieldName)
        {
            var formLocalization = GetFormLocalization(locale, formName);
            if (formLocalization != null)
            {
                if (formLocalization.FormFields.TryGetValue(fieldName, out var localizedFieldName))
                {
                    return localizedFieldName;
                }
            }

            // Falls back to the field name itself, so callers always get text to display.
            return fieldName;
        }

        public IEnumerable<string>? GetLocalizedFormFieldOptions(string locale, string formName, string fieldName)
        {
            var formLocalization = GetFormLocalization(locale, formName);
            if (formLocalization != null)
            {
                if (formLocalization.FormFieldOptions.TryGetValue(fieldName, out var options))
                {
                    return options;
                }
            }

            return null;
        }

        public string GetExternalLink(string locale, string externalLinkName)
        {
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
            {
                if (localization.ExternalLinks.TryGetValue(externalLinkName, out string link))
                {
                    return link;
                }
            }

            // Only "help" falls back to the top-level links; any other unknown name throws.
            if (externalLinkName == "help")
            {
                return ProductConfig.ExternalLinks["help"];
            }
            else
            {
                throw new InvalidOperationException("External link does not exist");
            }
        }

        public UserFeedback GetUserFeedbackSettings()
        {
            return ProductConfig.UserFeedback;
        }

        public string? GetLocalizedUiElement(string locale, string? uiElementName)
        {
            // A null element name skips the lookup and gives null.
            if (uiElementName != null)
            {
                if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
                {
                    if (localization.UiElements.TryGetValue(uiElementName, out string text))
                    {
                        return text;
                    }
                }
            }

            return null;
        }

        public TerminalApiRulesMap GetTerminalApiRulesMapForEndpoint(string apiPath)
        {
            ProductConfig.TerminalApiRules.TryGetValue(apiPath, out var rules);
            // An endpoint without rules gets a new empty map, so callers need no null check.
            return rules ?? new TerminalApiRulesMap();
        }

        public List<ApiRule> GetViewApiRules(string viewParameterName)
        {
            ProductConfig.ViewApiRules.TryGetValue(viewParameterName, out var rulesList);
            // Same fallback as above: a new empty list is returned when no rules exist.
            return rulesList ?? new List<ApiRule>();
        }

        public Dictionary<string, TerminalApiRulesMap> GetTerminalApiRules()
        {
            // Returns the config's own dictionary rather than a copy, so changes by the caller
            // affect later lookups until the next update.
            return ProductConfig.TerminalApiRules;
        }

        public async Task UpdateProductConfig()
        {
            // The config is re-read only after the await completes, so it reflects the manager's
            // state after the update. Until then, readers keep seeing the previous config.
            await _productConfigManager.UpdateProductConfig();
            ProductConfig = _productConfigManager.GetProductConfig();

        }

        public string? GetComponentDescription(string locale, string nodeImageFileName)
        {
            if (ProductConfig.Localizations.TryGetValue(locale, out var localization))
            {
                // Descriptions are keyed by the node's image file name, not by a component name.
                if (localization.ComponentDescriptions.TryGetValue(nodeImageFileName, out var description))
                {
                    return description;
                }
            }

            return null;
        }
    }
}

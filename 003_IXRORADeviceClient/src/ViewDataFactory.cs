/*
 * Builds per-category view data for a locale by walking the categories of a ViewConfig and
 * resolving each listed name through the product configuration service. One builder yields
 * localized API actions that exist in the given action list; the other resolves parameters against
 * API parameter collections, attaches enum, mapping or range localization by type, and runs the
 * view rules over each category and then over the finished dictionary. Names that cannot be
 * resolved are skipped, and categories left empty are omitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Options;

namespace IXRORA.DeviceClient;

/// <summary>
/// One category's localized name, its info text (empty when none is configured) and the parameters
/// left after view rules.
/// </summary>
public class LocalizedViewCategory
{
    public required string ViewCategoryInfo { get; set; }
    public required string LocalizedViewCategoryName { get; set; }
    public IEnumerable<LocalizedViewParameter> ViewParameters { get; set; } = Array.Empty<LocalizedViewParameter>();
}

public class ViewDataFactory : IViewDataFactory
{
    private readonly IProductConfigService productConfigService;
    private readonly IApiRuleService apiRuleService;

    public ViewDataFactory(IProductConfigService productConfigService, IApiRuleService apiRuleService)
    {
        this.productConfigService = productConfigService;
        this.apiRuleService = apiRuleService;
    }

    public Dictionary<string, IEnumerable<LocalizedViewApiAction>> BuildApiActionsViewData(
        string locale,
        IEnumerable<ApiAction> apiActions,
        ViewConfig viewConfig)
    {
        Dictionary<string, IEnumerable<LocalizedViewApiAction>> apiActionData = new();
        foreach (ViewConfigCategory viewCategory in viewConfig.Categories)
        {
            List<LocalizedViewApiAction> viewActions = new();

            // A category's ViewParameters list is read here as action names.
            foreach (string viewActionName in viewCategory.ViewParameters)
            {
                ViewAction? viewAction = productConfigService.GetViewAction(viewActionName);
                if (viewAction is null)
                    continue;

                // The ApiAction is only checked for existence and not kept; a view action whose
                // API name is absent from apiActions is dropped, and apiActions is searched anew
                // for each name.
                ApiAction? apiAction = apiActions.FirstOrDefault(sa => sa.Action.Equals(viewAction.ApiName));

                if (apiAction is null)
                    continue;

                string? localizedName = productConfigService.GetLocalizedParameterName(locale, viewActionName);
                if (localizedName is null)
                    continue;

                viewActions.Add(new LocalizedViewApiAction
                {
                    ViewAction = viewAction,
                    LocalizedName = localizedName
                });
            }

            // Categories with no resolved action are left out; a repeated category name overwrites
            // the earlier entry.
            if (viewActions.Count > 0)
            {
                apiActionData[viewCategory.Name] = viewActions;
            }
        }

        return apiActionData;
    }

    public Dictionary<string, LocalizedViewCategory> BuildParameterViewData(string locale,
        Dictionary<string, IApiParameterCollection> parameterCollections,
        ViewConfig viewConfig,
        RuleCondition match)
    {
        Dictionary<string, LocalizedViewCategory> viewData = new();
        foreach (ViewConfigCategory viewConfigCategory in viewConfig.Categories)
        {
            List<LocalizedViewParameter> viewParameters = new();
            string viewCategoryName = viewConfigCategory.Name;

            string localizedViewCategoryName =
                productConfigService.GetLocalizedCategoryName(locale, viewCategoryName) ?? viewCategoryName;

            // Unlike the name, missing info has no fallback and stays null until it is stored as
            // an empty string.
            string? localizedViewCategoryInfo =
                productConfigService.GetLocalizedCategoryInfo(locale, viewCategoryName);

            foreach (string viewParameterName in viewConfigCategory.ViewParameters)
            {
                ViewParameter? viewParameter = productConfigService.GetViewParameter(viewParameterName);
                if (viewParameter is null)
                    continue;

                // Sets Name on the object returned by the config service, so that object carries
                // the view name it was looked up under.
                viewParameter.Name = viewParameterName;
                // ApiPath picks the collection and ApiBody picks the parameter inside it; a miss
                // at either step skips this entry.
                parameterCollections.TryGetValue(viewParameter.ApiPath, out IApiParameterCollection? apiParameterCollection);

                if (apiParameterCollection is null)
                    continue;

                ApiParameter? parameter = apiParameterCollection.GetApiParameter(viewParameter.ApiBody);

                if (parameter is null)
                    continue;

                string? localizedParameterName =
                    productConfigService.GetLocalizedParameterName(locale, viewParameterName);
                if (localizedParameterName is null)
                    continue;

                // At most one of the three localizations is set, chosen by exact, case-sensitive
                // match of ApiType against "enumeration", "mapping" or "range_map"; any other type
                // leaves all three null.
                LocalizedEnum? localizedEnum = viewParameter.ApiType.Equals("enumeration")
                    ? productConfigService.GetLocalizedEnumeration(locale, viewParameterName, parameter)
                    : null;

                LocalizedMapping? localizedMapping = viewParameter.ApiType.Equals("mapping")
                    ? productConfigService.GetLocalizedMapping(locale, viewParameterName, parameter)
                    : null;

                LocalizedRange? localizedRange = viewParameter.ApiType.Equals("range_map")
                    ? productConfigService.GetRangeMapping(locale, viewParameterName, parameter)
                    : null;

                viewParameters.Add(new LocalizedViewParameter
                {
                    ViewParameter = viewParameter,
                    ApiParameter = parameter,
                    LocalizedName = localizedParameterName,
                    LocalizedEnum = localizedEnum,
                    LocalizedMapping = localizedMapping,
                    RangeMapping = localizedRange
                });
            }

            // Rules are applied to each category's parameters, and a category is stored only when
            // at least one parameter remains.
            IEnumerable<LocalizedViewParameter> filteredParameters = apiRuleService.ApplyViewRules(viewParameters, match);
            if (filteredParameters.Any())
            {
                viewData[viewCategoryName] = new LocalizedViewCategory
                {
                    ViewCategoryInfo = localizedViewCategoryInfo ?? "",
                    ViewParameters = filteredParameters,
                    LocalizedViewCategoryName = localizedViewCategoryName
                };
            }
        }

        // A second rules overload then runs over the whole dictionary, and its result, not
        // viewData itself, is returned.
        return apiRuleService.ApplyViewRules(viewData, match);
    }
}

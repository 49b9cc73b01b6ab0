using System;
using System.Collections.Generic;
using System.Linq;
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage;
using IXRORA.Storage.Options;
using IXRORA.Terminal.Models;

namespace IXRORA.DeviceClient
{
    /// <summary>
    /// The API rule service used to apply rules based on certain input conditions
    /// </summary>
    public class ApiRuleService : IApiRuleService
    {
        private readonly IProductConfigService? productConfigService;

        /// <summary>
        /// Provides with methods that are used for applying API rules from given configuration options
        /// </summary>
        /// <param name="productConfigService">Product config service used for processing desired configuration options</param>
        public ApiRuleService(IProductConfigService productConfigService) 
            => this.productConfigService = productConfigService;

        /// <summary>
        /// Gets device specific parameters that have been filtered by API rules from configuration options
        /// </summary>
        /// <param name="endpoint">Device specific API endpoint that defines the configuration options and rules</param>
        /// <param name="parameters">Collection of device specific parameters that should be filtered by the defined rules</param>
        /// <param name="match">Rule condition which is used for matching input parameters with configuration rules</param>
        /// <returns>Filtered parameters that were <b>not</b> excluded by the configuration rules</returns>
        public IEnumerable<ITerminalDeviceParameter> ApplyTerminalRules(string endpoint,
            IEnumerable<ITerminalDeviceParameter> parameters, RuleCondition match)
        {
            var apiRules = productConfigService.GetTerminalApiRules();
            var filteredParameters = parameters.ToList();

            // If the endpoint has no rules, the unfiltered copy of the input is returned.
            if (apiRules.TryGetValue(endpoint, out var rules))
            {
                // Loops over the input while removing from the separate copy, so the list being
                // enumerated is never changed. Remove deletes only the first equal element, so an
                // item that appears twice in the input keeps a copy unless a second pass removes
                // it too.
                foreach (var parameter in parameters)
                {
                    var classRules = rules.GetRules(parameter.Name);
                    // Removal is permanent and rules are checked one after another. An item
                    // survives only if no exclude rule matches and every include rule matches,
                    // whatever order the rules come in.
                    foreach (var rule in classRules)
                    {
                        // The comparison is ordinal and case-sensitive, so a Behaviour such as
                        // "Exclude" or any other value leaves the item alone.
                        switch (rule.Behaviour)
                        {
                            case "exclude":
                            {
                                // Any returns false when there are no conditions, so an exclude
                                // rule with no conditions never removes anything.
                                if (rule.Conditions.Any(
                                        cd => cd.IsMatching(match)))
                                    filteredParameters.Remove(parameter);
                                break;
                            }
                            case "include":
                            {
                                // Any returns false when there are no conditions, so an include
                                // rule with no conditions always removes the item.
                                if (!rule.Conditions.Any(cd =>
                                        cd.IsMatching(match)))
                                    filteredParameters.Remove(parameter);

                                break;
                            }
                        }
                    }
                }
            }
            

            return filteredParameters;
        }

        /// <summary>
        /// Gets view parameters for given category that have been filtered by API rules from configuration options
        /// </summary>
        /// <param name="parametersForCategory">Collection of view parameters for specific category which should be filtered by the defined rules</param>
        /// <param name="match">Rule condition that designates which configuration options are used</param>
        /// <returns>Filtered view parameters that were not excluded</returns>
        public IEnumerable<LocalizedViewParameter> ApplyViewRules(
            IEnumerable<LocalizedViewParameter> parametersForCategory, RuleCondition match)
        {
            var filteredParameters = parametersForCategory.ToList();

            // Loops over the input while removing from the separate copy. Empty conditions behave
            // as in the terminal version: exclude keeps the item and include removes it.
            foreach (var viewParameter in parametersForCategory)
            {
                // A parameter with no name is looked up under the empty string.
                var customRules = productConfigService.GetViewApiRules(viewParameter.ViewParameter.Name ?? "");
                foreach (var rule in customRules)
                {
                    switch (rule.Behaviour)
                    {
                        case "exclude":
                        {
                            if (rule.Conditions.Any(cd =>
                                    cd.IsMatching(match)))
                                filteredParameters.Remove(viewParameter);
                            break;
                        }
                        case "include":
                        {
                            if (!rule.Conditions.Any(cd =>
                                    cd.IsMatching(match)))
                                filteredParameters.Remove(viewParameter);
                            break;
                        }
                    }
                }
            }

            return filteredParameters;
        }

        /// <summary>
        /// Gets terminal actions that have been filtered by API rules from configuration options
        /// </summary>
        /// <param name="endpoint">Device specific API endpoint from where the configurations are taken from</param>
        /// <param name="nodeActions">Terminal actions that should be filtered with given rule condition</param>
        /// <param name="match">Rule condition that is used for matching input actions with configuration rules</param>
        /// <returns>Filtered actions that were not excluded</returns>
        public IEnumerable<ApiAction> ApplyTerminalRules(string endpoint,
            IEnumerable<ApiAction> nodeActions, RuleCondition match)
        {
            var apiRules = productConfigService.GetTerminalApiRules();
            var filteredActions = nodeActions.ToList();

            if (apiRules.TryGetValue(endpoint, out var rules))
            {
                // Actions are matched to rules by their Action value. Filtering works the same way
                // as for parameters: any matching exclude rule or any non-matching include rule
                // removes the action.
                foreach (var action in nodeActions)
                {
                    var actionRules = rules.GetRules(action.Action);
                    foreach (var rule in actionRules)
                    {
                        switch (rule.Behaviour)
                        {
                            case "exclude":
                            {
                                if (rule.Conditions.Any(
                                        cd => cd.IsMatching(match)))
                                    filteredActions.Remove(action);
                                break;
                            }
                            case "include":
                            {
                                if (!rule.Conditions.Any(cd =>
                                        cd.IsMatching(match)))
                                    filteredActions.Remove(action);

                                break;
                            }
                        }
                    }
                }
            }

            return filteredActions;
        }

        /// <summary>
        /// Gets view categories and parameters that have been filtered by API rules from configuration options
        /// </summary>
        /// <param name="viewData">Collection of view categories with parameters that should be filtered with given rule condition</param>
        /// <param name="match">Rule condition that designates which configuration options matching</param>
        /// <returns>Filtered view categories that were not excluded</returns>
        public Dictionary<string, LocalizedViewCategory> ApplyViewRules( Dictionary<string, LocalizedViewCategory> viewData,
            RuleCondition match)
        {
            var notIncludedCategories = new List<string>();
            var excludedCategories = new List<string>();

            foreach (var cat in viewData)
            {
                var name = cat.Key;
                // Categories are matched to rules by their dictionary key.
                var customRules = productConfigService.GetViewApiRules(name);
                foreach (var rule in customRules)
                {
                    switch (rule.Behaviour)
                    {
                        case "exclude":
                        {
                            if (rule.Conditions.Any(cd =>
                                    cd.IsMatching(match)))
                                excludedCategories.Add(name);
                            break;
                        }
                        case "include":
                        {
                            if (!rule.Conditions.Any(cd =>
                                    cd.IsMatching(match)))
                                notIncludedCategories.Add(name);
                            break;
                        }
                    }
                }
            }

            // Drops a category if any exclude rule matched it or any include rule failed to match
            // it. Keys come from a dictionary, so ToDictionary cannot hit duplicate keys, and a
            // name added to a list more than once does no harm.
            return viewData
                .Where(kvp => !excludedCategories.Contains(kvp.Key))
                .Where(kvp => !notIncludedCategories.Contains(kvp.Key))
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }
    }
}

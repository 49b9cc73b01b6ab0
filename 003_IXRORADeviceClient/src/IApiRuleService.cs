/*
 * Declares rule application over four kinds of data: terminal parameters, view parameters, API
 * actions and view categories, each taking a RuleCondition and returning a collection of the same
 * element type.
 */
using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using IXRORA.Terminal.Models;

namespace IXRORA.DeviceClient;

public interface IApiRuleService
{
    IEnumerable<ITerminalDeviceParameter> ApplyTerminalRules(string endpoint, IEnumerable<ITerminalDeviceParameter> parameters, RuleCondition match);

    IEnumerable<LocalizedViewParameter> ApplyViewRules(IEnumerable<LocalizedViewParameter> parametersForCategory, RuleCondition match);

    /// <summary>
    /// Shares its name with the parameter overload; the compiler picks one by the element type of
    /// the second argument.
    /// </summary>
    IEnumerable<ApiAction> ApplyTerminalRules(string endpoint, IEnumerable<ApiAction> nodeActions, RuleCondition match);

    Dictionary<string, LocalizedViewCategory> ApplyViewRules(Dictionary<string, LocalizedViewCategory> viewData, RuleCondition match);
}

using IXRORA.Common.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;

namespace IXRORA.DeviceClient;

/// <summary>
/// Only parameter view data takes a RuleCondition. Action view data does not. Both results are
/// keyed by string.
/// </summary>
public interface IViewDataFactory
{
    /// <summary>
    /// Method creates view data for a given api actions list based on a <see cref="ViewConfig"/> and a locale
    /// </summary>
    /// <param name="locale">Locale of the client (e.g. en, de, it)</param>
    /// <returns><see cref="Dictionary{string, IEnumerable{LocalizedViewApiAction}}"/></returns>
    Dictionary<string, IEnumerable<LocalizedViewApiAction>> BuildApiActionsViewData(string locale, IEnumerable<ApiAction> apiActions, ViewConfig viewConfig);

    /// <summary>
    /// Method creates view data for a given collection of api parameters based on a <see cref="ViewConfig"/> and a locale
    /// </summary>
    /// <param name="locale">Locale of the client (e.g. en, de, it)</param>
    /// <returns><see cref="Dictionary{string, LocalizedViewCategory}"/></returns>
    Dictionary<string, LocalizedViewCategory> BuildParameterViewData(string locale, Dictionary<string, IApiParameterCollection> parameterCollections, ViewConfig viewConfig, RuleCondition match);
}

/*
 * Shows the device's system configuration as a table of titled categories with editable
 * parameters, and writes changes back to the device. OnInitialized loads the "BoxConfig" view
 * configuration, and UpdateViewData groups the SystemConfig parameters into localized categories
 * using that configuration and ApiMatch. Each parameter is rendered by a ConfigParameterView whose
 * OnUpdate callback reaches OnClickUpdate together with its category key. OnClickUpdate sends the
 * new value, replaces SystemConfig with the device's answer, rebuilds the view data and reports
 * the outcome through the messages shared in ApplicationState.
 */
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Text.RegularExpressions;

namespace IXRORA.BlazorApp.Components.Controls;

public class SystemConfigView : LocalizedComponentBase
{
    private const string CssScope = "b-3icnr3gde5";

    [Parameter, EditorRequired]
    public required IDeviceClient DeviceClient { get; set; }
    [Parameter, EditorRequired]
    public required NodeInfo NodeInfo { get; set; }
    [Parameter, EditorRequired]
    public required SystemConfig SystemConfig { get; set; }

    [Parameter, EditorRequired]
    public required RuleCondition ApiMatch { get; set; }

    [Inject] private IViewDataFactory ViewDataFactory { get; set; } = null!;

    private ViewConfig ViewConfig { get; set; } = null!;
    private Dictionary<string, LocalizedViewCategory> ViewData { get; set; } = [];

    private string? ErrorMessage { 
        get => ApplicationState.ErrorMessage;
        set => ApplicationState.ErrorMessage = value;
    }

    private string? StatusMessage { 
        get => ApplicationState.StatusMessage;
        set => ApplicationState.StatusMessage = value;
    }

    protected override void OnInitialized()
    {
        ViewConfig = ProductConfigService.GetViewConfig("BoxConfig");
        base.OnInitialized();
    }

    protected override void OnParametersSet()
    {
        // View data is built only once a configuration is supplied; until then ViewData stays
        // empty and the table renders without rows.
        if (SystemConfig != null)
            UpdateViewData();
        base.OnParametersSet();
    }

    void UpdateViewData()
    {
        // The configuration is passed under the key "config", naming the source these parameters
        // are matched against.
        ViewData = ViewDataFactory.BuildParameterViewData(LocaleManager.CurrentLocale, new Dictionary<string, IApiParameterCollection>()
        {
            { "config", SystemConfig }
        }, ViewConfig, ApiMatch);
    }
    
    /// <summary>
    /// Receives the update raised by one parameter row and the key of the category that row was
    /// rendered under.
    /// </summary>
    async Task OnClickUpdate(ConfigViewUpdateEvent update, String category)
    {
        ErrorMessage = null;
        StatusMessage = null;

        // ApiBody must contain three dot-separated word groups; for example "net.eth0.dhcp" gives
        // module "net", subModule "eth0" and parameter "dhcp". If nothing matches, the method
        // returns without sending anything or setting a message.
        Match match = Regex.Match(update.ApiBody, @"(?<module>\w+)\.(?<subModule>\w+)\.(?<parameter>\w+)");
        if (match.Success)
        {
            string moduleName = match.Groups["module"].Value;
            string subModuleName = match.Groups["subModule"].Value;
            string parameterName = match.Groups["parameter"].Value;
            object parameterValue = update.Value;

            // Read before the device call so the error message below can still name the category.
            string localizedCategoryName = ViewData[category].LocalizedViewCategoryName;
            try
            {
                // The device returns the complete updated configuration, which replaces the
                // parameter value, so the rebuilt view reflects what the device actually stored.
                SystemConfig = await DeviceClient.UpdateSystemAsync(moduleName, subModuleName, parameterName, parameterValue);

                UpdateViewData();

                // Looked up in the rebuilt data so the status message shows the value as the
                // device now reports it; if the parameter is no longer listed, no status message
                // is set.
                var updatedParameter = ViewData[category].ViewParameters.FirstOrDefault(c => c.ApiBody == update.ApiBody);
                if (updatedParameter != null)
                    StatusMessage = $"System config updated: ({localizedCategoryName}) {updatedParameter.LocalizedName} => {updatedParameter.LocalizedValue}";
            }
            catch (Exception)
            {
                // The shared error text is set before rethrowing, so the message is in place while
                // the exception continues to the event callback's caller.
                ApplicationState.ErrorMessage = $"Update failed: ({localizedCategoryName}) {update.LocalizedParameterName} => '{update.LocalizedParameterValue}'.";
                throw;
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "table");
        builder.AddAttribute(1, "class", "nodesettings-table");
        builder.AddAttribute(2, CssScope);
        foreach (var category in ViewData)
        {
            builder.OpenElement(3, "tr");
            builder.AddAttribute(4, "class", "nodesettings-section");
            builder.AddAttribute(5, CssScope);
            builder.OpenElement(6, "th");
            builder.AddAttribute(7, "colspan", "3");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, category.Value.LocalizedViewCategoryName);
            if (category.Value.ViewCategoryInfo.Length > 0)
            {
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "src", "icons/info_icon.svg");
                builder.AddAttribute(12, "class", "infohover");
                builder.AddAttribute(13, "title", category.Value.ViewCategoryInfo);
                builder.AddAttribute(14, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            foreach (LocalizedViewParameter parameter in category.Value.ViewParameters)
            {
                builder.OpenComponent<ConfigParameterView>(15);
                builder.AddComponentParameter(16, "LocalizedParameter", parameter);
                // Each callback captures its own category's key, so an update is always reported
                // against the category its row belongs to.
                builder.AddComponentParameter(17, "OnUpdate", EventCallback.Factory.Create<ConfigViewUpdateEvent>(this, update => OnClickUpdate(update, category.Key)));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    }
}

/*
 * Renders an information card for a device: a header with a refresh button, the master image, the
 * device description, any diagnostic errors, and categorized read-only info and config values.
 * OnParametersSet does its work only once SystemInfo, SystemConfig and ApiMatch are all set. At
 * that point it loads the "BoxInfo" view configuration, merges info and config parameters into
 * localized categories, localizes each diagnostic error and looks up the master image from
 * ApiMatch's box name and subtype. The image path also selects the description shown under
 * "Device", because its bare file name is used as the description key. Refreshing is left to the
 * parent through OnClickRefresh; this component fetches no device data itself.
 */
using Blazicons;
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.Common.Models;
using IXRORA.DeviceClient;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace IXRORA.BlazorApp.Components.Controls;

public class SystemView : LocalizedComponentBase
{
    /// <summary>
    /// Added as an attribute on each rendered element so that styles scoped to this component
    /// apply.
    /// </summary>
    private const string CssScope = "b-mlx3fxvl57";

    [Parameter, EditorRequired]
    public required SystemInfo SystemInfo { get; set; } = null!;

    [Parameter, EditorRequired]
    public required SystemConfig SystemConfig { get; set; } = null!;

    /// <summary>
    /// Invoked by the refresh button in the header; the parent decides what refreshing means.
    /// </summary>
    [Parameter, EditorRequired]
    public EventCallback OnClickRefresh { get; set; }

    [Inject] private IViewDataFactory ViewDataFactory { get; set; } = null!;
    [Inject] private IAssetService AssetService { get; set; } = null!;

    /// <summary>
    /// Assigned the "BoxInfo" configuration every time OnParametersSet runs with all three inputs
    /// present.
    /// </summary>
    public required ViewConfig ViewConfig { get; set; }

    /// <summary>
    /// Rebuilt from the diagnostic errors on each complete parameter set; an empty list hides the
    /// whole errors section.
    /// </summary>
    List<LocalizedSystemError> SystemErrors { get; set; } = [];
    private Dictionary<string, LocalizedViewCategory> ViewData { get; set; } = [];

    /// <summary>
    /// Stays on the placeholder image until the asset service supplies a path for the box.
    /// </summary>
    private string MasterImageFilePath { get; set; } = "images/placeholder.png";

    /// <summary>
    /// For example, "images/placeholder.png" yields "placeholder", which DeviceDescription then
    /// uses as its lookup key.
    /// </summary>
    private string MasterImageFileName => Path.GetFileNameWithoutExtension(MasterImageFilePath);

    /// <summary>
    /// Falls back to "n/a" when the product configuration has no description for that key.
    /// </summary>
    private string DeviceDescription => ProductConfigService.GetComponentDescription(LocaleManager.CurrentLocale, MasterImageFileName) ?? "n/a";

    [Parameter, EditorRequired]
    public required RuleCondition ApiMatch { set; get; }

    protected override void OnParametersSet()
    {
        // Prevent running before all are initialized
        if(SystemInfo != null && SystemConfig != null && ApiMatch != null)
        {
            ViewConfig = ProductConfigService.GetViewConfig("BoxInfo");
            // Both collections are passed under separate keys, "info" and "config", so a single
            // category can mix values from either source.
            ViewData = ViewDataFactory.BuildParameterViewData(LocaleManager.CurrentLocale, new Dictionary<string, IApiParameterCollection>()
            {
                { "info", SystemInfo },
                { "config", SystemConfig }
            }, ViewConfig, ApiMatch);
            
            // A fresh list replaces the old one, so errors from an earlier SystemInfo are not
            // carried over.
            SystemErrors = [];
            foreach(var moduleError in SystemInfo.Diag.Errors)
            {
                SystemErrors.Add(new LocalizedSystemError()
                {
                    Node = moduleError.Node,
                    Error = moduleError.Error,
                    Text = ProductConfigService.GetLocalizedErrorDescription("device", LocaleManager.CurrentLocale, moduleError.Error) ?? ""    
                });
            }

            // Null box or subtype names are passed as empty strings.
            MasterImageFilePath = AssetService.GetMasterImage(ApiMatch.BoxName ?? "", ApiMatch.BoxSubTypeName ?? "");
        }
       
        base.OnParametersSet();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "info-card");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "info-header");
        builder.AddAttribute(5, CssScope);
        // The header title is fixed markup and is not localized, unlike the section headers
        // further down.
        builder.AddMarkupContent(6, "<span class=\"info-header-title\" b-mlx3fxvl57>Box info</span>\r\n\r\n        ");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "class", "info-refresh");
        builder.AddAttribute(9, "title", "Refresh");
        // The button only forwards the click to the parent's callback.
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickRefresh.InvokeAsync()));
        builder.AddAttribute(11, CssScope);
        builder.OpenComponent<Blazicon>(12);
        builder.AddComponentParameter(13, "Svg", FontAwesomeSolidIcon.ArrowsRotate);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\r\n\r\n    ");
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "info-image");
        builder.AddAttribute(17, CssScope);
        builder.OpenElement(18, "img");
        builder.AddAttribute(19, "src", MasterImageFilePath);
        builder.AddAttribute(20, "alt", "NornetixBox");
        builder.AddAttribute(21, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n\r\n    ");
        builder.OpenElement(23, "table");
        builder.AddAttribute(24, "class", "info-table");
        builder.AddAttribute(25, CssScope);
        builder.OpenElement(26, "tr");
        builder.AddAttribute(27, "class", "info-section");
        builder.AddAttribute(28, CssScope);
        builder.OpenElement(29, "th");
        builder.AddAttribute(30, "colspan", "2");
        builder.AddAttribute(31, CssScope);
        builder.AddContent(32, GetLocalizedUiElement("UI_CategoryHeader_Device", "Device"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n        ");
        builder.OpenElement(34, "tr");
        builder.AddAttribute(35, CssScope);
        builder.OpenElement(36, "td");
        builder.AddAttribute(37, "colspan", "2");
        builder.AddAttribute(38, CssScope);
        builder.AddContent(39, DeviceDescription);
        builder.CloseElement();
        builder.CloseElement();
        // The errors header row is emitted only when at least one error exists.
        if (SystemErrors.Any())
        {
            builder.OpenElement(40, "tr");
            builder.AddAttribute(41, "class", "info-section");
            builder.AddAttribute(42, CssScope);
            builder.OpenElement(43, "th");
            builder.AddAttribute(44, "colspan", "2");
            builder.AddAttribute(45, CssScope);
            builder.AddContent(46, GetLocalizedUiElement("UI_CategoryHeader_Errors", "Errors"));
            builder.CloseElement();
            builder.CloseElement();
            foreach (var systemError in SystemErrors)
            {
                builder.OpenElement(47, "tr");
                builder.AddAttribute(48, CssScope);
                builder.OpenElement(49, "td");
                builder.AddAttribute(50, "colspan", "2");
                builder.AddAttribute(51, CssScope);
                // Each error row reads "[Node n] code" followed by the localized text in italics;
                // node 3 with error "E12" renders "[Node 3] E12 " and then the description.
                builder.AddMarkupContent(52, "\r\n                        [Node ");
                builder.AddContent(53, systemError.Node);
                builder.AddContent(54, "] ");
                builder.AddContent(55, systemError.Error);
                builder.AddContent(56, " ");
                builder.OpenElement(57, "i");
                builder.AddAttribute(58, CssScope);
                builder.AddContent(59, systemError.Text);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        foreach (var category in ViewData)
        {
            builder.OpenElement(60, "tr");
            builder.AddAttribute(61, "class", "info-section");
            builder.AddAttribute(62, CssScope);
            builder.OpenElement(63, "th");
            builder.AddAttribute(64, "colspan", "2");
            builder.AddAttribute(65, CssScope);
            builder.AddContent(66, category.Value.LocalizedViewCategoryName);
            // The info icon appears only when the category has non-empty info text, which becomes
            // the icon's hover tooltip.
            if (category.Value.ViewCategoryInfo.Length > 0)
            {
                builder.OpenElement(67, "img");
                builder.AddAttribute(68, "src", "icons/info_icon.svg");
                builder.AddAttribute(69, "class", "infohover");
                builder.AddAttribute(70, "title", category.Value.ViewCategoryInfo);
                builder.AddAttribute(71, CssScope);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            foreach (LocalizedViewParameter parameter in category.Value.ViewParameters)
            {
                builder.OpenElement(72, "tr");
                builder.AddAttribute(73, CssScope);
                builder.OpenElement(74, "td");
                builder.AddAttribute(75, "style", "width: 60%");
                builder.AddAttribute(76, CssScope);
                builder.AddContent(77, parameter.LocalizedName);
                builder.CloseElement();
                builder.AddMarkupContent(78, "\r\n                    ");
                builder.OpenElement(79, "td");
                builder.AddAttribute(80, "style", "width: 40%");
                builder.AddAttribute(81, CssScope);
                // Parameters whose type is exactly "boolean" (case-sensitive) are shown as a
                // disabled checkbox instead of text.
                if (parameter.ApiType.Equals("boolean"))
                {
                    builder.OpenElement(82, "input");
                    builder.AddAttribute(83, "type", "checkbox");
                    builder.AddAttribute(84, "disabled");
                    builder.AddAttribute(85, "readonly");
                    // The raw value is converted to a 64-bit integer, and anything above zero
                    // counts as checked: 1 checks the box, while 0 or a negative value leaves it
                    // empty.
                    builder.AddAttribute(86, "checked", Convert.ToInt64(parameter.ApiParameter.Value) > 0L);
                    builder.AddAttribute(87, CssScope);
                    builder.CloseElement();
                }
                else
                {
                    // Every other type shows its localized value as text.
                    builder.AddContent(88, parameter.LocalizedValue);
                }
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// One diagnostic error paired with its localized description for rendering; Text is empty when
    /// no description was found.
    /// </summary>
    class LocalizedSystemError
    {
        public int Node;
        public required string Error;
        public string? Text;
    }
}

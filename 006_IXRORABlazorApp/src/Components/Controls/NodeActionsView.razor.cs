/*
 * Shows the actions a device offers for one node as clickable list items in table rows, and sends
 * the chosen action to the device. OnInitialized loads the "NodeActions" view configuration once.
 * OnParametersSet rebuilds the grouped, localized action list from NodeActions each time
 * parameters arrive. BuildRenderTree flattens those groups into a single list, and a click runs
 * the action through DeviceClient and reports the outcome through the shared ApplicationState
 * messages.
 */
namespace IXRORA.BlazorApp.Components.Controls
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using IXRORA.BlazorApp.Components.Shared;
    using IXRORA.Common.Models;
    using IXRORA.DeviceClient;
    using IXRORA.DeviceClient.Models;
    using IXRORA.Storage.Options;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Node Actions View
    /// </summary>
    public class NodeActionsView : LocalizedComponentBase
    {
        /// <summary>
        /// Value-less attribute added to every element so that styles scoped to this component
        /// match its markup.
        /// </summary>
        private const string CssScope = "b-1mlezoke2u";

        #region Injects
        [Inject] private IViewDataFactory ViewDataFactory { get; set; } = null!;
        #endregion

        #region Operating Parameters
        [Parameter, EditorRequired]
        public required IDeviceClient DeviceClient { get; set; }

        [Parameter, EditorRequired]
        public required int NodeId { get; set; }

        [Parameter, EditorRequired]
        public required IEnumerable<ApiAction> NodeActions { get; set; }
        #endregion

        #region Private Fields
        private ViewConfig ViewConfig { get; set; } = null!;

        /// <summary>
        /// Keyed by group, with each value holding that group's localized actions. It starts empty,
        /// so a render with no actions gives an empty list.
        /// </summary>
        private Dictionary<string, IEnumerable<LocalizedViewApiAction>> ViewData { get; set; } = [];

        /// <summary>
        /// Reads and writes ApplicationState rather than a local field, so the message is kept
        /// outside this component.
        /// </summary>
        private string ErrorMessage
        {
            get => ApplicationState.ErrorMessage;
            set => ApplicationState.ErrorMessage = value;
        }

        private string StatusMessage
        {
            get => ApplicationState.StatusMessage;
            set => ApplicationState.StatusMessage = value;
        }
        #endregion

        #region Protected Members
        /// <inheritdoc/>
        protected override void OnInitialized()
        {
            // OnParametersSet reads ViewConfig, and Blazor runs OnInitialized before the first
            // OnParametersSet, so the configuration is in place before the first build.
            ViewConfig = ProductConfigService.GetViewConfig("NodeActions");

            base.OnInitialized();
        }

        /// <inheritdoc/>
        protected override void OnParametersSet()
        {
            // Rebuilt on every parameter set, using the locale current at that moment, so a new
            // NodeActions list is picked up.
            ViewData = ViewDataFactory.BuildApiActionsViewData(LocaleManager.CurrentLocale, NodeActions, ViewConfig);

            base.OnParametersSet();
        }

        /// <inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only node 1 skips the "Actions" heading row. Any other id, including 0 or a negative
            // one, gets the heading.
            if (NodeId != 1)
            {
                builder.OpenElement(0, "tr");
                builder.AddAttribute(1, "class", "nodesettings-section");
                builder.AddAttribute(2, CssScope);
                builder.OpenElement(3, "th");
                builder.AddAttribute(4, "class", "action-title");
                builder.AddAttribute(5, "colspan", "2");
                builder.AddAttribute(6, CssScope);
                builder.AddContent(7, GetLocalizedUiElement("UI_Actions", "Actions"));
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(8, "tr");
            builder.AddAttribute(9, CssScope);
            builder.OpenElement(10, "td");
            builder.AddAttribute(11, "colspan", "2");
            builder.AddAttribute(12, CssScope);
            builder.OpenElement(13, "ul");
            builder.AddAttribute(14, "class", "nodesettings-actions");
            builder.AddAttribute(15, CssScope);

            // Group keys are never rendered, so the actions of all groups appear one after another
            // in a single list, in dictionary enumeration order.
            foreach (KeyValuePair<string, IEnumerable<LocalizedViewApiAction>> group in ViewData)
            {
                foreach (LocalizedViewApiAction localizedAction in group.Value)
                {
                    builder.OpenElement(16, "li");
                    builder.AddAttribute(17, "class", "nodesettings-action-button");
                    // A C# foreach variable is fresh on each pass, so each lambda captures its own
                    // localizedAction and each button runs its own action.
                    builder.AddAttribute(18, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClickNodeAction(localizedAction.ApiAction)));
                    builder.AddAttribute(19, CssScope);
                    builder.AddContent(20, localizedAction.LocalizedName);
                    builder.CloseElement();
                }
            }

            // Closes the ul, then the td, then the tr, matching the order they were opened.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Both messages are cleared first so a result from an earlier click is not shown next to
        /// the new one. The exception is caught and not rethrown, so a failure only becomes
        /// ErrorMessage. For example, an action "Reset" failing with "timeout" gives "Node Action
        /// 'Reset' failed: timeout".
        /// </summary>
        private async Task OnClickNodeAction(ApiAction nodeAction)
        {
            ErrorMessage = null;
            StatusMessage = null;

            try
            {
                await DeviceClient.ExecuteNodeActionAsync(NodeId, nodeAction);
                StatusMessage = $"Node Action '{nodeAction.Action}' executed successfully";
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Node Action '{nodeAction.Action}' failed: {ex.Message}";
            }
        }
        #endregion
    }
}

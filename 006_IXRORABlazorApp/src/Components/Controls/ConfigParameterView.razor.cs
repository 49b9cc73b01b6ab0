/*
 * Renders one configuration parameter as a three-cell table row: its localized name, its value and
 * an action icon, and lets the user edit the value in place. The value cell picks a control from
 * the parameter's ApiType and stays read-only until edit mode starts, either by clicking the cell
 * or the edit icon. Entering edit mode snapshots ApiValue. Saving validates the input by type and
 * then passes an update event to the parent through OnUpdate. Cancelling, failed validation or a
 * throwing callback restore the snapshot. All values live on the shared LocalizedParameter object,
 * which the component reads and writes through proxy properties.
 */
using IXRORA.BlazorApp.Components.Shared;
using IXRORA.BlazorApp.Models;
using IXRORA.DeviceClient.Models;
using IXRORA.Storage.Options;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace IXRORA.BlazorApp.Components.Controls;

/// <summary>
/// The render tree is built by hand in BuildRenderTree rather than from markup, so every element
/// carries ScopeAttribute itself to match the scoped stylesheet.
/// </summary>
public class ConfigParameterView : ComponentBase
{
    // Scope attribute that matches the component's isolated stylesheet
    private const string ScopeAttribute = "b-iln9mmzuxa";

    /// <summary>
    /// The parent owns this object and the component mutates it in place through the proxy
    /// properties below, so the parent sees edits without any binding back.
    /// </summary>
    [Parameter, EditorRequired]
    public required LocalizedViewParameter LocalizedParameter { get; set; }

    // Callback method to requests value update.
    // Result must be updated on the parameter in the callback
    [Parameter]
    public EventCallback<ConfigViewUpdateEvent> OnUpdate { get; set; }

    /// <summary>
    /// Holds the ApiValue snapshot from EnableEditMode, which OnClickCancel and a failing save
    /// write back.
    /// </summary>
    private object? _oldConfigValue;

    /// <summary>
    /// Together with IsBusy this picks the icon cell's state. IsBusy is only true between the start
    /// of a valid save and the end of the OnUpdate callback.
    /// </summary>
    private bool IsEditing { get; set; } = false;
    private bool IsBusy { get; set; } = false;

    /// <summary>
    /// Compared with the literals "time_of_day", "ipv4", "numeric", "string", "boolean" and
    /// "enumeration". Any other value falls through to the number input.
    /// </summary>
    private string ApiType => LocalizedParameter.ApiType;
    private string ApiBody => LocalizedParameter.ApiBody;
    /// <summary>
    /// Any value other than exactly 1 reads as unchecked. For example, 0 and 2 both give false, and
    /// 1 gives true.
    /// </summary>
    private bool BooleanValue => Convert.ToInt64(ApiValue) == 1L;

    private double? Minimum => LocalizedParameter.Minimum;
    private double? Increment => LocalizedParameter.Increment;
    private double? Maximum => LocalizedParameter.Maximum;
    private LocalizedEnum LocalizedEnum => LocalizedParameter.LocalizedEnum;

    // Internal variables with a getter and setter for exposure through the LocalizedViewParameter
    private string InputStringValue { get; set; } = string.Empty;
    /// <summary>
    /// The null-forgiving operators only silence nullability warnings, so a null on the parameter
    /// still passes through unchanged.
    /// </summary>
    private string TimeOfDayValue { get => LocalizedParameter.TimeOfDayValue!; set => LocalizedParameter.TimeOfDayValue = value; }

    private object? ApiValue { get => LocalizedParameter.ApiValue!; set => LocalizedParameter.ApiValue = value; }
    private string? StringValue { get => LocalizedParameter.StringValue; set => LocalizedParameter.StringValue = value; }
    private double? NumericValue { get => LocalizedParameter.NumericValue; set => LocalizedParameter.NumericValue = value; }
    /// <summary>
    /// Set by the element-reference capture on whichever editing control is rendered, and read in
    /// OnAfterRenderAsync.
    /// </summary>
    private ElementReference? InputElement { get; set; }

    protected override void OnInitialized()
    {
        // Only time and IPv4 values are edited through the InputStringValue buffer, so other types
        // leave it empty.
        if (ApiType == "time_of_day")
        {
            InputStringValue = TimeOfDayValue;
        }
        else if (ApiType == "ipv4")
        {
            InputStringValue = StringValue!;
        }

        base.OnInitialized();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The editing control only exists after the render that follows EnableEditMode, so focus
        // has to wait for OnAfterRenderAsync. The first render never starts in edit mode.
        if (!firstRender && IsEditing)
        {
            if (InputElement is ElementReference element)
            {
                // Focus on input element
                await element.FocusAsync();
            }
        }
    }

    private void OnSelectionChanged(ChangeEventArgs e)
    {
        // The options are rendered without a value attribute, so the browser reports the option's
        // text, and the key is found by matching that text. Single throws if no entry or more than
        // one entry has that display text.
        ApiValue = LocalizedParameter.LocalizedEnum.Single(kvp => kvp.Value.Equals(e.Value)).Key;
    }

    private void OnCheckedChanged(ChangeEventArgs e)
    {
        // The checkbox change event carries a bool, which is stored as the integer 1 or 0 that
        // BooleanValue expects.
        ApiValue = (bool)e.Value! ? 1 : 0;
    }

    private void EnableEditMode()
    {
        _oldConfigValue = LocalizedParameter.ApiValue;

        // The buffer is reseeded on every entry, so text typed before a cancel does not carry over
        // to the next edit.
        if (ApiType == "time_of_day")
        {
            InputStringValue = LocalizedParameter.TimeOfDayValue!;
        }
        else if (ApiType == "ipv4")
        {
            InputStringValue = LocalizedParameter.StringValue!;
        }

        IsEditing = true;
    }

    // Restore previous value and disable edit mode
    private void OnClickCancel()
    {
        // Only ApiValue is restored here. Time and IPv4 text that was never saved stays in
        // InputStringValue, and the next EnableEditMode overwrites it.
        IsEditing = false;
        IsBusy = false;
        LocalizedParameter.ApiValue = _oldConfigValue!;
        // Routed through InvokeAsync because this also runs from OnKeyDown and from the
        // failed-validation path in OnClickSave.
        InvokeAsync(StateHasChanged);
    }

    private async Task OnClickSave()
    {
        // Perform input validation depending on the API type

        bool isValid;

        if (ApiType == "time_of_day")
        {
            isValid = LocalizedViewParameter.IsValidTime(InputStringValue);
            // The validated text is written to the parameter only on success. An invalid entry
            // never reaches it.
            if (isValid) LocalizedParameter.TimeOfDayValue = InputStringValue;

        }
        else if (ApiType == "ipv4")
        {
            isValid = LocalizedViewParameter.IsValidIPv4Address(InputStringValue);
            if (isValid) LocalizedParameter.StringValue = InputStringValue;
        }
        else if (ApiType == "numeric")
        {
            // A null NumericValue, which an emptied number box gives, also fails the lifted
            // comparisons and is rejected.
            var numericValue = (decimal?)NumericValue;
            // The lifted comparisons are false when Minimum, Maximum or Increment is null, so a
            // missing bound rejects the value, and so does a step of 0. Decimal keeps fractions and
            // fractional steps exact. Example: bounds 0..100, step 5, input 42 gives 42 % 5 = 2, so
            // it is rejected.
            isValid = numericValue >= (decimal?)Minimum && numericValue <= (decimal?)Maximum && Increment != 0 && (numericValue % (decimal?)Increment == 0);
        }
        else
        {
            // String, boolean and enumeration values, and any unlisted type, are accepted without
            // checks.
            isValid = true;
        }

        if (!isValid)
        {
            // Invalid input leaves edit mode and discards the edit rather than keeping the field
            // open.
            OnClickCancel();
            return;
        }

        // Both flags are set before the await, so the render that happens while the callback is
        // pending shows the spinner in place of the edit icons.
        IsEditing = false;
        IsBusy = true;

        try
        {
            // Per the OnUpdate contract, the parent applies the result to LocalizedParameter
            // itself. The event only carries the value, ApiBody and the localized name and value.
            await OnUpdate.InvokeAsync(new ConfigViewUpdateEvent
            {
                Value = ApiValue,
                ApiBody = ApiBody,
                LocalizedParameterName = LocalizedParameter.LocalizedName,
                LocalizedParameterValue = LocalizedParameter.LocalizedValue
            });
        }
        catch
        {
            // The parent has already shown the error; ApiValue is rolled back, and with it the time
            // and IPv4 values written above, which are kept in it.
            LocalizedParameter.ApiValue = _oldConfigValue!;
        }
        finally
        {
            IsBusy = false;
            // Called directly because this handler already runs on the component's dispatcher.
            StateHasChanged();
        }
    }


    // Handle user interactions for different inputs
    // Enter to save edits, Esc to cancel

    private void OnClickValue()
    {
        // Do not activate edit if input field itself is clicked (would lead to multiple triggers)
        if (!IsEditing)
        {
            EnableEditMode();
        }
    }

    /// <summary>
    /// Checks e.Code, the physical key, so both the main and the numeric keypad Enter save.
    /// </summary>
    private void OnKeyDown(KeyboardEventArgs e)
    {
        if (IsEditing)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                // Not awaited. The save or cancel is queued on the dispatcher and the key handler
                // returns at once.
                InvokeAsync(OnClickSave);

            }
            else if (e.Code == "Escape")
            {
                InvokeAsync(OnClickCancel);
            }
        }
    }

    // Stores the reference to the active input element, needed to set focus when editing
    private void CaptureInputElement(ElementReference element)
    {
        InputElement = element;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "tr");
        // The scope attribute is added without a value, matching how the scoped CSS selectors
        // address elements.
        builder.AddAttribute(1, ScopeAttribute);

        // Label cell
        builder.OpenElement(2, "td");
        builder.AddAttribute(3, "class", "param-label");
        builder.AddAttribute(4, "style", "width: 60%");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddContent(6, LocalizedParameter.LocalizedName);
        builder.CloseElement();

        // Value cell, clicking it enables edit mode
        builder.OpenElement(8, "td");
        builder.AddAttribute(9, "class", "param-input");
        builder.AddAttribute(10, "style", "width: 30%");
        // This click handler stays on the cell in every mode. OnClickValue ignores clicks while
        // editing.
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickValue));
        builder.AddAttribute(12, ScopeAttribute);

        // Sequence numbers must stay the same for each source position across renders so the diff
        // can match frames. Each helper uses its base plus offsets 0 to 7 for editable or 0 to 5
        // for read-only, so the bases 13, 21, 27, 35, 41 and 49 give non-overlapping ranges 13 to
        // 20, 21 to 26, and so on, up to 49 to 54 before 55.
        if (ApiType.Equals("string"))
        {
            if (IsEditing)
            {
                // For "string" the binder writes to the parameter on every keystroke. Time and
                // IPv4 instead write to InputStringValue and reach the parameter only after
                // validation in OnClickSave.
                AddEditableTextInput(builder, 13, StringValue, value => StringValue = value);
            }
            else
            {
                AddReadOnlyTextInput(builder, 21, StringValue);
            }
        }
        else if (ApiType.Equals("time_of_day"))
        {
            if (IsEditing)
            {
                AddEditableTextInput(builder, 27, InputStringValue, value => InputStringValue = value!);
            }
            else
            {
                AddReadOnlyTextInput(builder, 35, TimeOfDayValue);
            }
        }
        else if (ApiType.Equals("ipv4"))
        {
            if (IsEditing)
            {
                AddEditableTextInput(builder, 41, InputStringValue, value => InputStringValue = value!);
            }
            else
            {
                AddReadOnlyTextInput(builder, 49, StringValue);
            }
        }
        else if (ApiType.Equals("boolean"))
        {
            if (IsEditing)
            {
                builder.OpenElement(55, "input");
                builder.AddAttribute(56, "type", "checkbox");
                builder.AddAttribute(57, "checked", BooleanValue);
                builder.AddAttribute(58, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnCheckedChanged));
                builder.AddAttribute(59, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                builder.AddAttribute(60, ScopeAttribute);
                builder.AddElementReferenceCapture(61, CaptureInputElement);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(62, "input");
                builder.AddAttribute(63, "type", "checkbox");
                builder.AddAttribute(64, "readonly");
                builder.AddAttribute(65, "checked", BooleanValue);
                builder.AddAttribute(66, ScopeAttribute);
                builder.CloseElement();
            }
        }
        else if (ApiType.Equals("enumeration") && LocalizedEnum is Dictionary<long, string> options)
        {
            if (IsEditing)
            {
                builder.OpenElement(67, "select");
                builder.AddAttribute(68, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSelectionChanged));
                builder.AddAttribute(69, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                builder.AddAttribute(70, ScopeAttribute);
                builder.AddElementReferenceCapture(71, CaptureInputElement);

                foreach (var kvp in options)
                {
                    // Compares double? with long, so a stored 2.0 selects key 2. A null
                    // NumericValue selects no option.
                    if (NumericValue == kvp.Key)
                    {
                        builder.OpenElement(72, "option");
                        builder.AddAttribute(73, "selected");
                        builder.AddAttribute(74, ScopeAttribute);
                        builder.AddContent(75, kvp.Value);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(76, "option");
                        builder.AddAttribute(77, ScopeAttribute);
                        builder.AddContent(78, kvp.Value);
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }
            else
            {
                foreach (var kvp in options)
                {
                    // If no key matches the current value, the cell stays empty.
                    if (NumericValue == kvp.Key)
                    {
                        builder.AddContent(79, kvp.Value);
                    }
                }
            }
        }
        else
        {
            if (IsEditing)
            {
                builder.OpenElement(80, "input");
                builder.AddAttribute(81, "class", "param-input-field");
                builder.AddAttribute(82, "type", "number");
                // Blazor omits attributes whose value is null, so a missing bound or step leaves
                // the browser input unconstrained, while OnClickSave still rejects the value.
                builder.AddAttribute(83, "min", Minimum);
                builder.AddAttribute(84, "max", Maximum);
                builder.AddAttribute(85, "step", Increment);
                builder.AddAttribute(86, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
                // Invariant culture keeps '.' as the decimal separator that number inputs use,
                // both when formatting here and when parsing in the binder.
                builder.AddAttribute(87, "value", BindConverter.FormatValue(NumericValue, CultureInfo.InvariantCulture));
                builder.AddAttribute(88, "oninput", EventCallback.Factory.CreateBinder(this, (double? value) => NumericValue = value, NumericValue, CultureInfo.InvariantCulture));
                // Tells the renderer that the binder updates "value", so the DOM value is kept in
                // sync with what the user typed.
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(89, ScopeAttribute);
                builder.AddElementReferenceCapture(90, CaptureInputElement);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(91, LocalizedParameter.LocalizedValue);
            }
        }

        builder.CloseElement();

        // Action icon cell
        builder.OpenElement(93, "td");
        builder.AddAttribute(94, "class", "param-icon");
        builder.AddAttribute(95, "style", "width: 10%");
        builder.AddAttribute(96, ScopeAttribute);

        // The icon cell has three states: save and cancel while editing, a spinner while the
        // update callback runs, and the edit icon otherwise.
        if (IsEditing)
        {
            builder.OpenElement(97, "img");
            builder.AddAttribute(98, "src", "icons/Check.svg");
            builder.AddAttribute(99, "class", "edit-icon");
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickSave));
            builder.AddAttribute(101, "title", "Apply value");
            builder.AddAttribute(102, ScopeAttribute);
            builder.CloseElement();

            builder.OpenElement(104, "img");
            builder.AddAttribute(105, "src", "icons/cancel_icon.svg");
            builder.AddAttribute(106, "class", "edit-icon");
            builder.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickCancel));
            builder.AddAttribute(108, "title", "Cancel");
            builder.AddAttribute(109, ScopeAttribute);
            builder.CloseElement();
        }
        else if (IsBusy)
        {
            builder.OpenComponent<SpinnerComponent>(110);
            builder.AddComponentParameter(111, "LoadingMessage", "");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(112, "img");
            builder.AddAttribute(113, "src", "icons/Edit.svg");
            builder.AddAttribute(114, "class", "edit-icon");
            builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnableEditMode));
            builder.AddAttribute(116, "title", "Edit value");
            builder.AddAttribute(117, ScopeAttribute);
            builder.CloseElement();
        }

        // Closes the icon cell and then the row opened at the top.
        builder.CloseElement();
        builder.CloseElement();
    }

    // Text input bound to a value while editing
    private void AddEditableTextInput(RenderTreeBuilder builder, int sequence, string? value, Action<string?> setValue)
    {
        builder.OpenElement(sequence, "input");
        builder.AddAttribute(sequence + 1, "class", "input-edit");
        builder.AddAttribute(sequence + 2, "type", "text");
        builder.AddAttribute(sequence + 3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(sequence + 4, "value", BindConverter.FormatValue(value));
        // The binder calls setValue with the text on each input event, so the caller decides where
        // the text goes.
        builder.AddAttribute(sequence + 5, "oninput", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(sequence + 6, ScopeAttribute);
        builder.AddElementReferenceCapture(sequence + 7, CaptureInputElement);
        builder.CloseElement();
    }

    // Read-only text input shown outside edit mode
    private static void AddReadOnlyTextInput(RenderTreeBuilder builder, int sequence, string? value)
    {
        builder.OpenElement(sequence, "input");
        builder.AddAttribute(sequence + 1, "class", "input-view");
        builder.AddAttribute(sequence + 2, "type", "text");
        builder.AddAttribute(sequence + 3, "value", value);
        builder.AddAttribute(sequence + 4, "readonly");
        builder.AddAttribute(sequence + 5, ScopeAttribute);
        builder.CloseElement();
    }

}

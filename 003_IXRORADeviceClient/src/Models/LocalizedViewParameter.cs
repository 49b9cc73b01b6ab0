using IXRORA.Common.Models;
using IXRORA.Storage.Options;
using System.Globalization;

namespace IXRORA.DeviceClient.Models;

/// <summary>
/// Contains localization data and an IXRORA device API parameter (view data model)
/// </summary>
public class LocalizedViewParameter
{
    /// <summary>
    /// Localized name of the parameter
    /// </summary>
    public required string LocalizedName { get; set; }

    /// <summary>
    /// View/pagekit data
    /// </summary>
    public required ViewParameter ViewParameter { get; set; }

    /// <summary>
    /// API parameter
    /// </summary>
    public required ApiParameter ApiParameter { get; set; }

    /// <summary>
    /// If <see cref="ApiParameter"/>.Value is an integer, localized parameter options are contained in here
    /// </summary>
    public LocalizedEnum? LocalizedEnum { get; set; }

    /// <summary>
    /// If <see cref="ApiParameter"/>.Value is string, localized parameter options are contained in here
    /// </summary>
    public LocalizedMapping? LocalizedMapping { get; set; }

    /// <summary>
    /// If <see cref="ApiParameter"/>.Value is range_map, localized range_map options are contained in here
    /// </summary>
    public LocalizedRange? RangeMapping { get; set; }

    /// <summary>
    /// Node API type (for additional data, casting and setting <see cref="ApiParameter"/>.Value)
    /// </summary>
    public string ApiType => ViewParameter.ApiType;

    /// <summary>
    /// Node API body (for additional data, casting and setting <see cref="ApiParameter"/>.Value)
    /// </summary>
    public string ApiBody => ViewParameter.ApiBody;

    /// <summary>
    /// API parameter's value
    /// </summary>
    public object? ApiValue { get => ApiParameter.Value; set => ApiParameter.Value = value; }

    /// <summary>
    /// As the view value might be transformed by <see cref="ValueFactor"/> and <see cref="ValueOffset"/>, this property returns this transformed value.
    /// Set <see cref="NumericValue"/> transforms the given value to an <see cref="ApiValue"/> (inverse Transformation) and stores the result in <see cref="ApiParameter"/>.Value
    /// </summary>
    public double? NumericValue
    {
        // Null passes through as null. Otherwise raw * ValueFactor + ValueOffset, e.g. raw 215,
        // factor 0.1, offset -10 gives 11.5.
        get => ApiValue != null ? Convert.ToDouble(ApiValue) * ValueFactor + ValueOffset : null;
        // Null stores 0d rather than clearing the value. Otherwise this inverts the getter: (11.5
        // - (-10)) / 0.1 = 215, stored as a double.
        set => ApiValue = value == null ? 0d : (value - ValueOffset) / ValueFactor;
    }

    /// <summary>
    /// This property transforms the <see cref="ApiParameter"/>.Value to a boolean
    /// </summary>
    public bool BooleanValue { get => (long)ApiValue! == 1; }

    /// <summary>
    /// This property transforms the <see cref="ApiParameter"/>.Value to a string
    /// </summary>
    public string StringValue { get => $"{ApiValue}"; set => ApiValue = value; }

    /// <summary>
    /// This property transforms the <see cref="ApiParameter"/>.Value to a string representing the time of day. Set in the hh:mm format
    /// </summary>
    public string TimeOfDayValue
    {
        get
        {
            // The hour is not padded and the minutes always get two digits, e.g. 485 gives "8:05".
            return $"{HourOfDay}:{MinuteOfDay:00}";
        }
        set
        {
            // Input that DateTime.TryParse rejects leaves ApiValue unchanged. Any date part is
            // ignored.
            if (DateTime.TryParse(value, out DateTime time))
            {
                // Stored as minutes since midnight, e.g. 08:05 gives 485.
                ApiValue = Convert.ToInt64(time.Hour * 60 + time.Minute);
            }
        }
    }

    /// <summary>
    /// This property transforms the <see cref="ApiParameter"/>.Value to a string representing the time. Set in the hh:mm:ss format
    /// </summary>
    public string TimeValue
    {
        get
        {
            // Reads through NumericValue, so factor and offset apply before the value is taken as
            // seconds.
            var seconds = Convert.ToInt64(NumericValue);

            // TimeSpan.Hours drops whole days, so 90000 s shows as 01:00:00.
            var t = TimeSpan.FromSeconds(seconds);

            // Going through DateTime pads each part to two digits, e.g. 3725 s becomes "1:2:5" and
            // then "01:02:05".
            return DateTime.Parse($"{t.Hours}:{t.Minutes}:{t.Seconds}").ToString("HH:mm:ss");
        }
        set
        {
            if (DateTime.TryParse(value, out DateTime time))
            {
                // Assigns through NumericValue, so the inverse factor and offset apply. 01:02:05
                // enters as 3725 before scaling.
                NumericValue = Convert.ToInt64(time.Hour * 3600 + time.Minute * 60 + time.Second);
            }
        }
    }

    /// <summary>
    /// This property transforms the <see cref="ApiParameter"/>.Value to a double containing hours
    /// </summary>
    public double HourOfDay
    {
        get
        {
            // Integer minutes divided by 60 and truncated, e.g. 485 gives 8.
            return Math.Truncate((Convert.ToInt32(ApiValue) / 60d));
        }
    }

    /// <summary>
    /// This property transforms the <see cref="ApiParameter"/>.Value to a integer containing minutes
    /// </summary>
    public int MinuteOfDay
    {
        get
        {
            // Remainder after whole hours, e.g. 485 gives 5.
            return Convert.ToInt32(ApiValue) % 60;
        }
    }

    /// <summary>
    /// If <see cref="ApiParameter"/>.Value is an integer, this property returns the localized value (calculated by <see cref="LocalizedEnum"/>), otherwise the raw value (<see cref="ApiParameter"/>.Value)
    /// </summary>
    public string LocalizedValue
    {
        get
        {
            // Order matters: option lists win over ApiType. Single throws if the value matches no
            // option or matches more than one.
            if (LocalizedEnum != null)
            {
                // The raw value is converted to Int64 before the key comparison.
                return LocalizedEnum.Single(kvp => kvp.Key.Equals(Convert.ToInt64(ApiParameter.Value))).Value;
            }
            else if (LocalizedMapping != null)
            {
                // Mapping keys are compared against the value's string form.
                return LocalizedMapping.Single(kvp => kvp.Key.Equals($"{ApiParameter.Value}")).Value;
            }
            else if (ApiType.Equals("time"))
            {
                return TimeValue;
            }
            else if (ApiType.Equals("time_of_day"))
            {
                return TimeOfDayValue;
            }
            else if (ApiType.Equals("ipv4"))
            {
                return StringValue;
            }
            else if (ApiType.Equals("numeric"))
            {
                var value = Convert.ToDouble(ApiParameter.Value) * ValueFactor + ValueOffset;

                // Element 3 of decimal.GetBits is the flags word, and index 2 of its bytes is the
                // scale, i.e. the count of decimal places. 21.5 gives 1.
                byte resultDecimalPlaces = BitConverter.GetBytes(decimal.GetBits((decimal)value)[3])[2];
                byte valueFactorDecimalPlaces = BitConverter.GetBytes(decimal.GetBits((decimal)ValueFactor)[3])[2];

                // The larger of the two counts is used, so a factor of 0.01 shows 20 as "20.00"
                // even when the result is whole.
                byte decimalPlaces = Math.Max(resultDecimalPlaces, valueFactorDecimalPlaces);

                if (decimalPlaces <= 0)
                {
                    // With no places, the fraction is truncated and printed in the current
                    // culture.
                    return $"{Math.Truncate(value)}";
                }

                // The invariant culture with the N format adds group separators, e.g. 1234.5 with
                // 1 place gives "1,234.5".
                return string.Format(CultureInfo.InvariantCulture, "{0:N" + decimalPlaces + "}", value);

            }
            else if (ApiType.Equals("range_map"))
            {
                // A range_map without RangeMapping falls through to the raw value.
                if (RangeMapping is not null)
                {
                    return RangeMapping.Text ?? string.Empty;
                }
            }

            // Fallback for every other type: the raw value as text, or empty for null.
            return $"{ApiParameter.Value}";
        }
    }

    /// <summary>
    /// Lowest value for Numeric data type
    /// </summary>
    public double? Minimum
    {
        // Bounds use the same factor and offset as NumericValue. They are null when the API gives
        // none.
        get => ApiParameter.Min != null ? ApiParameter.Min * ValueFactor + ValueOffset : null;
    }

    /// <summary>
    /// Increment value for Numeric data type
    /// </summary>
    public double? Increment
    {
        get => ApiParameter.Inc != null ? ApiParameter.Inc * ValueFactor : null;
    }

    /// <summary>
    /// Highest value for Numeric data type
    /// </summary>
    public double? Maximum
    {
        get => ApiParameter.Max != null ? ApiParameter.Max * ValueFactor + ValueOffset : null;
    }

    /// <summary>
    /// <see cref="NumericValue"/> = <see cref="ApiParameter"/>.Value * <see cref="ValueFactor"/>. Before setting <see cref="NumericValue"/>, <see cref="ValueFactor"/> is applied inverse
    /// </summary>
    public double ValueFactor => ViewParameter.ValueFactor;

    /// <summary>
    /// <see cref="NumericValue"/> = <see cref="ApiParameter"/>.Value + <see cref="ValueOffset"/>. Before setting <see cref="NumericValue"/>, <see cref="ValueOffset"/> is applied inverse
    /// </summary>
    public double ValueOffset => ViewParameter.ValueOffset;

    /// <summary>
    /// True for anything DateTime.TryParse accepts in the current culture, dates included.
    /// </summary>
    public static bool IsValidTime(string timeValue)
    {
        return DateTime.TryParse(timeValue, out _);
    }

    public static bool IsValidIPv4Address(string ipString)
    {
        if (string.IsNullOrWhiteSpace(ipString))
        {
            return false;
        }

        string[] splitValues = ipString.Split('.');
        // Exactly four dot-separated parts. "1.2.3" and "1.2.3.4.5" fail.
        if (splitValues.Length != 4)
        {
            return false;
        }

        // Each part must parse as a byte (0–255). byte.TryParse also accepts surrounding spaces
        // and leading zeros such as "010".
        return splitValues.All(r => byte.TryParse(r, out byte _));
    }
}

namespace IXRORA.BlazorApp.Models;

/// <summary>
/// A country code with its name in the current language; sorts by name.
/// </summary>
public record CountryWithCountryCode(string CountryCode, string CountryName) : IComparable<CountryWithCountryCode>
{
    public int CompareTo(CountryWithCountryCode? other) => string.Compare(CountryName, other?.CountryName, StringComparison.CurrentCulture);
}

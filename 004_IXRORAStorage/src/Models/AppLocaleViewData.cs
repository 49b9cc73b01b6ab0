/*
 * Holds the display data for one locale: a required language name and an optional country name.
 */
namespace IXRORA.Storage.Models;

public class AppLocaleViewData {
    public required string LanguageName { get; set; }
    public string? CountryName { get; set; }
}

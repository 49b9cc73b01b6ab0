using System.ComponentModel.DataAnnotations;

namespace IXRORA.BlazorApp.Models;

/// <summary>
/// The box serial the technician types or picks.
/// </summary>
public class BoxSerialUserInput
{
    [Required]
    [RegularExpression(@"^(P\d{6}-\d{6}-\d{3}|RS\d{10}|PS\d{10})$", ErrorMessage = "Serial number is not valid")]
    public string SerialNumber { get; set; } = string.Empty;
}

/*
 * JSON shape of the "companyrole" claim; only Role is read, and missing strings default to empty.
 */
namespace IXRORA.Authentication.Models;

public class CompanyRole
{
    public string CompanyId { get; set; } = string.Empty;
    public string CompanyName { get; set; } = string.Empty;
    public string RoleId { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public DateTime ValidFrom { get; set; }
}

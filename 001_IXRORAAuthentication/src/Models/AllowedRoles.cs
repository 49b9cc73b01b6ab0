/*
 * Role-name lists from configuration; AuthenticationService consults only Installer.
 */
namespace IXRORA.Authentication.Models;

public class AllowedRoles
{
    public List<string> Installer { get; set; } = [];

    public List<string> Global { get; set; } = [];
}

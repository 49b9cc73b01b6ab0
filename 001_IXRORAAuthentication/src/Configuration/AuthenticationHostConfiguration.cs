using Microsoft.Extensions.DependencyInjection;

namespace IXRORA.Authentication.Configuration;

/// <summary>
/// Holds no members.
/// </summary>
public class AuthenticationHostConfiguration
{
}

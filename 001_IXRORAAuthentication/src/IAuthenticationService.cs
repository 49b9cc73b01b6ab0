/*
 * Contract consumers use to sign in and out and to observe state: Initialize with the parent
 * window must complete before the sign-in and sign-out methods, and the two events report each
 * assignment to CurrentUser and AccessToken.
 */
using System.Security.Claims;
using Microsoft.Identity.Client;

namespace IXRORA.Authentication;

public interface IAuthenticationService
{
    public event Action<ClaimsPrincipal>? UserChanged;
    public event Action<string?>? AccessTokenChanged;

    public string CloudEnvironment { get; }
    string HostName { get; }
    public TimeSpan OfflineTimeRemaining { get; }
    public IEnumerable<string> AllowedRoles { get; }

    public Task<IAccount?> Initialize(object parentWindow);

    public Task SignInAsync(CancellationToken cancellationToken = default);
    public Task SignOutAsync();

    public ClaimsPrincipal CurrentUser { get; }
    public string? AccessToken { get; }
}

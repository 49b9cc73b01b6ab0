using System.Security.Claims;
using IXRORA.Authentication;
using Microsoft.AspNetCore.Components.Authorization;

namespace IXRORA.BlazorApp.Services;

/// <summary>
/// Hands the user signed in by the authentication service to AuthorizeView and the router, and
/// tells them at once when that user changes.
/// </summary>
public class ExternalAuthStateProvider : AuthenticationStateProvider
{
    private readonly IAuthenticationService _authenticationService;

    public ExternalAuthStateProvider(IAuthenticationService authenticationService)
    {
        _authenticationService = authenticationService;
        // Raised inside sign-in and sign-out, so the new state is out before their callers go on.
        _authenticationService.UserChanged += user => NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(user)));
    }

    public ClaimsPrincipal CurrentUser => _authenticationService.CurrentUser;

    public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(CurrentUser));
}

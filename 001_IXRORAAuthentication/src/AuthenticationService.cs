/*
 * Signs users in against an Azure AD B2C tenant through MSAL, either online or from a cached
 * account, and exposes the result as a role-checked ClaimsPrincipal plus an access token.
 * Initialize must run first: it builds the client application, attaches a file-backed token cache
 * and returns any cached account, and the other MSAL-based methods depend on that client.
 * SignInAsync tries the cloud path and falls back to the offline path, which accepts a cached
 * sign-in for seven days after its "iat" time. Both paths pass claims through CreateIdentity, so a
 * role outside the installer list is rejected, and setting CurrentUser or AccessToken raises the
 * matching change event.
 */
using System.Security.Claims;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using IXRORA.Authentication.Models;
using IXRORA.Common;

namespace IXRORA.Authentication;

public class AuthenticationService : IAuthenticationService
{
    private readonly ILogger<IAuthenticationService> _logger;
    private readonly string _cloudEnvironment;
    private readonly B2cConfig _b2cConfig;
    private readonly AllowedRoles _allowedRoles;
    /// <summary>
    /// Splits the configured scope string on single spaces, so "a b" yields the two scopes "a" and
    /// "b"; it is recomputed on each read.
    /// </summary>
    private IEnumerable<string> Scopes => _b2cConfig.Scopes.Split(' ');

    /// <summary>
    /// Null until Initialize runs; the methods that check it throw InvalidOperationException with
    /// the message below.
    /// </summary>
    private IPublicClientApplication? PublicClientApplication { get; set; }

    private const string PCANotInitializedExceptionMessage =
        "The PublicClientApplication needs to be initialized " +
        "before calling this method. Use InitializePublicClientAppAsync() to initialize.";
    private const string GUEST_ROLE = "guest";

    public event Action<ClaimsPrincipal>? UserChanged;

    public event Action<string?>? AccessTokenChanged;

    public string HostName { get; private set; }

    public string CloudEnvironment => _cloudEnvironment;

    /// <summary>
    /// Only the Installer list from configuration is used, both here and by CreateIdentity for the
    /// role check.
    /// </summary>
    public IEnumerable<string> AllowedRoles => _allowedRoles.Installer;

    public const string AUTHENTICATIONTYPE_ONLINE = "ONLINE";
    public const string AUTHENTICATIONTYPE_OFFLINE = "OFFLINE";

    private ClaimsPrincipal? _currentUser;
    public ClaimsPrincipal CurrentUser
    {
        // Never returns null: before anyone signs in, callers get an empty principal with no
        // identities.
        get => _currentUser ?? new ClaimsPrincipal();
        set
        {
            _currentUser = value;
            // Every assignment raises UserChanged, even when the same principal is set again.
            UserChanged?.Invoke(_currentUser);
        }
    }

    private string? _accessToken;
    /// <summary>
    /// Token to call the API with
    /// </summary>
    public string? AccessToken
    {
        get => _accessToken;
        set
        {
            _accessToken = value;
            // Every assignment raises AccessTokenChanged, including the null assigned by
            // SignOutAsync.
            AccessTokenChanged?.Invoke(_accessToken);
        }
    }

    private object? _parentWindow;

    public AuthenticationService(ILogger<IAuthenticationService> logger, string cloudEnvironment, B2cConfig b2cConfig, AllowedRoles allowedRoles)
    {
        _logger = logger;
        _cloudEnvironment = cloudEnvironment;
        _b2cConfig = b2cConfig;
        _allowedRoles = allowedRoles;

        // Only the host part of the configured Instance URI is kept; a value that is not an
        // absolute URI makes Uri throw here, at construction.
        HostName = new Uri(_b2cConfig.Instance).Host;
    }

    public TimeSpan OfflineTimeRemaining => GetRemainingOfflineTime(CurrentUser);

    public async Task<IAccount?> Initialize(object parentWindow)
    {
        _parentWindow = parentWindow;
        // The authority is built as Instance/tfp/Domain/SignUpSignInPolicyid, and the redirect
        // goes to the localhost loopback address.
        PublicClientApplication = PublicClientApplicationBuilder.Create(_b2cConfig.ClientId)
            .WithB2CAuthority($"{_b2cConfig.Instance}/tfp/{_b2cConfig.Domain}/{_b2cConfig.SignUpSignInPolicyid}")
            .WithRedirectUri("http://localhost")
            .Build();

        // The cache must be registered before the lookup below, otherwise previously persisted
        // accounts would not be visible to it.
        await AttachTokenCache();

        return await FetchSignedInUserFromCache();
    }

    /// <summary>
    /// Signs in a user
    /// </summary>
    public async Task SignInAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            await SignInWithCloudAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (MsalUiRequiredException ex)
        {
            // A UI-required failure whose message starts with this B2C error prefix is reported as
            // a password change; any other UI-required failure keeps its own message. Both become
            // UnauthorizedAccessException and skip the offline fallback.
            if (ex.Message.StartsWith("AADB2C90129"))
            {
                throw new UnauthorizedAccessException("You need to reauthenticate, because your password changed.");
            }

            throw new UnauthorizedAccessException(ex.Message);
        }
        catch (Exception ex)
        {
            // Any other failure, such as no network, tries the cached account instead and throws
            // only if that also fails. With no account cached, the failure's own message is thrown.
            if (await FetchSignedInUserFromCache() is null)
                throw new UnauthorizedAccessException(ex.Message, ex);

            // The general catch also receives an UnauthorizedAccessException from CreateIdentity,
            // so a rejected role with a cached account is retried offline, where the same role
            // check applies again.
            await SignInWithoutCloudAsync();
        }
    }

    public async Task SignInWithCloudAsync(CancellationToken cancellationToken)
    {
        // A cached account lets the token be refreshed without UI; with none, the user is prompted
        // in a window owned by the one passed to Initialize.
        IAccount? existingUser = await FetchSignedInUserFromCache();
        AuthenticationResult authResult;
        if (existingUser != null)
        {
            _logger.LogInformation("Refreshing token...");
            authResult = await PublicClientApplication!
                .AcquireTokenSilent(Scopes, existingUser)
                .ExecuteAsync(cancellationToken);
        }
        else
        {
            // Acquire the Authentication Result interactively (i.e. when the user needs to enter credentials)
            _logger.LogInformation("Waiting for user to log in...");
            authResult = await PublicClientApplication!
                .AcquireTokenInteractive(Scopes).WithParentActivityOrWindow(_parentWindow)
                .ExecuteAsync(cancellationToken);
        }

        // CreateIdentity runs before either property is set, so a rejected role leaves CurrentUser
        // and AccessToken unchanged; when it passes, AccessTokenChanged fires before UserChanged.
        ClaimsIdentity identity = CreateIdentity(authResult.ClaimsPrincipal, AUTHENTICATIONTYPE_ONLINE);
        AccessToken = authResult.AccessToken;
        CurrentUser = new ClaimsPrincipal(identity);
    }

    /// <summary>
    /// Counts seven days from the numeric "iat" claim, read as Unix seconds. For a token issued 2
    /// days ago the result is 5 days; after 9 days it is -2 days. A missing or non-numeric claim
    /// gives zero, which the offline check treats as expired.
    /// </summary>
    public static TimeSpan GetRemainingOfflineTime(ClaimsPrincipal claimsPrincipal)
    {
        var iatClaim = claimsPrincipal.Claims.FirstOrDefault(c => c.Type.Equals("iat"));
        var iatValue = iatClaim?.Value;

        if (iatValue is not null && long.TryParse(iatValue, out var iatSeconds))
        {
            var iatDateTime = DateTimeOffset.FromUnixTimeSeconds(iatSeconds).UtcDateTime;
            var timePassedSinceLogin = DateTime.UtcNow.Subtract(iatDateTime);
            var elapsedTime = TimeSpan.FromDays(7);
            return elapsedTime - timePassedSinceLogin;
        }
        return new TimeSpan();
    }

    public async Task SignInWithoutCloudAsync()
    {
        // Offline sign-in needs the one cached account; no access token is set here, so
        // AccessToken keeps whatever value it had.
        IAccount? existingUser = await FetchSignedInUserFromCache();

        if (existingUser is null)
        {
            throw new UnauthorizedAccessException("No existing user found. Login when online.");
        }

        TenantProfile? profile = existingUser.GetTenantProfiles().FirstOrDefault();

        if (profile is not null)
        {
            _logger.LogInformation("Attempting to authenticate offline");

            TimeSpan remainingTime = GetRemainingOfflineTime(profile.ClaimsPrincipal);

            // Any positive remaining time passes, since TotalDays is fractional; zero or negative
            // removes the cached account through SignOutAsync before throwing, so the next attempt
            // must go online.
            if (remainingTime.TotalDays > 0)
            {
                ClaimsIdentity identity = CreateIdentity(profile.ClaimsPrincipal, AUTHENTICATIONTYPE_OFFLINE);
                CurrentUser = new ClaimsPrincipal(identity);
            }
            else
            {
                await SignOutAsync();
                throw new UnauthorizedAccessException("Login Expired. Please login online.");
            }
        }
    }

    /// <summary>
    /// Signs out the currently signed in user
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task SignOutAsync()
    {
        _logger.LogInformation("Signing out...");

        if (PublicClientApplication == null)
        {
            throw new InvalidOperationException(PCANotInitializedExceptionMessage);
        }

        IAccount? user = await FetchSignedInUserFromCache();
        await PublicClientApplication.RemoveAsync(user);

        // Both change events fire: UserChanged with an empty principal, then AccessTokenChanged
        // with null.
        CurrentUser = new ClaimsPrincipal();
        AccessToken = null;
    }

    private async Task<IEnumerable<IAccount>?> AttachTokenCache()
    {
        if (PublicClientApplication == null)
        {
            throw new InvalidOperationException(PCANotInitializedExceptionMessage);
        }

        // Stores the MSAL cache in the file named by CacheFileName under the application data
        // directory; on Linux the file is written without keyring protection.
        StorageCreationProperties storageProperties =
            new StorageCreationPropertiesBuilder(_b2cConfig.CacheFileName, GlobalConstants.AppDataDirectory)
                .WithLinuxUnprotectedFile()
                .Build();

        MsalCacheHelper msalCacheHelper = await MsalCacheHelper.CreateAsync(storageProperties);
        msalCacheHelper.RegisterCache(PublicClientApplication.UserTokenCache);

        return await PublicClientApplication.GetAccountsAsync();
    }

    /// <summary>
    /// Fetches a user from the msal cache
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public async Task<IAccount?> FetchSignedInUserFromCache()
    {
        if (PublicClientApplication == null)
        {
            throw new InvalidOperationException(PCANotInitializedExceptionMessage);
        }

        var accounts = await PublicClientApplication.GetAccountsAsync();

        if (accounts.Count() > 1)
        {
            // Sign out all users, when there are multiple present, because we only support one account at a time
            foreach (var acc in accounts)
            {
                await PublicClientApplication.RemoveAsync(acc);
            }

            return null;
        }

        // Reached with zero or one account, giving null or that account.
        return accounts.SingleOrDefault();
    }

    /// <summary>
    /// Reads the "companyrole" claim as JSON into CompanyRole and returns its Role. A missing claim
    /// or a JSON null gives "guest", but a JSON object without Role gives the empty string because
    /// of the property's default; malformed JSON makes the deserializer throw.
    /// </summary>
    private static string ParseCompanyRole(IEnumerable<Claim> claims)
    {
        Claim? companyRoleClaim = claims.FirstOrDefault(c => c.Type == "companyrole");
        if (companyRoleClaim is not null)
        {
            var companyRole = JsonSerializer.Deserialize<CompanyRole>(companyRoleClaim.Value);
            return companyRole?.Role ?? GUEST_ROLE;
        }
        return GUEST_ROLE;
    }

    /// <summary>
    /// Creates a ClaimIdentity with the role claim and check if the role is valid for this app
    /// </summary>
    /// <exception cref="UnauthorizedAccessException"></exception>
    private ClaimsIdentity CreateIdentity(ClaimsPrincipal claimsPrincipal, string authenticationType)
    {
        // The role comparison is exact and case-sensitive, using the default string equality of
        // Contains; even "guest" passes only if it is listed among the installer roles.
        string role = ParseCompanyRole(claimsPrincipal.Claims);

        if (!AllowedRoles.Contains(role))
        {
            throw new UnauthorizedAccessException("No valid company role found. Allowed company roles: " + string.Join(',', AllowedRoles));
        }

        IEnumerable<Claim> claims = claimsPrincipal.Claims.Append(new Claim("role", role));
        _logger.LogInformation("Creating identity with role '{role}'", role);

        // Naming "name" and "role" as the claim types makes Identity.Name and IsInRole read the
        // original name claim and the appended role claim.
        return new ClaimsIdentity(claims, authenticationType, nameType: "name", roleType: "role");
    }
}

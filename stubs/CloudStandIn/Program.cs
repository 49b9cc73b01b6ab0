// Stands in for the cloud hosts that are not here: the Azure AD B2C sign-in (authorize and token
// endpoints of a B2C policy, one user) and the installer API behind APIM (projects, devices,
// reports, uploads, product config), kept in memory. Served on https with the development
// certificate. Settings (appsettings.json, env StandIn__Role, or --StandIn:Role=...):
// StandIn:Role (the user's company role), StandIn:ExpiresIn (token lifetime, seconds),
// StandIn:IssuedDaysAgo (age of the issued tokens, days).
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var settings = app.Configuration.GetSection("StandIn");
var log = app.Logger;

var projects = new ConcurrentDictionary<string, JsonNode>();
var devices = new ConcurrentDictionary<string, string>(); // box serial -> project id

app.Use(async (context, next) =>
{
    await next();
    log.LogInformation("{method} {path}{query} -> {status}", context.Request.Method, context.Request.Path, context.Request.QueryString, context.Response.StatusCode);
});

// B2C sign-in: the authorize page signs the one user in at once and sends the code back to the
// redirect URI in a self-posting form (MSAL asks for response_mode=form_post).
app.MapGet("/tfp/{domain}/{policy}/oauth2/v2.0/authorize", (string redirect_uri, string? state) =>
    Results.Content($"""
        <html><body onload="document.forms[0].submit()">
        <form method="post" action="{WebUtility.HtmlEncode(redirect_uri)}">
        <input type="hidden" name="code" value="{Guid.NewGuid():N}"/>
        <input type="hidden" name="state" value="{WebUtility.HtmlEncode(state)}"/>
        </form></body></html>
        """, "text/html"));

app.MapPost("/tfp/{domain}/{policy}/oauth2/v2.0/token", async (string policy, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "authorization_code" && form["grant_type"] != "refresh_token")
        return Results.BadRequest(new { error = "unsupported_grant_type" });

    const string userId = "5f0c7c1e-2b4d-4c59-9a39-1d6f6c0b7a11";
    const string tenantId = "00000000-0000-0000-0000-0000000000d1";
    var expiresIn = settings.GetValue("ExpiresIn", 3600);
    var issued = DateTimeOffset.UtcNow.AddDays(-settings.GetValue("IssuedDaysAgo", 0.0));
    var companyRole = JsonSerializer.Serialize(new
    {
        CompanyId = "1001", CompanyName = "Stand-in Installers", RoleId = "1",
        Role = settings["Role"] ?? "Installer", ValidFrom = issued.UtcDateTime
    });
    var idToken = Jwt(new Dictionary<string, object>
    {
        ["iss"] = $"{request.Scheme}://{request.Host}/{tenantId}/v2.0/",
        ["aud"] = form["client_id"].ToString(),
        ["sub"] = userId, ["oid"] = userId, ["tid"] = tenantId, ["tfp"] = policy,
        ["name"] = "Sam Stand-in", ["given_name"] = "Sam", ["family_name"] = "Stand-in",
        ["email"] = "sam.standin@example.com", ["companyrole"] = companyRole,
        ["iat"] = issued.ToUnixTimeSeconds(), ["nbf"] = issued.ToUnixTimeSeconds(),
        ["exp"] = issued.AddSeconds(expiresIn).ToUnixTimeSeconds()
    });
    var clientInfo = Base64Url(JsonSerializer.Serialize(new { uid = $"{userId}-{policy.ToLowerInvariant()}", utid = tenantId }));

    return Results.Json(new Dictionary<string, object>
    {
        ["token_type"] = "Bearer",
        ["access_token"] = idToken,
        ["refresh_token"] = Guid.NewGuid().ToString("N"),
        ["expires_in"] = expiresIn,
        ["scope"] = form["scope"].ToString(),
        ["client_info"] = clientInfo,
        ["id_token"] = idToken
    });
});

// Installer API: APIM wants the subscription key, the API a bearer token (health excepted).
var api = app.MapGroup("/{apiPath}/api/v1").AddEndpointFilter(async (context, next) =>
{
    var request = context.HttpContext.Request;
    var bearer = request.Headers.Authorization.ToString();
    if (string.IsNullOrEmpty(request.Headers["Ocp-Apim-Subscription-Key"])
        || (!request.Path.Value!.EndsWith("/health") && (!bearer.StartsWith("Bearer ") || bearer.Length <= 7)))
        return Results.Unauthorized();
    return await next(context);
});

api.MapGet("/health", () => Results.Json(new { status = "Healthy" }));

api.MapGet("/projects", (string ducoboxSerialNumber) =>
    devices.TryGetValue(ducoboxSerialNumber, out var id) && projects.TryGetValue(id, out var project)
        ? Results.Json(project) : Results.NotFound());

api.MapPut("/projects", async (HttpRequest request) =>
{
    var project = await JsonNode.ParseAsync(request.Body);
    var id = project?["id"]?.ToString();
    if (string.IsNullOrEmpty(id)) return Results.BadRequest();
    projects[id] = project!;
    return Results.Json(project);
});

api.MapPut("/projects/{id}/devices/{deviceId}", async (string id, string deviceId, HttpRequest request) =>
{
    if (!projects.ContainsKey(id)) return Results.NotFound();
    var device = await JsonNode.ParseAsync(request.Body);
    devices[device?["serialnumber"]?.ToString() ?? ""] = id;
    return Results.Json(device);
});

api.MapPost("/projects/{id}/interventionReport", async (string id, HttpRequest request) =>
    projects.ContainsKey(id) ? Results.Json(await JsonNode.ParseAsync(request.Body)) : Results.NotFound());

api.MapPost("/projects/{id}/uploadData", (string id, string installationId, string mediaType, string fileName) =>
    projects.ContainsKey(id) ? Results.Ok() : Results.NotFound());

api.MapGet("/application/productConfig", () =>
    Results.File(Path.Combine(AppContext.BaseDirectory, "ProductConfig.json"), "application/json"));

app.Run();

static string Base64Url(string text) =>
    Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

// An unsigned JWT: MSAL reads the id token's claims without checking a signature.
static string Jwt(Dictionary<string, object> claims) =>
    $"{Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}")}.{Base64Url(JsonSerializer.Serialize(claims))}.";

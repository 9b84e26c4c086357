// Stands in for the missing MelbeVio server: the sign-in (client settings, OpenID Connect provider, login form).
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.IdentityModel.Tokens;
using OpenIddict.Abstractions;
using OpenIddict.Server;
using OpenIddict.Server.AspNetCore;
using OpenIddict.Validation.AspNetCore;
using static OpenIddict.Abstractions.OpenIddictConstants;
using static OpenIddict.Server.OpenIddictServerEvents;

namespace MelbeVio.Server;

public static class SignIn
{
    public const string ClientId = "MelbeVio.Client";
    public const string ApiScope = "MelbeVio.ServerAPI";

    private const string Cookie = CookieAuthenticationDefaults.AuthenticationScheme;
    private const string Server = OpenIddictServerAspNetCoreDefaults.AuthenticationScheme;

    public static IServiceCollection AddSignIn(this IServiceCollection services)
    {
        // The API authenticates bearer tokens by default; the login form and the authorize endpoint use the cookie.
        services.AddAuthentication(OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme)
            .AddCookie(Cookie, options => options.LoginPath = "/account/login");

        services.AddOpenIddict()
            .AddServer(options =>
            {
                options.SetAuthorizationEndpointUris("connect/authorize")
                    .SetTokenEndpointUris("connect/token")
                    .SetUserInfoEndpointUris("connect/userinfo")
                    .SetEndSessionEndpointUris("connect/endsession");
                options.AllowAuthorizationCodeFlow().RequireProofKeyForCodeExchange();
                options.RegisterScopes(Scopes.OpenId, Scopes.Profile, ApiScope);
                options.AddEphemeralEncryptionKey().AddEphemeralSigningKey();

                // No application or token store: the one public client is checked here.
                options.EnableDegradedMode();
                options.AddEventHandler<ValidateAuthorizationRequestContext>(handler => handler.UseInlineHandler(context =>
                {
                    if (context.ClientId != ClientId)
                    {
                        context.Reject(Errors.InvalidClient, "Unknown client.");
                    }
                    else if (!IsOwnUri(context, context.RedirectUri))
                    {
                        context.Reject(Errors.InvalidRequest, "Unknown redirect_uri.");
                    }
                    return default;
                }));
                options.AddEventHandler<ValidateTokenRequestContext>(handler => handler.UseInlineHandler(context =>
                {
                    if (context.Request.ClientId != ClientId)
                    {
                        context.Reject(Errors.InvalidClient, "Unknown client.");
                    }
                    return default;
                }));
                options.AddEventHandler<ValidateEndSessionRequestContext>(handler => handler.UseInlineHandler(context =>
                {
                    if (!string.IsNullOrEmpty(context.PostLogoutRedirectUri) && !IsOwnUri(context, context.PostLogoutRedirectUri))
                    {
                        context.Reject(Errors.InvalidRequest, "Unknown post_logout_redirect_uri.");
                    }
                    return default;
                }));

                options.UseAspNetCore()
                    .EnableAuthorizationEndpointPassthrough()
                    .EnableTokenEndpointPassthrough()
                    .EnableUserInfoEndpointPassthrough()
                    .EnableEndSessionEndpointPassthrough()
                    .DisableTransportSecurityRequirement();
            })
            .AddValidation(options =>
            {
                options.UseLocalServer();
                options.UseAspNetCore();
            });

        return services;
    }

    public static void MapSignIn(this WebApplication app)
    {
        // The settings AddApiAuthorization reads.
        app.MapGet("_configuration/{clientId}", (string clientId, HttpRequest request) =>
        {
            if (clientId != ClientId)
            {
                return Results.NotFound();
            }
            var origin = $"{request.Scheme}://{request.Host}{request.PathBase}";
            return Results.Json(new Dictionary<string, string>
            {
                ["authority"] = origin,
                ["client_id"] = ClientId,
                ["redirect_uri"] = $"{origin}/authentication/login-callback",
                ["post_logout_redirect_uri"] = $"{origin}/authentication/logout-callback",
                ["response_type"] = "code",
                ["scope"] = $"{ApiScope} openid profile"
            });
        });

        app.MapGet("account/login", (HttpRequest request) => LoginPage(request.Query["ReturnUrl"], "", null));
        app.MapPost("account/login", async (HttpContext context, DataStore store) =>
        {
            var form = await context.Request.ReadFormAsync();
            string? userName = form["userName"], password = form["password"], returnUrl = form["returnUrl"];
            var account = store.FindAccount(userName);
            var error = account == null ? "Unknown user name."
                : account.User.IsLockedOut ? "This account is locked."
                : string.IsNullOrEmpty(account.Password) || account.Password != password ? "Wrong password."
                : null;
            if (account == null || error != null)
            {
                return LoginPage(returnUrl, userName, error);
            }

            var identity = new ClaimsIdentity(Cookie, Claims.Name, Claims.Role);
            identity.AddClaim(new Claim(Claims.Subject, account.Id));
            identity.AddClaim(new Claim(Claims.Name, account.UserName));
            await context.SignInAsync(Cookie, new ClaimsPrincipal(identity));
            return Results.Redirect(IsLocalUrl(returnUrl) ? returnUrl! : "/");
        });

        app.MapMethods("connect/authorize", ["GET", "POST"], async (HttpContext context, DataStore store) =>
        {
            var request = context.GetOpenIddictServerRequest()!;
            var result = await context.AuthenticateAsync(Cookie);
            var account = result.Succeeded ? store.FindAccountById(result.Principal.FindFirstValue(Claims.Subject)) : null;
            if (account == null || account.User.IsLockedOut)
            {
                if (request.HasPromptValue(PromptValues.None))
                {
                    return Results.Forbid(Error(Errors.LoginRequired, "The user is not signed in."), [Server]);
                }
                await context.SignOutAsync(Cookie);
                var parameters = context.Request.HasFormContentType ? QueryString.Create(context.Request.Form) : context.Request.QueryString;
                return Results.Challenge(new AuthenticationProperties { RedirectUri = context.Request.PathBase + context.Request.Path + parameters }, [Cookie]);
            }
            return Results.SignIn(CreatePrincipal(account, request.GetScopes()), authenticationScheme: Server);
        });

        app.MapPost("connect/token", async (HttpContext context, DataStore store) =>
        {
            var request = context.GetOpenIddictServerRequest()!;
            if (!request.IsAuthorizationCodeGrantType())
            {
                return Results.Forbid(Error(Errors.UnsupportedGrantType, "Only the authorization code flow is supported."), [Server]);
            }
            // The code's principal is rebuilt from the store, so a locked or deleted user gets no token.
            var result = await context.AuthenticateAsync(Server);
            var account = store.FindAccountById(result.Principal?.GetClaim(Claims.Subject));
            if (account == null || account.User.IsLockedOut)
            {
                return Results.Forbid(Error(Errors.InvalidGrant, "The user can no longer sign in."), [Server]);
            }
            return Results.SignIn(CreatePrincipal(account, result.Principal!.GetScopes()), authenticationScheme: Server);
        });

        app.MapMethods("connect/userinfo", ["GET", "POST"], async (HttpContext context, DataStore store) =>
        {
            var result = await context.AuthenticateAsync(Server);
            var account = result.Succeeded ? store.FindAccountById(result.Principal.GetClaim(Claims.Subject)) : null;
            if (account == null)
            {
                return Results.Challenge(Error(Errors.InvalidToken, "Unknown user."), [Server]);
            }
            var claims = new Dictionary<string, object>();
            // One value as a string, several as an array, as in the tokens.
            foreach (var group in CreateClaims(account).GroupBy(x => x.Type))
            {
                claims[group.Key] = group.Count() == 1 ? group.First().Value : group.Select(x => x.Value).ToArray();
            }
            return Results.Json(claims);
        });

        app.MapMethods("connect/endsession", ["GET", "POST"], async (HttpContext context) =>
        {
            await context.SignOutAsync(Cookie);
            // OpenIddict sends the browser on to the validated post_logout_redirect_uri.
            return Results.SignOut(new AuthenticationProperties { RedirectUri = "/" }, [Server]);
        });
    }

    private static ClaimsPrincipal CreatePrincipal(Account account, IEnumerable<string> scopes)
    {
        var identity = new ClaimsIdentity(CreateClaims(account), TokenValidationParameters.DefaultAuthenticationType, Claims.Name, Claims.Role);
        identity.SetScopes(scopes);
        identity.SetDestinations(_ => [Destinations.AccessToken, Destinations.IdentityToken]);
        return new ClaimsPrincipal(identity);
    }

    // The claims the client reads: sub, name, given_name, family_name, email, image, one role claim per role, alpha/beta flags.
    private static List<Claim> CreateClaims(Account account)
    {
        var user = account.User;
        var claims = new List<Claim>
        {
            new(Claims.Subject, user.Id),
            new(Claims.Name, account.UserName),
            new(Claims.GivenName, user.FirstName ?? ""),
            new(Claims.FamilyName, user.LastName ?? ""),
            new(Claims.Email, user.Email ?? "")
        };
        if (!string.IsNullOrEmpty(user.Avatar))
        {
            claims.Add(new Claim("image", user.Avatar));
        }
        claims.AddRange(user.Roles.Select(role => new Claim(Claims.Role, role)));
        if (account.Alpha)
        {
            claims.Add(new Claim("alpha", "true"));
        }
        if (account.Beta)
        {
            claims.Add(new Claim("beta", "true"));
        }
        return claims;
    }

    private static AuthenticationProperties Error(string error, string description)
    {
        return new AuthenticationProperties(new Dictionary<string, string?>
        {
            [OpenIddictServerAspNetCoreConstants.Properties.Error] = error,
            [OpenIddictServerAspNetCoreConstants.Properties.ErrorDescription] = description
        });
    }

    private static bool IsOwnUri(OpenIddictServerEvents.BaseContext context, string? uri)
    {
        return uri != null && context.BaseUri != null && uri.StartsWith(context.BaseUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsLocalUrl(string? url)
    {
        return !string.IsNullOrEmpty(url) && url.StartsWith('/') && !url.StartsWith("//") && !url.StartsWith("/\\");
    }

    private static IResult LoginPage(string? returnUrl, string? userName, string? error)
    {
        var message = error == null ? "" : $"<p style=\"color:#b00\">{WebUtility.HtmlEncode(error)}</p>";
        var html = $"""
            <!DOCTYPE html>
            <html>
            <head><meta charset="utf-8"><meta name="viewport" content="width=device-width, initial-scale=1"><title>Sign in</title></head>
            <body style="font-family:sans-serif;max-width:20em;margin:3em auto">
            <h1>Sign in</h1>
            {message}
            <form method="post" action="/account/login">
            <input type="hidden" name="returnUrl" value="{WebUtility.HtmlEncode(returnUrl)}">
            <p><label>User name<br><input name="userName" value="{WebUtility.HtmlEncode(userName)}" autofocus required></label></p>
            <p><label>Password<br><input name="password" type="password" required></label></p>
            <p><button type="submit">Sign in</button></p>
            </form>
            </body>
            </html>
            """;
        return Results.Content(html, "text/html; charset=utf-8");
    }
}

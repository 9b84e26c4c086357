using System.Collections.Concurrent;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Blazored.LocalStorage;
using Blazor.Geolocation.WebAssembly;
using AngleSharp.Dom;
using Bunit;
using CurrieTechnologies.Razor.Vibration;
using MelbeVio.Client;
using MelbeVio.Client.Infrastructure;
using MelbeVio.Client.Services;
using MelbeVio.Server;
using MelbeVio.Shared.Security;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Syncfusion.Blazor;

namespace MelbeVio.Tests;

/// <summary>
/// A bUnit context with the client's services as Program.cs registers them, its HttpClient talking to the
/// server stand-in in process. One server serves every test; each test has its own freshly seeded DataStore.
/// The access token is "userName@test": the server's test scheme turns it into that account's claims (the page
/// gets the same claims) and hands the endpoints that test's store.
/// </summary>
public abstract class AppTest : BunitContext
{
    private static readonly Lazy<Factory> Server = new(() =>
    {
        var factory = new Factory();
        // The first request builds every endpoint; done once here rather than inside a test's wait.
        factory.CreateClient().GetAsync("api").GetAwaiter().GetResult();
        return factory;
    });
    private static readonly ConcurrentDictionary<string, Session> Sessions = new();

    private readonly string _key = Guid.NewGuid().ToString("N");
    private readonly Session _session;

    static AppTest()
    {
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
    }

    protected AppTest()
    {
        _session = Sessions[_key] = new Session(ActivatorUtilities.CreateInstance<DataStore>(Server.Value.Services));
    }

    protected DataStore Store => _session.Store;

    /// <summary>"METHOD path?query" of each request the server received.</summary>
    protected IReadOnlyCollection<string> Requests => _session.Requests;

    /// <summary>Files handed to JS downloadFileFromStream, by file name.</summary>
    protected Dictionary<string, byte[]> Downloads { get; } = new();

    protected Account User { get; private set; } = null!;

    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>Signs the seeded user in (null: nobody) and registers the services as Program.cs does.</summary>
    protected void SignIn(string? userName)
    {
        User = Store.FindAccount(userName)!;
        JSInterop.Mode = JSRuntimeMode.Loose;
        JSInterop.SetupVoid("downloadFileFromStream", call =>
        {
            using var file = new MemoryStream();
            ((DotNetStreamReference)call.Arguments[1]!).Stream.CopyTo(file);
            Downloads[(string)call.Arguments[0]!] = file.ToArray();
            return true;
        }).SetVoidResult();
        Services.AddCascadingAuthenticationState();
        Services.AddSingleton<AuthenticationStateProvider>(new UserState(User == null ? new ClaimsPrincipal(new ClaimsIdentity()) : Principal(User, "Test")));
        Services.AddSingleton<IAccessTokenProvider>(new Token($"{userName}@{_key}"));
        Services.AddTransient<BaseAddressAuthorizationMessageHandler>();
        Services.AddHttpClient("MelbeVio.ServerAPI", client => client.BaseAddress = new Uri("http://localhost/"))
            .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>()
            .AddPolicyHandler((sp, _) => HttpClientPolicies.GetRetryPolicy(sp, 3))
            .ConfigurePrimaryHttpMessageHandler(() => Server.Value.Server.CreateHandler());
        Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("MelbeVio.ServerAPI"));
        // bUnit's placeholders step aside, so the real policies and handlers decide.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.AddAuthorizationCore(options => options.AddApplicationPolicies());
        Services.AddSingleton<AppState>();
        Services.AddSingleton<AppVersionInfo>();
        Services.AddSingleton<ToastService>();
        Services.AddScoped<WebPushService>();
        Services.AddSingleton<IAuthorizationHandler, IsBetaAuthorizationHandler>();
        Services.AddSingleton<IAuthorizationHandler, IsAlphaAuthorizationHandler>();
        Services.AddSingleton<IAuthorizationHandler, MultipleUserNamesHandler>();
        Services.AddBlazoredLocalStorageAsSingleton();
        Services.AddGeolocationServices();
        Services.AddVibration();
        Services.AddSyncfusionBlazor();
    }

    /// <summary>Renders the page below a part of the frame: the app header (whose actions it registers) or the toast.</summary>
    protected IRenderedComponent<IComponent> RenderBelow<TFrame, T>(params (string Name, object Value)[] parameters) where TFrame : IComponent where T : IComponent
    {
        return Render(builder =>
        {
            builder.OpenComponent<TFrame>(0);
            builder.CloseComponent();
            builder.OpenComponent<T>(1);
            foreach (var (name, value) in parameters)
            {
                builder.AddComponentParameter(2, name, value);
            }
            builder.CloseComponent();
        });
    }

    /// <summary>The toasts shown from now on.</summary>
    protected List<string> Toasts()
    {
        var toasts = new List<string>();
        Services.GetRequiredService<ToastService>().OnShow += toasts.Add;
        return toasts;
    }

    /// <summary>Asserts that the modal whose text contains <paramref name="text"/> was opened (JS modalShow with its id).</summary>
    protected void AssertOpened<T>(IRenderedComponent<T> cut, string text) where T : IComponent
    {
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".modal").Single(x => x.TextContent.Contains(text)).Id,
            JSInterop.Invocations["modalShow"].Select(x => x.Arguments[0])));
    }

    /// <summary>Polls the assertion until it holds (the server answers on other threads).</summary>
    protected static void Eventually(Action assert)
    {
        var end = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            try
            {
                assert();
                return;
            }
            catch (Exception) when (DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
        }
    }

    protected T Read<T>(Func<DataStore, T> read) => Store.Read(() => read(Store));

    /// <summary>The claims stubs/Server/SignIn.cs puts in the tokens.</summary>
    internal static ClaimsPrincipal Principal(Account account, string scheme)
    {
        var user = account.User;
        var claims = new List<Claim>
        {
            new("sub", user.Id), new("name", account.UserName), new("given_name", user.FirstName ?? ""),
            new("family_name", user.LastName ?? ""), new("email", user.Email ?? "")
        };
        if (!string.IsNullOrEmpty(user.Avatar))
        {
            claims.Add(new Claim("image", user.Avatar));
        }
        claims.AddRange(user.Roles.Select(role => new Claim("role", role)));
        if (account.Alpha)
        {
            claims.Add(new Claim("alpha", "true"));
        }
        if (account.Beta)
        {
            claims.Add(new Claim("beta", "true"));
        }
        return new ClaimsPrincipal(new ClaimsIdentity(claims, scheme, "name", "role"));
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        Sessions.TryRemove(_key, out _);
    }

    private record Session(DataStore Store)
    {
        public ConcurrentQueue<string> Requests { get; } = new();
    }

    /// <summary>The test's session and user name from "Bearer userName@test".</summary>
    private static (Session? Session, string UserName) From(HttpContext? context)
    {
        var token = context?.Request.Headers.Authorization.ToString() ?? "";
        var at = token.LastIndexOf('@');
        return at < 7 || !token.StartsWith("Bearer ") ? (null, "") : (Sessions.GetValueOrDefault(token[(at + 1)..]), token[7..at]);
    }

    private class UserState(ClaimsPrincipal user) : AuthenticationStateProvider
    {
        public override Task<AuthenticationState> GetAuthenticationStateAsync() => Task.FromResult(new AuthenticationState(user));
    }

    private class Token(string value) : IAccessTokenProvider
    {
        public ValueTask<AccessTokenResult> RequestAccessToken() => RequestAccessToken(new AccessTokenRequestOptions());

        public ValueTask<AccessTokenResult> RequestAccessToken(AccessTokenRequestOptions options) =>
            ValueTask.FromResult(new AccessTokenResult(AccessTokenResultStatus.Success, new AccessToken { Value = value, Expires = DateTimeOffset.MaxValue }, null, null));
    }

    private class Factory : WebApplicationFactory<Program>
    {
        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.ConfigureLogging(logging => logging.SetMinimumLevel(LogLevel.Warning));
            builder.ConfigureTestServices(services =>
            {
                services.AddAuthentication(options =>
                {
                    options.DefaultScheme = options.DefaultAuthenticateScheme = options.DefaultChallengeScheme = "Test";
                }).AddScheme<AuthenticationSchemeOptions, BearerUser>("Test", null);
                services.AddHttpContextAccessor();
                services.AddTransient(sp => From(sp.GetRequiredService<IHttpContextAccessor>().HttpContext).Session?.Store
                    ?? ActivatorUtilities.CreateInstance<DataStore>(sp));
                services.AddSingleton<IStartupFilter, Recorder>();
            });
        }
    }

    private class Recorder : IStartupFilter
    {
        public Action<IApplicationBuilder> Configure(Action<IApplicationBuilder> next) => app =>
        {
            app.Use((context, go) =>
            {
                From(context).Session?.Requests.Enqueue($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
                return go(context);
            });
            next(app);
        };
    }

    private class BearerUser(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
    {
        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var (session, userName) = From(Context);
            var account = session?.Store.FindAccount(userName);
            return Task.FromResult(account == null ? AuthenticateResult.NoResult()
                : AuthenticateResult.Success(new AuthenticationTicket(Principal(account, "Test"), "Test")));
        }
    }
}

public static class Ui
{
    /// <summary>
    /// Clicks the innermost clickable element whose text (spaces collapsed) is, or else begins with, <paramref name="text"/>,
    /// once it shows; <paramref name="modal"/>: only inside the modal whose text contains it. It is found again on the
    /// renderer's thread so no render slips in between.
    /// </summary>
    public static void Tap<T>(this IRenderedComponent<T> cut, string text, string? modal = null) where T : IComponent
    {
        cut.WaitForAssertion(() => Assert.True(Find(cut, text, modal) != null, $"'{text}' not shown"));
        cut.InvokeAsync(() => Find(cut, text, modal)!.Click()).GetAwaiter().GetResult();
    }

    /// <summary>Submits the form holding the element the selector finds, once it shows.</summary>
    public static void Submit<T>(this IRenderedComponent<T> cut, string selector) where T : IComponent
    {
        cut.WaitForElement(selector);
        cut.InvokeAsync(() => cut.Find(selector).Closest("form")!.Submit()).GetAwaiter().GetResult();
    }

    /// <summary>Raises change on the (index-th) element the selector finds, once it shows, on the renderer's thread.</summary>
    public static void Enter<T>(this IRenderedComponent<T> cut, string selector, object value, int index = 0) where T : IComponent
    {
        cut.WaitForAssertion(() => Assert.True(cut.FindAll(selector).Count > index, $"no {selector}"));
        cut.InvokeAsync(() => cut.FindAll(selector)[index].Change(value)).GetAwaiter().GetResult();
    }

    /// <summary>The element's text with runs of white space collapsed to one space.</summary>
    public static string Text(this IElement element) => string.Join(' ', element.TextContent.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    private static IElement? Find<T>(IRenderedComponent<T> cut, string text, string? modal) where T : IComponent
    {
        var scope = modal == null ? cut.FindAll("*")
            : cut.FindAll(".modal").Where(x => x.TextContent.Contains(modal)).SelectMany(x => x.QuerySelectorAll("*"));
        var candidates = scope.Where(x => x.Closest("[blazor\\:onclick]") != null)
            .Select(x => (Element: x, Text: x.Text())).ToList();
        return (candidates.LastOrDefault(x => x.Text == text).Element ?? candidates.LastOrDefault(x => x.Text.StartsWith(text)).Element);
    }
}

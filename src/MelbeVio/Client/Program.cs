/*
 * Starts the WebAssembly client: it attaches the root components, registers services, sets logging
 * and the component library license, then builds and runs the host. Server calls go through a
 * named HttpClient whose base address is the app's own origin. That client has a handler that
 * attaches access tokens and a retry policy built by HttpClientPolicies. Authorization uses the
 * application policies, three custom handlers and a custom claims principal factory. AppState,
 * AppVersionInfo and ToastService are singletons, so each is one instance shared by the whole app.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

using MelbeVio.Client;

using Blazored.LocalStorage;
using Microsoft.AspNetCore.Authorization;
using MelbeVio.Shared;

using MelbeVio.Client.Services;
using MelbeVio.Client.Infrastructure;

using MelbeVio.Shared.Security;
using Blazor.Geolocation.WebAssembly;

using CurrieTechnologies.Razor.Vibration;

using Microsoft.Extensions.Logging;
using Syncfusion.Blazor;
using Syncfusion.Licensing;

namespace MelbeVio.Client
{
    public class Program
    {
        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            // App replaces the element with id app. HeadOutlet renders after the existing head
            // content, so pages can contribute titles and other head elements.
            builder.RootComponents.Add<App>("#app");
            builder.RootComponents.Add<HeadOutlet>("head::after");

            builder.Services.AddCascadingAuthenticationState();
            builder.Services.AddHttpClient("MelbeVio.ServerAPI", client => client.BaseAddress = new Uri(builder.HostEnvironment.BaseAddress))
                .AddHttpMessageHandler<BaseAddressAuthorizationMessageHandler>()
                .AddPolicyHandler((sp, _) => HttpClientPolicies.GetRetryPolicy(sp, 3));

            // Supply HttpClient instances that include access tokens when making requests to the server project
            builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("MelbeVio.ServerAPI"));

            builder.Services.AddAuthorizationCore(options => { options.AddApplicationPolicies(); });
            // CustomUserFactory shapes the claims principal that the policies and the
            // IAuthorizationHandler instances below are evaluated against.
            builder.Services.AddApiAuthorization().AddAccountClaimsPrincipalFactory<CustomUserFactory>();
            builder.Services.AddSingleton<AppState>();
            builder.Services.AddSingleton<AppVersionInfo>();
            builder.Services.AddSingleton<ToastService>();
            builder.Services.AddScoped<WebPushService>();

            // Add Authorization handlers
            builder.Services.AddSingleton<IAuthorizationHandler, IsBetaAuthorizationHandler>();
            builder.Services.AddSingleton<IAuthorizationHandler, IsAlphaAuthorizationHandler>();
            builder.Services.AddSingleton<IAuthorizationHandler, MultipleUserNamesHandler>();

            // Registered as a singleton so that singleton services can depend on it. All
            // components then share one instance and its Changed event.
            builder.Services.AddBlazoredLocalStorageAsSingleton();
            builder.Services.AddGeolocationServices();
            builder.Services.AddVibration();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            // Registered before the host is built and run, so it is in place before any of the
            // library's components render.
            SyncfusionLicenseProvider.RegisterLicense(  "YOUR-SYNCFUSION-LICENSE-KEY");
            builder.Services.AddSyncfusionBlazor();

            await builder.Build().RunAsync();
        }
    }
}

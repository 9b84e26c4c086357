// Stands in for the missing MelbeVio server: hosts the client, the sign-in, the API and the hub.
using MelbeVio.Server;
using MelbeVio.Server.Endpoints;
using MelbeVio.Shared.Security;
using Microsoft.AspNetCore.Authorization;

var builder = WebApplication.CreateBuilder(args);
// Serves the client's files from the build output in every environment, not only in Development.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddSignIn();
// The same policies and handlers as the client, so endpoints can say e.g. .RequireAuthorization("CanViewLogbook").
builder.Services.AddAuthorization(options => options.AddApplicationPolicies());
builder.Services.AddSingleton<IAuthorizationHandler, IsBetaAuthorizationHandler>();
builder.Services.AddSingleton<IAuthorizationHandler, IsAlphaAuthorizationHandler>();
builder.Services.AddSingleton<IAuthorizationHandler, MultipleUserNamesHandler>();
builder.Services.AddSignalR();
builder.Services.AddSingleton<DataStore>();

var app = builder.Build();
// Seeds the data at start rather than on the first request.
app.Services.GetRequiredService<DataStore>();

app.UseBlazorFrameworkFiles();
app.UseDefaultFiles();
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();

app.MapSignIn();
app.MapHub<DataHub>("/hubs/data");

var api = app.MapGroup("api").RequireAuthorization();
api.MapUserEndpoints();
api.MapSlotEndpoints();
api.MapPilotEndpoints();
api.MapDocumentEndpoints();
app.MapServicePages();

// Deep links get the client (the page /account too); paths of the API, the sign-in and the hub do not.
app.MapFallbackToFile("{*path:regex(^(?!((api|connect|hubs|_configuration)(/|$)|account/)).*$):nonfile}", "index.html");

app.Run();

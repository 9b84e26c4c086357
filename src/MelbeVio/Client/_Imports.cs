using System.Net.Http;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using MelbeVio.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using MelbeVio.Client.Shared;
using Microsoft.AspNetCore.SignalR.Client;
using Blazored.LocalStorage;
using Blazor.Geolocation.WebAssembly;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MelbeVio.Shared;
using MelbeVio.Shared.Enums;
using MelbeVio.Shared.Helpers;
using MelbeVio.Shared.Models;
using MelbeVio.Shared.Security;
using CurrieTechnologies.Razor.Vibration;
using Action = MelbeVio.Shared.Enums.Action;

using MelbeVio.Client.Helpers;

using MelbeVio.Client.Components;

using MelbeVio.Client.Models;

using MelbeVio.Client.Infrastructure;

using MelbeVio.Client.Infrastructure.Mapper;
using MelbeVio.Client.Infrastructure.Validators;
using System.Linq.Expressions;

using MelbeVio.Client.Resources;
using NodaTime;
using MelbeVio.Client.Infrastructure.Map;

using BlazorV8ObjectExtensions;

using Syncfusion.Blazor;

using MelbeVio.Client.Services;

namespace MelbeVio.Client
{
    /// <summary>
    /// Injects the same shared services as the other components; none of them are used in this
    /// file, but each one must still be registered in Program or the component will fail to build.
    /// </summary>
    public class _Imports : ComponentBase
    {
        /// <summary>
        /// ToastService is a singleton, so every component that injects it shares one instance.
        /// </summary>
        [Inject]
        private ToastService ToastService { get; set; } = default!;

        [Inject]
        private VibrationService VibrationService { get; set; } = default!;

        [Inject]
        private ILocalStorageService LocalStorage { get; set; } = default!;

        [Inject]
        private NavigationManager Navigation { get; set; } = default!;

        [Inject]
        private AppState AppState { get; set; } = default!;

        [Inject]
        private IWebAssemblyHostEnvironment HostEnvironment { get; set; } = default!;
    }
}

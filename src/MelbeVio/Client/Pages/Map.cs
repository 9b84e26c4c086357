/*
 * Shows the device's live position on a Leaflet map, on a page gated by the "CanViewMap"
 * authorization policy. On initialization it requests a screen wake lock where supported, starts a
 * geolocation watch that calls back into the component from JavaScript, and builds the map, adding
 * a marker once the map reports it is ready. Each received position is stored, moves the marker,
 * is posted to the server, pans the map and triggers a re-render. Geolocation errors are stored
 * and rendered the same way. Disposal stops the watch and releases any wake lock.
 */
using System;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using MelbeVio.Client.Components;
using MelbeVio.Client.Services;
using MelbeVio.Client.Shared;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.JSInterop;
using TimeToFly.Blazor.Leaflet;
using TimeToFly.Blazor.Leaflet.Models;
using Blazor.Geolocation.WebAssembly;

namespace MelbeVio.Client.Pages;

[Authorize(Policy = "CanViewMap")]
[Layout(typeof(MainLayout))]
[Route("/map")]
public class Map : ComponentBase, IDisposable
{
    /// <summary>
    /// Asks for high-accuracy fixes, sets no maximum age, and allows 15,000 ms for each position
    /// request.
    /// </summary>
    private readonly PositionOptions _options = new()
    {
        EnableHighAccuracy = true,
        MaximumAge = null,
        Timeout = 15_000
    };
    private bool _isLoading = true;

    [Inject] public IGeolocationService GeolocationService { get; set; } = null!;
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
    [Inject] private HttpClient Http { get; set; } = null!;
    [Inject] private ToastService ToastService { get; set; } = null!;
    [Inject] private VibrationService VibrationService { get; set; } = null!;
    [Inject] private ILocalStorageService LocalStorage { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private AppState AppState { get; set; } = null!;
    [Inject] private IWebAssemblyHostEnvironment HostEnvironment { get; set; } = null!;

    private GeolocationPosition? _position;
    private GeolocationPositionError? _positionError;
    /// <summary>
    /// Id returned by WatchPosition; Dispose hands it to ClearWatch to stop the callbacks.
    /// </summary>
    private double _watchId;
    private TimeToFly.Blazor.Leaflet.Map? _map;
    /// <summary>
    /// Created in the map's OnInitialized handler, so it stays null until the JavaScript map
    /// exists.
    /// </summary>
    private Marker? _marker;
    private WakeLock? _wakeLock;

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diffing can match frames between
    /// renders; the map block appears only once _map has been created.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<div class=\"header-large-title mb-2\"><h1 class=\"title\">Map</h1></div>");

        if (_map != null)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "section full");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "wide-block pt-2 pb-2");
            builder.AddAttribute(5, "style", "height: 300px");
            builder.OpenComponent<LeafletMap>(6);
            builder.AddComponentParameter(7, "Map", _map);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "section full");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "wide-block pt-2 pb-2");
        // Both Code panels always render and receive null until a position or an error arrives.
        builder.OpenComponent<Code<GeolocationPositionError>>(12);
        builder.AddComponentParameter(13, "Value", _positionError);
        builder.AddComponentParameter(14, "IsError", true);
        builder.CloseComponent();
        builder.OpenComponent<Code<GeolocationPosition>>(16);
        builder.AddComponentParameter(17, "Value", _position);
        builder.AddComponentParameter(18, "IsError", false);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        if (await WakeLockInterops.IsSupportedAsync(JsRuntime))
        {
            Console.WriteLine("WakeLock is supported!");
            // The lock is held for the page's lifetime and released only in Dispose.
            _wakeLock = await WakeLockInterops.RequestWakeLock(JsRuntime);
        }
        else
        {
            Console.WriteLine("WakeLock is not supported!");

        }
        // The method names are passed as strings and invoked from JavaScript, so renaming
        // OnPositionReceived or OnPositionError needs the matching [JSInvokable] method renamed
        // too.
        _watchId = GeolocationService.WatchPosition<Map>(this, nameof(OnPositionReceived), nameof(OnPositionError), _options);

        // Because OnInitializedAsync awaits the wake lock check first, the page can render once
        // before this runs, without the map.
        _map = new TimeToFly.Blazor.Leaflet.Map(JsRuntime)
        {
            FullScreenControl = true,
            Zoom = 12
        };
        // Adding the marker waits for this event because the layer needs the JavaScript map to
        // exist.
        _map.OnInitialized += () =>
        {
            // The marker starts at fixed coordinates and moves to the device position with the
            // first position received after this runs.
            _marker = new Marker(new LatLng(51.505f, -0.09f))
            {
                Icon = new Icon("/images/bus-icon.png")
                {
                    Size = new Size(30, 30),
                    Anchor = new Point(20, 20),
                    TooltipAnchor = new Point(15, -15),
                },
                Tooltip = new Tooltip
                {
                    Direction = "right",
                    Content = "Alex",
                    IsPermanent = true,
                }

            };

            _map.AddLayer(_marker);
        };
    }

    [JSInvokable]
    public async void OnPositionReceived(GeolocationPosition position)
    {
        Console.WriteLine($"The current position: {position.Coords.Latitude} {position.Coords.Longitude}");

        _position = position;
        // A position can arrive before the map has initialised and created _marker; the marker is
        // then moved by the next position.
        if (_marker != null)
        {
            _marker.Position = new LatLng((float)position.Coords.Latitude, (float)position.Coords.Longitude);
            // Setting Position changes only the .NET object; UpdateShape pushes it to the
            // JavaScript map identified by the map's Id.
            await LeafletInterops.UpdateShape(JsRuntime, _map!.Id, _marker);
        }
        // The post is awaited, so panning and re-rendering wait until the request completes.
        await Http.PostAsJsonAsync("/api/map/updateposition", _position);
        // The PointF carries latitude as X and longitude as Y.
        _map!.PanTo(new PointF((float)position.Coords.Latitude, (float)position.Coords.Longitude));
        // The callback comes from JavaScript, outside Blazor's event handling, so no re-render
        // happens without this call.
        StateHasChanged();
    }

    [JSInvokable]
    public void OnPositionError(GeolocationPositionError positionError)
    {
        _positionError = positionError;
        // Called explicitly for the same reason as in OnPositionReceived: the call arrives from
        // JavaScript.
        StateHasChanged();
    }

    /// <summary>
    /// The wake lock is released only if it was acquired; on unsupported browsers _wakeLock stays
    /// null and there is nothing to release.
    /// </summary>
    public async void Dispose()
    {
        // Clearing the watch first stops further JavaScript callbacks into this component.
        GeolocationService.ClearWatch(_watchId);
        if (_wakeLock != null)
        {
            await WakeLockInterops.ReleaseWakeLock(_wakeLock);
        }
    }
}

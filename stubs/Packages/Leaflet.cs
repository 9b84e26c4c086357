// Stands in for TimeToFly.Blazor.Leaflet: Map, the LeafletMap component and LeafletInterops, over npm leaflet (wwwroot/stubs.js).
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Drawing;
using TimeToFly.Blazor.Leaflet.Models;

namespace TimeToFly.Blazor.Leaflet;

public class Map(IJSRuntime jsRuntime)
{
    public string Id { get; } = "map-" + Guid.NewGuid().ToString("N");

    public float Zoom { get; set; }

    public bool FullScreenControl { get; set; }

    /// <summary>Raised by LeafletMap once the Leaflet map exists.</summary>
    public event Action? OnInitialized;

    public void AddLayer(Marker marker)
    {
        _ = LeafletInterops.AddMarker(jsRuntime, Id, marker);
    }

    /// <summary>Centres the map on X = latitude, Y = longitude.</summary>
    public void PanTo(PointF position)
    {
        _ = jsRuntime.InvokeVoidAsync("stubLeaflet.panTo", Id, position.X, position.Y);
    }

    internal void RaiseOnInitialized()
    {
        OnInitialized?.Invoke();
    }
}

public class LeafletMap : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    [Parameter, EditorRequired] public Map Map { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "id", Map.Id);
        builder.AddAttribute(2, "style", "width: 100%; height: 100%");
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await JsRuntime.InvokeVoidAsync("stubLeaflet.create", Map.Id, Map.Zoom, Map.FullScreenControl);
            Map.RaiseOnInitialized();
        }
    }

    public async ValueTask DisposeAsync()
    {
        await JsRuntime.InvokeVoidAsync("stubLeaflet.remove", Map.Id);
    }
}

public static class LeafletInterops
{
    /// <summary>Moves the marker already on the map to its Position.</summary>
    public static ValueTask UpdateShape(IJSRuntime jsRuntime, string mapId, Marker marker)
    {
        return jsRuntime.InvokeVoidAsync("stubLeaflet.updateShape", mapId, marker);
    }

    internal static ValueTask AddMarker(IJSRuntime jsRuntime, string mapId, Marker marker)
    {
        return jsRuntime.InvokeVoidAsync("stubLeaflet.addMarker", mapId, marker);
    }
}

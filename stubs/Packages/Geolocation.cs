// Stands in for Blazor.Geolocation.WebAssembly: a watch over navigator.geolocation that calls the component back.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Blazor.Geolocation.WebAssembly;

public interface IGeolocationService
{
    /// <summary>Starts a browser watch and returns its id; each fix calls the component's [JSInvokable] success method.</summary>
    double WatchPosition<TComponent>(TComponent component, string onSuccessCallbackMethodName, string? onErrorCallbackMethodName = null, PositionOptions? options = null)
        where TComponent : class;

    void ClearWatch(double watchId);
}

public class GeolocationService(IJSRuntime jsRuntime) : IGeolocationService
{
    private readonly Dictionary<double, IDisposable> _references = new();

    private IJSInProcessRuntime Js => (IJSInProcessRuntime)jsRuntime;

    public double WatchPosition<TComponent>(TComponent component, string onSuccessCallbackMethodName, string? onErrorCallbackMethodName = null, PositionOptions? options = null)
        where TComponent : class
    {
        var reference = DotNetObjectReference.Create(component);
        var watchId = Js.Invoke<double>("stubGeolocation.watchPosition", reference, onSuccessCallbackMethodName, onErrorCallbackMethodName, options);
        _references[watchId] = reference;
        return watchId;
    }

    public void ClearWatch(double watchId)
    {
        Js.InvokeVoid("stubGeolocation.clearWatch", watchId);
        if (_references.Remove(watchId, out var reference))
        {
            reference.Dispose();
        }
    }
}

public class PositionOptions
{
    public bool EnableHighAccuracy { get; set; }

    /// <summary>Milliseconds a cached position may be old; null means none (the browser default, 0).</summary>
    public long? MaximumAge { get; set; }

    /// <summary>Milliseconds a fix may take before the error method is called; null means no limit.</summary>
    public long? Timeout { get; set; }
}

public class GeolocationPosition
{
    public GeolocationCoordinates Coords { get; set; } = new();

    /// <summary>Milliseconds since the Unix epoch.</summary>
    public long Timestamp { get; set; }
}

public class GeolocationCoordinates
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Accuracy { get; set; }
    public double? Altitude { get; set; }
    public double? AltitudeAccuracy { get; set; }
    public double? Heading { get; set; }
    public double? Speed { get; set; }
}

public class GeolocationPositionError
{
    /// <summary>1 permission denied, 2 position unavailable, 3 timeout.</summary>
    public int Code { get; set; }
    public string Message { get; set; } = "";
}

public static class GeolocationServiceCollectionExtensions
{
    public static IServiceCollection AddGeolocationServices(this IServiceCollection services)
    {
        return services.AddScoped<IGeolocationService, GeolocationService>();
    }
}

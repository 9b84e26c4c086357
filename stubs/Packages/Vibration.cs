// Stands in for CurrieTechnologies.Razor.Vibration: VibrationService over navigator.vibrate, and AddVibration().
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace CurrieTechnologies.Razor.Vibration;

public class VibrationService(IJSRuntime jsRuntime)
{
    /// <summary>Vibrates for the given milliseconds; false where the device cannot vibrate.</summary>
    public async Task<bool> VibrateAsync(int duration)
    {
        return await jsRuntime.InvokeAsync<bool>("stubVibration.vibrate", duration);
    }
}

public static class VibrationServiceCollectionExtensions
{
    public static IServiceCollection AddVibration(this IServiceCollection services)
    {
        return services.AddScoped<VibrationService>();
    }
}

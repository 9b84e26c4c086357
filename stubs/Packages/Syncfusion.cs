// Stands in for Syncfusion.Blazor's AddSyncfusionBlazor() and Syncfusion.Licensing's RegisterLicense (see SfCalendar.razor).
using Microsoft.Extensions.DependencyInjection;

namespace Syncfusion.Blazor
{
    public static class SyncfusionBlazorServiceCollectionExtensions
    {
        /// <summary>The stand-in components need no services.</summary>
        public static IServiceCollection AddSyncfusionBlazor(this IServiceCollection services)
        {
            return services;
        }
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Takes no key as valid and keeps none: the argument is ignored and nothing is unlocked.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}

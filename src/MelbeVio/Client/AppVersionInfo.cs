using System.Reflection;

namespace MelbeVio.Client;

/// <summary>
/// The build's version and the commit it was built from, read from the assembly's version information.
/// </summary>
public class AppVersionInfo
{
    public AppVersionInfo()
    {
        var assembly = typeof(AppVersionInfo).Assembly;
        var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "";
        var plus = informational.IndexOf('+');
        BuildNumber = assembly.GetName().Version?.ToString() ?? "";
        GitHash = plus < 0 ? "" : informational[(plus + 1)..];
    }

    public string BuildNumber { get; }

    public string GitHash { get; }
}

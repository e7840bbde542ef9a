using Xunit;

// Tests share the process-wide data folder setting and the chosen language: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlvoFen.Tests;

/// <summary>Points the program's data folder (%AppData%, on Linux $XDG_CONFIG_HOME) at a new temporary folder.</summary>
public abstract class DataFolder : IDisposable
{
    /// <summary>
    /// Read before the constructor changes it, so Dispose restores the prior value, including
    /// unset.
    /// </summary>
    private readonly string? _saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    protected readonly string Root = Directory.CreateTempSubdirectory("talnorix-").FullName;

    protected DataFolder() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _saved);
        // Recursive, so everything a test wrote is removed.
        Directory.Delete(Root, true);
    }
}

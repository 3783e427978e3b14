using Microsoft.Extensions.DependencyInjection;

namespace ValdeRa.VelneNix.Tests;

/// <summary>
/// A bUnit context set up the way a host sets up the library: localization registered, and
/// script calls answered loosely unless a test sets one up.
/// </summary>
public abstract class VelneNixTestContext : BunitContext
{
    protected VelneNixTestContext()
    {
        Services.AddLocalization();
        JSInterop.Mode = JSRuntimeMode.Loose;
    }
}

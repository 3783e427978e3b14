using ValdeRa.VelneNix.Example.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the library's static web assets (_content/ValdeRa.VelneNix/...) when run from the build
// output in any environment, as `dotnet run` does.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// The library's components read their texts through IStringLocalizer.
builder.Services.AddLocalization();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();

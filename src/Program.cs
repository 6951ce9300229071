/*
 * Starts the program manager's Blazor WebAssembly client. It mounts App and HeadOutlet and
 * registers the page services. It also registers a named backend HttpClient that attaches access
 * tokens, and OIDC sign-in, then runs the host.
 */
using BlazorDownloadFile;
using BrideNex.Commons.Client.Commands;
using BrideNex.Commons.Client.Service;
using BrideNex.Commons.Client.Services;
using BrideNex.Program.Manager.Client;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// When ApiBaseUrl is not configured, the app's own base address is used, so the backend is then
// expected at the same origin.
var apiBaseUrl = builder.Configuration["ApiBaseUrl"] ?? builder.HostEnvironment.BaseAddress;
builder.Services.AddPortalServices();
// AuthorizationMessageHandler attaches tokens only to requests under the listed URLs, so the same
// apiBaseUrl is used for the base address and the authorized list.
builder.Services.AddHttpClient(CommandHandlerExtensions.HttpClientName,
        client => client.BaseAddress = new Uri(apiBaseUrl))
    .AddHttpMessageHandler(sp => sp.GetRequiredService<AuthorizationMessageHandler>().ConfigureHandler(authorizedUrls: [apiBaseUrl]));
builder.Services.AddOidcAuthentication(options =>
{
    builder.Configuration.Bind("Oidc", options.ProviderOptions);
    // Authorization code flow. Because the Oidc section is bound first, this line overrides any
    // ResponseType set in configuration.
    options.ProviderOptions.ResponseType = "code";
});

await builder.Build().RunAsync();

namespace BrideNex.Program.Manager.Client
{
    public static class PortalServices
    {
        /// <summary>
        /// The services the pages use, beside sign-in and the backend's HttpClient.
        /// </summary>
        public static IServiceCollection AddPortalServices(this IServiceCollection services)
        {
            services.AddMudServices();
            services.AddCommandHandlers();
            services.AddScoped<IRefreshRequestService, RefreshRequestService>();
            services.AddScoped<NotifyStateService>();
            services.AddScoped<PageStateService>();
            services.AddBlazorDownloadFile();
            return services;
        }
    }
}

// Stand-in for the BlazorDownloadFile package, written for this project.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace BlazorDownloadFile;

/// <summary>Saves bytes as a file in the browser. Each call gives false when nothing was saved
/// (null bytes, or more bytes than the given limit).</summary>
public interface IBlazorDownloadFileService
{
    Task<bool> DownloadFile(string fileName, byte[] bytes, int maxMemoryBufferSizeFileWeightInBytes, string contentType,
        CancellationToken? cancellationToken = null);

    Task<bool> DownloadFile(string fileName, byte[] bytes, string contentType);
}

public class BlazorDownloadFileService(IJSRuntime js) : IBlazorDownloadFileService
{
    private Task<IJSObjectReference> module;

    public Task<bool> DownloadFile(string fileName, byte[] bytes, string contentType) =>
        DownloadFile(fileName, bytes, int.MaxValue, contentType);

    public async Task<bool> DownloadFile(string fileName, byte[] bytes, int maxMemoryBufferSizeFileWeightInBytes, string contentType,
        CancellationToken? cancellationToken = null)
    {
        if (bytes == null || bytes.Length > maxMemoryBufferSizeFileWeightInBytes) return false;
        var token = cancellationToken ?? CancellationToken.None;
        module ??= js.InvokeAsync<IJSObjectReference>("import", "./_content/BlazorDownloadFile/download.js").AsTask();
        await (await module).InvokeVoidAsync("save", token, fileName, bytes, contentType);
        return true;
    }
}

public static class BlazorDownloadFileServiceExtensions
{
    public static IServiceCollection AddBlazorDownloadFile(this IServiceCollection services) =>
        services.AddScoped<IBlazorDownloadFileService, BlazorDownloadFileService>();
}

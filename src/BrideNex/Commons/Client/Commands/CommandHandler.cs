using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using BrideNex.Shared;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;

namespace BrideNex.Commons.Client.Commands;

/// <summary>
/// Sends any command as JSON to the backend (POST api/&lt;command type name&gt;) and reads its answer back.
/// A call that fails answers IsSuccess=false with its message. A file the command carries is sent as its name,
/// content type and bytes (base64).
/// </summary>
public class CommandHandler<TCommand, TDto> : IRequestHandler<TCommand, DataCommandClientResponse<TDto>>
    where TCommand : IRequest<DataCommandClientResponse<TDto>>
    where TDto : ApiResponseDto, new()
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly IHttpClientFactory httpClientFactory;

    public CommandHandler(IHttpClientFactory httpClientFactory)
    {
        this.httpClientFactory = httpClientFactory;
    }

    public async Task<DataCommandClientResponse<TDto>> Handle(TCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var client = httpClientFactory.CreateClient(CommandHandlerExtensions.HttpClientName);
            var files = new BrowserFileConverter();
            var options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { files } };
            var body = JsonSerializer.Serialize(request, options);
            if (files.Contents.Count > 0)
            {
                // A browser file can only be read asynchronously: the first pass finds the files, the second writes them.
                foreach (var file in files.Contents.Keys.ToList())
                {
                    using var content = new MemoryStream();
                    await file.OpenReadStream(FileMaxSizes.MB100, cancellationToken).CopyToAsync(content, cancellationToken);
                    files.Contents[file] = content.ToArray();
                }

                body = JsonSerializer.Serialize(request, options);
            }

            var response = await client.PostAsync($"api/{typeof(TCommand).Name}",
                new StringContent(body, Encoding.UTF8, "application/json"), cancellationToken);
            var data = await response.Content.ReadFromJsonAsync<TDto>(JsonOptions, cancellationToken) ?? new TDto();
            if (!response.IsSuccessStatusCode)
            {
                data.IsSuccess = false;
                data.Message = string.IsNullOrEmpty(data.Message) ? response.ReasonPhrase ?? string.Empty : data.Message;
            }

            return new DataCommandClientResponse<TDto> { Data = data };
        }
        catch (Exception e)
        {
            return new DataCommandClientResponse<TDto> { Data = new TDto { IsSuccess = false, Message = e.Message } };
        }
    }
}

/// <summary>
/// Writes a browser file as {name, contentType, content} once its bytes are read, and notes it until then.
/// </summary>
internal sealed class BrowserFileConverter : JsonConverterFactory
{
    public Dictionary<IBrowserFile, byte[]> Contents { get; } = new(ReferenceEqualityComparer.Instance);

    public override bool CanConvert(Type typeToConvert) => typeof(IBrowserFile).IsAssignableFrom(typeToConvert);

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)Activator.CreateInstance(typeof(FileConverter<>).MakeGenericType(typeToConvert), this);

    private sealed class FileConverter<T>(BrowserFileConverter owner) : JsonConverter<T> where T : IBrowserFile
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
            throw new NotSupportedException();

        public override void Write(Utf8JsonWriter writer, T file, JsonSerializerOptions options)
        {
            if (!owner.Contents.TryGetValue(file, out var content) || content == null)
            {
                owner.Contents[file] = null;
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString("name", file.Name);
            writer.WriteString("contentType", file.ContentType);
            writer.WriteBase64String("content", content);
            writer.WriteEndObject();
        }
    }
}

public static class CommandHandlerExtensions
{
    /// <summary>
    /// The name of the HttpClient that reaches the backend.
    /// </summary>
    public const string HttpClientName = "BackendApi";

    /// <summary>
    /// Registers MediatR and, for every command of this library, the handler that sends it to the backend.
    /// </summary>
    public static IServiceCollection AddCommandHandlers(this IServiceCollection services)
    {
        var assembly = typeof(CommandHandler<,>).Assembly;
        services.AddMediatR(cfg => cfg.RegisterServicesFromAssembly(assembly));
        foreach (var command in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
        {
            var request = command.GetInterfaces().FirstOrDefault(i => i.IsGenericType
                && i.GetGenericTypeDefinition() == typeof(IRequest<>)
                && i.GetGenericArguments()[0].IsGenericType
                && i.GetGenericArguments()[0].GetGenericTypeDefinition() == typeof(DataCommandClientResponse<>));
            if (request == null)
            {
                continue;
            }

            var response = request.GetGenericArguments()[0];
            services.AddTransient(typeof(IRequestHandler<,>).MakeGenericType(command, response),
                typeof(CommandHandler<,>).MakeGenericType(command, response.GetGenericArguments()[0]));
        }

        return services;
    }
}

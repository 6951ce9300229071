using System.Net.Http.Json;
using System.Text.Json;
using BrideNex.Shared.Responses.Base;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace BrideNex.Commons.Client.Commands;

/// <summary>
/// Sends any command as JSON to the backend (POST api/&lt;command type name&gt;) and reads its answer back.
/// A call that fails answers IsSuccess=false with its message.
/// </summary>
public class CommandHandler<TCommand, TDto> : IRequestHandler<TCommand, DataCommandClientResponse<TDto>>
    where TCommand : IRequest<DataCommandClientResponse<TDto>>
    where TDto : ApiResponseDto, new()
{
    /// <summary>
    /// The name of the HttpClient that reaches the backend.
    /// </summary>
    public const string HttpClientName = "BackendApi";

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
            var client = httpClientFactory.CreateClient(HttpClientName);
            var response = await client.PostAsJsonAsync($"api/{typeof(TCommand).Name}", request, JsonOptions, cancellationToken);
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

public static class CommandHandlerExtensions
{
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

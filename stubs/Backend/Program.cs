// Stand-in for the portal's backend API and sign-in service: it does each command's work on the JSON
// documents and files it loads at start from the DataDir setting (stubs/Backend/data).
using System.Text.Json.Nodes;
using Backend;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSingleton(sp => new Store(
    Path.Combine(builder.Environment.ContentRootPath, builder.Configuration["DataDir"] ?? "data"),
    builder.Configuration["BlobDir"]));
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.AllowAnyOrigin().AllowAnyHeader().AllowAnyMethod()));

var app = builder.Build();
app.UseCors();
app.MapSignIn();
app.MapPost("/api/{command}", (string command, JsonObject body, Store store) =>
{
    var handler = typeof(Commands).GetMethod(command);
    if (handler == null)
    {
        return Results.NotFound(Commands.Fail($"Unknown command {command}"));
    }

    try
    {
        lock (store)
        {
            return Results.Json(handler.Invoke(null, [body, store]));
        }
    }
    catch (System.Reflection.TargetInvocationException e)
    {
        return Results.Json(Commands.Fail(e.InnerException?.Message ?? e.Message), statusCode: 500);
    }
});
app.Run();

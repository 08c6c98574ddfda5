// Stands in for the capture server, which can't be had here. Written from the app's calls
// (ServerDataLogic.SmartAccountCheck, ExceptionHandler, SmartAppGuard.PropagateFirstRun), it answers them
// for real: the accounts come from accounts.json beside it, and what is posted is kept in its data folder
// (--DataFolder, by default data/ beside it).
// Start: dotnet run --project stubs/CaptureServer -- --urls http://127.0.0.1:5080
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json"))).AsObject();
var dataFolder = app.Configuration["DataFolder"] ?? Path.Combine(AppContext.BaseDirectory, "data");

app.MapGet("/smart-account-check/{code}", (string code) =>
    accounts[code] is JsonObject account
        ? Results.Json(new JsonObject
        {
            ["result"] = true,
            ["metaTpls"] = account["metaTpls"].DeepClone(),
            ["photoStages"] = account["photoStages"].DeepClone()
        })
        : Results.Json(new JsonObject { ["result"] = false }));

app.MapPost("/receive-logs", async (HttpRequest request) =>
{
    var folder = Directory.CreateDirectory(Path.Combine(dataFolder, "logs"));
    using var reader = new StreamReader(request.Body);
    var log = await reader.ReadToEndAsync();
    await File.WriteAllTextAsync(Path.Combine(folder.FullName, $"{DateTime.UtcNow.Ticks}-{Guid.NewGuid():N}.json"), log);
    return Results.Json(new JsonObject { ["success"] = 1 });
});

app.Run();

// Stands in for the capture server, which can't be had here. Written from the app's calls
// (ServerDataLogic.SmartAccountCheck, ExceptionHandler, SmartAppGuard.PropagateFirstRun, Uploader), it answers them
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

var estimatesFolder = Directory.CreateDirectory(Path.Combine(dataFolder, "estimates")).FullName;
var estimateCount = Directory.GetFiles(estimatesFolder).Length;

JsonObject Refusal(string accCode) => new JsonObject { ["success"] = 0, ["error_desc"] = $"Unknown account code: {accCode}" };

// A photo is stored under the path it is sent with.
app.MapPost("/upload-photo", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (!accounts.ContainsKey(form["accCode"].ToString()))
        return Results.Json(Refusal(form["accCode"]));
    var file = Path.Combine(dataFolder, "photos", form["path"]);
    Directory.CreateDirectory(Path.GetDirectoryName(file));
    await using (var stream = File.Create(file))
        await form.Files["file"].CopyToAsync(stream);
    return Results.Json(new JsonObject { ["success"] = 1 });
});

app.MapPost("/receive-estimate", async (HttpRequest request) =>
{
    var estimate = (await JsonNode.ParseAsync(request.Body)).AsObject();
    var accCode = (string)estimate["accCode"];
    if (accCode == null || !accounts.ContainsKey(accCode))
        return Results.Json(Refusal(accCode));
    var id = Interlocked.Increment(ref estimateCount);
    await File.WriteAllTextAsync(Path.Combine(estimatesFolder, id + ".json"), estimate.ToJsonString());
    return Results.Json(new JsonObject { ["success"] = 1, ["id"] = id });
});

app.Run();

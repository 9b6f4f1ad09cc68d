// Stand-in for the plug-in's licence server: it refuses every registration and every trial extension.
// Start it on this machine with --urls; the host's setting LicenseServer:Url points at it.
var app = WebApplication.Create(args);

app.MapPost("/register", () => Results.Json(new { ok = false, message = "The licence server refused this serial number." }));
app.MapPost("/trial", () => Results.Json(new { ok = false, message = "The licence server refused to extend the trial period." }));

app.Run();

// Stand-in for the government register's API (the EPB register), which can't be reached here.
// State is in memory and lost when it stops. Written from its callers in this repo
// (src/LorreLin/Register/Authentication.cs, src/RegisterFunctions.cs and RegisterController),
// answering in the shapes they parse. Run: dotnet RegisterStub.dll --urls http://127.0.0.1:5100
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

var app = WebApplication.CreateBuilder(args).Build();
var tokens = new ConcurrentDictionary<string, bool>();
var assessors = new ConcurrentDictionary<(string Scheme, string Id), JsonObject>();
var statuses = new ConcurrentDictionary<string, string>();

// Client-credentials sign-in: any client gets a fresh token. EPBToken reads all four as strings.
app.MapPost("/auth/oauth/token", () =>
{
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens["Bearer " + token] = true;
    return Results.Json(new { access_token = token, expires_in = "3600", scope = "scheme:assessor:list", token_type = "Bearer" });
});

// Every other call must send "Authorization: <token_type> <access_token>" with a token issued above.
var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
    tokens.ContainsKey(context.HttpContext.Request.Headers.Authorization.ToString()) ? await next(context) : Results.Unauthorized());

// The sent EPBAssessor (sent without a content type, so the body is read as it is), stored with
// the scheme that registered it.
api.MapPut("/schemes/{scheme}/assessors/{id}", async (string scheme, string id, HttpRequest request) =>
{
    var assessor = (JsonObject)(await JsonNode.ParseAsync(request.Body))!;
    assessor["schemeAssessorId"] = id;
    assessor["registeredBy"] = new JsonObject { ["name"] = "Scheme " + scheme, ["schemeId"] = scheme };
    assessors[(scheme, id)] = assessor;
    return Results.Json(new { data = assessor });
});

api.MapGet("/schemes/{scheme}/assessors/{id}", (string scheme, string id) =>
    assessors.TryGetValue((scheme, id), out var assessor) ? Results.Json(new { data = assessor }) : Results.NotFound());

api.MapGet("/schemes/{scheme}/assessors", (string scheme) =>
    Results.Json(new { data = new { assessors = assessors.Where(a => a.Key.Scheme == scheme).Select(a => a.Value) } }));

// Search across schemes; each match in ManageSchemeAssessorClass's shape (registeredBy,
// qualifications, contactDetails).
api.MapGet("/assessors", (string? firstName, string? lastName, string? dateOfBirth) =>
    Results.Json(new { data = assessors.Values.Where(a => Same(a["firstName"], firstName) && Same(a["lastName"], lastName) && Same(a["dateOfBirth"], dateOfBirth)) }));

api.MapPost("/assessments/{rrn}/status", (string rrn, StatusChange change) =>
{
    statuses[rrn] = change.status;
    return Results.Json(new { data = new { assessmentId = rrn, change.status } });
});

app.Run();

static bool Same(JsonNode? node, string? value) => string.Equals((string?)node, value, StringComparison.OrdinalIgnoreCase);

record StatusChange(string status);

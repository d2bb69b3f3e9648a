using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using MySql.Data.MySqlClient;
using Xunit;

namespace IxveNor.Tests;

/// <summary>
/// The real Program pipeline, on the test database that scripts/test.sh names in
/// ConnectionStrings__ZalrevioLive. All tests share one instance and run one after another.
/// </summary>
public class TestApp : IDisposable
{
    private readonly WebApplicationFactory<Program> _factory = new();

    /// <summary>The program's services, as Program.Main registered them.</summary>
    public IServiceProvider Services => _factory.Services;

    public void Dispose() => _factory.Dispose();

    public const string AdminUser = "admin";
    public const string AdminPassword = "ChangeMe123";

    public static string ConnectionString =>
        Environment.GetEnvironmentVariable("ConnectionStrings__ZalrevioLive")
        ?? throw new InvalidOperationException("Run the tests through scripts/test.sh");

    /// <summary>
    /// A client on https (the remember-me cookie is Secure) that keeps cookies and does not
    /// follow redirects.
    /// </summary>
    public HttpClient NewClient() => _factory.CreateClient(new WebApplicationFactoryClientOptions
    {
        BaseAddress = new Uri("https://localhost"),
        AllowAutoRedirect = false
    });

    public async Task<HttpClient> SignedInClient(string user = AdminUser, string password = AdminPassword)
    {
        var client = NewClient();
        var response = await client.PostForm("/Account/Login", ("username", user), ("password", password));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    public static object Scalar(string sql, params (string Name, object Value)[] parameters)
    {
        using var conn = new MySqlConnection(ConnectionString);
        var cmd = new MySqlCommand(sql, conn);
        foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
        conn.Open();
        return cmd.ExecuteScalar();
    }

    public static int Count(string sql, params (string Name, object Value)[] parameters) =>
        Convert.ToInt32(Scalar(sql, parameters));

    /// <summary>A value unique to this run, for names that must not clash with earlier rows.</summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];
}

public static class HttpClientExtensions
{
    public static Task<HttpResponseMessage> PostForm(this HttpClient client, string url, params (string Key, string Value)[] fields) =>
        client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value))));

    public static async Task<string> Text(this Task<HttpResponseMessage> response) =>
        await (await response).Content.ReadAsStringAsync();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<TestApp> { }

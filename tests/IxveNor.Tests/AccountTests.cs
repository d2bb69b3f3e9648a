/*
 * Drives sign-in, sign-out and the dashboard through HTTP clients from the shared TestApp fixture
 * and checks the HTML and redirects that come back. The dashboard test reads table counts first,
 * inserts rows, then expects each count to rise by exactly what it added.
 */
using System.Net;
using Xunit;

namespace IxveNor.Tests;

/// <summary>
/// Shares an xUnit collection with AssessorTests, so the two classes do not run in parallel and the
/// before-and-after counts are not disturbed by their inserts.
/// </summary>
[Collection("app")]
public class AccountTests(TestApp app)
{
    [Fact]
    public async Task SignInShowsDashboardCountsFromTheTables()
    {
        int active = TestApp.Count("SELECT COUNT(*) FROM assessor WHERE Active = 1");
        int lodgements = TestApp.Count("SELECT COUNT(*) FROM lodgements");
        int companies = TestApp.Count("SELECT COUNT(*) FROM company");
        int cancellations = TestApp.Count("SELECT COUNT(*) FROM cancellations");
        // Inserts one active and one inactive assessor, so only one is added to the active count:
        // a count of 5 before gives 6.
        TestApp.Scalar("INSERT INTO assessor (AssessorNumber, Active) VALUES (@N, 1), (@N, 0)", ("@N", TestApp.Unique("D")));
        TestApp.Scalar("INSERT INTO lodgements (RRN) VALUES ('D-1'), ('D-2')");
        TestApp.Scalar("INSERT INTO company (CompanyName) VALUES ('Dashboard Ltd')");
        TestApp.Scalar("INSERT INTO cancellations (LodgementID) VALUES (0)");

        var client = await app.SignedInClient();
        string page = await client.GetAsync("/").Text();

        Assert.Contains($"<td id=\"active-members\">{active + 1}</td>", page);
        Assert.Contains($"<td id=\"lodgements\">{lodgements + 2}</td>", page);
        Assert.Contains($"<td id=\"companies\">{companies + 1}</td>", page);
        Assert.Contains($"<td id=\"cancellations\">{cancellations + 1}</td>", page);
    }

    [Theory]
    [InlineData("admin", "", "Please enter both username and password.")]
    [InlineData("nobody", "x", "Invalid username.")]
    [InlineData("admin", "wrong", "Invalid password.")]
    public async Task SignInErrors(string user, string password, string error)
    {
        // A fresh client that is not signed in. A failed sign-in shows the form again with status
        // 200 and does not redirect.
        var response = await app.NewClient().PostForm("/Account/Login", ("username", user), ("password", password));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(error, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RememberMeFillsTheNextLoginFormAndSignOutLocksThePages()
    {
        var client = app.NewClient();
        await client.PostForm("/Account/Login", ("username", "admin"), ("password", TestApp.AdminPassword), ("rememberMe", "true"));

        var logout = await client.GetAsync("/Account/Logout");
        // Sign-out answers with a relative redirect, while the locked page's redirect is absolute
        // and only starts with the login path.
        Assert.Equal("/Account/Login", logout.Headers.Location?.OriginalString);
        var locked = await client.GetAsync("/Employee");
        Assert.StartsWith("https://localhost/Account/Login", locked.Headers.Location?.ToString());

        // The remembered user name and the ticked box are still shown after sign-out.
        string form = await client.GetAsync("/Account/Login").Text();
        Assert.Contains("name=\"username\" value=\"admin\"", form);
        Assert.Contains("checked", form);
    }
}

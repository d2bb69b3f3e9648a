/*
 * Drives the staff account, person, company and assessor password screens. Tests first open a form
 * to check that it posts where expected and offers every field, then submit it. They verify the
 * outcome through the pages, through sign-in attempts on fresh clients, or through direct SQL.
 * Unique names keep rows from earlier runs out of the searches.
 */
using System.Net;
using System.Text.Json;
using IxveNor.Helper;
using Xunit;

namespace IxveNor.Tests;

[Collection("app")]
public class StaffPeopleCompanyTests(TestApp app)
{
    /// <summary>Opens the form at url, checks that it posts to postUrl and offers every field, then posts them there.</summary>
    private static async Task<HttpResponseMessage> Submit(HttpClient client, string url, string postUrl, params (string Key, string Value)[] fields)
    {
        string form = await client.GetAsync(url).Text();
        // A form that posts back to its own page is written without an action, so only the method
        // attribute is checked. A form that posts elsewhere must name postUrl in its action.
        Assert.Contains(postUrl == url ? "<form method=\"post\">" : $"action=\"{postUrl}\"", form);
        foreach (var (key, _) in fields) Assert.Contains($"name=\"{key}\"", form);
        return await client.PostForm(postUrl, fields);
    }

    /// <summary>
    /// For forms that post back to the page they are shown on.
    /// </summary>
    private static Task<HttpResponseMessage> Submit(HttpClient client, string url, params (string Key, string Value)[] fields) =>
        Submit(client, url, url, fields);

    /// <summary>
    /// A new client carries none of the admin's cookies, so the result shows only whether these
    /// credentials work. A redirect counts as success; any other status counts as failure.
    /// </summary>
    private async Task<bool> SignsIn(string user, string password) =>
        (await app.NewClient().PostForm("/Account/Login", ("username", user), ("password", password))).StatusCode == HttpStatusCode.Redirect;

    /// <summary>
    /// Role "0" is listed as ViewRecords and "1" as Admin, as the assertions further down expect.
    /// </summary>
    private static (string, string)[] Employee(string user, string first, string role) =>
        [("FirstName", first), ("LastName", "Staff"), ("UserName", user), ("Role", role)];

    [Fact]
    public async Task StaffAccountsAreAddedListedAndSignIn()
    {
        var client = await app.SignedInClient();
        string a = TestApp.Unique("sa"), b = TestApp.Unique("sb");

        Assert.Equal(HttpStatusCode.Redirect, (await Submit(client, "/Employee/Create", [.. Employee(a, "Ann", "0"), ("Password", "pw-a")])).StatusCode);
        Assert.Equal(HttpStatusCode.Redirect, (await Submit(client, "/Employee/Create", [.. Employee(b, "Bob", "1"), ("Password", "pw-b")])).StatusCode);

        string list = await client.GetAsync("/Employee").Text();
        // The literal newline and twelve spaces copy the list view's indentation, so reformatting
        // that view breaks these checks.
        Assert.Contains($"<td>{a}</td>\n            <td>Yes</td>\n            <td>ViewRecords</td>", list);
        Assert.Contains($"<td>{b}</td>\n            <td>Yes</td>\n            <td>Admin</td>", list);
        Assert.True(await SignsIn(b, "pw-b"));

        var viewer = await app.SignedInClient(a, "pw-a");
        string c = TestApp.Unique("sc");
        // A ViewRecords user posting to the admin-only create action is redirected to
        // AccessDenied, and no employee row is written.
        var refused = await viewer.PostForm("/Employee/Create", [.. Employee(c, "Cy", "1"), ("Password", "pw-c")]);
        Assert.StartsWith("https://localhost/Account/AccessDenied", refused.Headers.Location?.ToString());
        Assert.Equal(0, TestApp.Count("SELECT COUNT(*) FROM employee WHERE UserName = @U", ("@U", c)));
    }

    [Fact]
    public async Task AddingAnExistingUserNameIsRefused()
    {
        var client = await app.SignedInClient();
        // "admin" is the account the tests sign in with, so it always exists already.
        var response = await client.PostForm("/Employee/Create", [.. Employee("admin", "Again", "0"), ("Password", "x")]);

        Assert.Contains("<li>Username already exists.</li>", await response.Content.ReadAsStringAsync());
        // The refused create must leave exactly one row with that name.
        Assert.Equal(1, TestApp.Count("SELECT COUNT(*) FROM employee WHERE UserName = 'admin'"));
    }

    [Fact]
    public async Task EditRenamesSetsANewPasswordAndDeactivates()
    {
        var client = await app.SignedInClient();
        string user = TestApp.Unique("se");
        await client.PostForm("/Employee/Create", [.. Employee(user, "Old", "0"), ("Password", "old-pw")]);
        string id = TestApp.Scalar("SELECT EmployeeID FROM employee WHERE UserName = @U", ("@U", user)).ToString()!, url = "/Employee/Edit/" + id;

        await Submit(client, url, [.. Employee(user, "Renamed", "0"), ("EmployeeID", id), ("Active", "true"), ("NewPassword", "new-pw")]);
        Assert.Contains("value=\"Renamed\"", await client.GetAsync(url).Text());
        Assert.True(await SignsIn(user, "new-pw"));
        // After a new password is set, the old one must stop working.
        Assert.False(await SignsIn(user, "old-pw"));

        // Sends Active false with an empty NewPassword. After that, the password that worked a
        // moment ago must no longer sign in.
        await Submit(client, url, [.. Employee(user, "Renamed", "0"), ("EmployeeID", id), ("Active", "false"), ("NewPassword", "")]);
        Assert.False(await SignsIn(user, "new-pw"));
    }

    /// <summary>
    /// Dotted names such as Address.City bind to the nested address on the person model.
    /// </summary>
    private static (string, string)[] Person(string first, string dob, string line1) =>
        [("Prefix", "Ms"), ("FirstName", first), ("MiddleName", "M"), ("LastName", "Person"), ("Suffix", ""), ("DateOfBirth", dob),
         ("Email", "p@example.org"), ("Telephone", "0100"), ("Address.AddressLine1", line1), ("Address.AddressLine2", ""),
         ("Address.AddressLine3", ""), ("Address.City", "Leeds"), ("Address.Postcode", "LS1 1AA"), ("Specialisms", "SAP")];

    [Fact]
    public async Task PeopleAreAddedFoundAndEdited()
    {
        var client = await app.SignedInClient();
        // With part "3f9a1c2e", the two people are "An3f9a1c2ea" and "Jo3f9a1c2en". A first-name
        // search for part alone then has to match inside the name and find both.
        string part = TestApp.Unique("");
        await Submit(client, "/Person/Create", Person("An" + part + "a", "1980-02-03", "1 Old Road"));
        await Submit(client, "/Person/Create", Person("Jo" + part + "n", "1975-12-31", "9 Lane"));
        int id = Convert.ToInt32(TestApp.Scalar("SELECT PersonID FROM person WHERE FirstName = @F", ("@F", "An" + part + "a")));

        string found = await client.GetAsync($"/Person?firstName={part}&lastName=").Text();
        Assert.Contains($"<td>An{part}a</td>", found);
        Assert.Contains($"<td>Jo{part}n</td>", found);
        // Each person row links to creating an assessor for that person id.
        Assert.Contains($"href=\"/Assessor/Create?personId={id}\"", found);

        var json = JsonDocument.Parse(await client.GetAsync($"/Person/SearchJson?firstName={part}").Text()).RootElement;
        // Assert.Equal on the sequence also fixes the order: the 1980 person first, then the 1975
        // one. Dates come back as yyyy-MM-dd strings.
        Assert.Equal(["1980-02-03", "1975-12-31"], json.EnumerateArray().Select(p => p.GetProperty("dateOfBirth").GetString()));

        await Submit(client, $"/Person/Edit/{id}", [.. Person("An" + part + "a", "1980-02-03", "2 New Street"), ("PersonId", id.ToString()), ("Active", "true")]);
        string reopened = await client.GetAsync($"/Person/Edit/{id}").Text();
        Assert.Contains("name=\"Address.AddressLine1\" value=\"2 New Street\"", reopened);
        // The edit page must give the date input its value in yyyy-MM-dd form so the browser shows
        // it.
        Assert.Contains("name=\"DateOfBirth\" type=\"date\" value=\"1980-02-03\"", reopened);
    }

    private static (string, string)[] Company(string name, string postcode) =>
        [("Name", name), ("RegNo", "R1"), ("Website", "example.org"), ("Telephone", "0200"), ("Email", "c@example.org"),
         ("MainAddress.AddressLine1", "1 High St"), ("MainAddress.AddressLine2", ""), ("MainAddress.AddressLine3", ""),
         ("MainAddress.City", "Hull"), ("MainAddress.Postcode", postcode)];

    [Fact]
    public async Task CompaniesAreAddedListedFoundAndEdited()
    {
        var client = await app.SignedInClient();
        // Unique appends eight characters, for example "Bright 3f9a1c2e".
        string a = TestApp.Unique("Acme "), b = TestApp.Unique("Bright ");
        await Submit(client, "/Company/Create", Company(a, "HU1 1AA"));
        await Submit(client, "/Company/Create", Company(b, "HU1 1AA"));

        string list = await client.GetAsync("/Company").Text();
        Assert.Contains($"<td>{a}</td>", list);
        Assert.Contains($"<td>{b}</td>", list);
        // b[3..] drops "Bri", leaving "ght 3f9a1c2e". The search must therefore match part of a
        // name, and must leave out a, whose suffix differs.
        string found = await client.GetAsync($"/Company?searchName={Uri.EscapeDataString(b[3..])}").Text();
        Assert.DoesNotContain(a, found);
        Assert.Contains($"<td>{b}</td>", found);

        object id = TestApp.Scalar("SELECT CompanyID FROM company WHERE CompanyName = @N", ("@N", b));
        // Only the postcode changes; the id goes in as a form field as well as in the path.
        await Submit(client, $"/Company/Edit/{id}", [.. Company(b, "HU9 9ZZ"), ("CompanyId", id.ToString()!)]);
        Assert.Contains("value=\"HU9 9ZZ\"", await client.GetAsync($"/Company/Edit/{id}").Text());
    }

    /// <summary>
    /// In order, these cases cover: empty number, mismatched confirmation, and an unknown assessor
    /// number. Each produces its own error paragraph.
    /// </summary>
    [Theory]
    [InlineData("", "pw", "pw", "Please fill in all fields.")]
    [InlineData("A-1", "pw", "other", "Passwords do not match.")]
    [InlineData("NO-SUCH-NUMBER", "pw", "pw", "Assessor not found.")]
    public async Task AssessorPasswordErrors(string number, string password, string confirm, string error)
    {
        var client = await app.SignedInClient();
        string page = await client.PostForm("/Settings/ChangePassword",
            ("assessorNo", number), ("newPassword", password), ("confirmPassword", confirm)).Text();

        Assert.Contains($"<p class=\"error\">{error}</p>", page);
    }

    [Fact]
    public async Task AssessorPasswordIsChangedWithOneKeptSalt()
    {
        var client = await app.SignedInClient();
        string number = TestApp.Unique("AS");
        // The assessor starts with only a number, so it has no password and no salt row before the
        // first change.
        TestApp.Scalar("INSERT INTO assessor (AssessorNumber) VALUES (@N)", ("@N", number));
        (string, string)[] Change(string pw) => [("assessorNo", number), ("newPassword", pw), ("confirmPassword", pw)];
        string Stored() => (string)TestApp.Scalar("SELECT Password FROM assessor WHERE AssessorNumber = @N", ("@N", number));
        string Salt() => (string)TestApp.Scalar("SELECT S.Saltvalue FROM assessorsalt S JOIN assessor A ON A.AssessorID = S.AssessorID WHERE A.AssessorNumber = @N", ("@N", number));

        // The settings page posts to a separate action, so its form must name
        // /Settings/ChangePassword. The answer is a page, not a redirect, so its body is read
        // directly.
        string page = await (await Submit(client, "/Settings", "/Settings/ChangePassword", Change("First-1"))).Content.ReadAsStringAsync();
        Assert.Contains("<p class=\"success\">Password updated successfully.</p>", page);
        string salt = Salt();
        // The stored value must equal Helpers.EncodePassword applied to the new password and the
        // salt row just created.
        Assert.Equal(Helpers.EncodePassword("First-1", salt), Stored());

        await client.PostForm("/Settings/ChangePassword", Change("Second-2"));
        // A second change must reuse the same salt and store the new password encoded with it.
        Assert.Equal(salt, Salt());
        Assert.Equal(Helpers.EncodePassword("Second-2", salt), Stored());
    }
}

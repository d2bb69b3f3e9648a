/*
 * Tests the assessor pages end to end through a signed-in client. Forms are posted as multipart
 * data built from dictionaries of field names, and results are checked in the rendered HTML, in
 * the database through TestApp, and on disk under documents. Minimal and FullForm build a form,
 * Create posts it and finds the new row by its unique user name, and Shown reads a field back from
 * a page. Unique values keep each test's rows apart, because all the tests share one database.
 */
using System.Net;
using System.Text.RegularExpressions;
using IxveNor.Helper;
using Xunit;

namespace IxveNor.Tests;

[Collection("app")]
public class AssessorTests(TestApp app)
{
    [Fact]
    public async Task CreatedAssessorIsFoundAndEveryValueComesBackOnEdit()
    {
        var client = await app.SignedInClient();
        var fields = FullForm(TestApp.Unique("user"), NewCompany());
        // The three document flags are set together with the uploads, so they must also come back
        // ticked on the edit page.
        fields["HasAgreement"] = fields["HasPhoto"] = fields["HasCRB"] = "true";
        fields["NotesList[0].Title"] = "Joined";
        fields["NotesList[0].Details"] = "Application received";

        (string, string)[] files = [("a.txt", TestApp.Unique("agreement")), ("b.pdf", TestApp.Unique("photo"))];
        int id = await Create(client, fields, files);

        string lastName = fields["Person.LastName"], number = fields["AssessorNo"];
        // Searching by the last name without its first two characters checks that a partial name
        // matches. Both searches must list the number and link to the edit page.
        foreach (var search in new[] { "lastName=" + lastName[2..], "assessorNo=" + number })
        {
            string found = await client.GetAsync("/Assessor?" + search).Text();
            Assert.Contains($"<td>{number}</td>", found);
            Assert.Contains($"href=\"/Assessor/Edit/{id}\"", found);
        }
        string page = await client.GetAsync($"/Assessor/Edit/{id}").Text();
        // Every posted field except AssessorNo, Password and the note fields must come back with
        // the same value. Comparing (name, value) pairs makes a failure show which field differed.
        foreach (var (name, value) in fields.Where(f => f.Key is not ("AssessorNo" or "Password") && !f.Key.StartsWith("NotesList")))
            Assert.Equal((name, value), (name, Shown(page, name)));
        Assert.Contains("<td>Joined</td><td>Application received</td>", page);
        // Each upload is saved as documents/{id}/{file name} in the working directory, with its
        // text unchanged.
        foreach (var (file, text) in files)
            Assert.Equal(text, File.ReadAllText(Path.Combine(Directory.GetCurrentDirectory(), "documents", id.ToString(), file)));
        AssertPasswordIs(id, "Secret1");
    }

    [Fact]
    public async Task SecondAssessorOfACompanyAndTwoWithNoCompanyAreCreated()
    {
        var client = await app.SignedInClient();
        string company = NewCompany();
        // Creates two assessors on one company and two with CompanyId 0. The redirect check inside
        // Create is the only assertion, so each save must succeed.
        foreach (var companyId in new[] { company, company, "0", "0" })
            await Create(client, Minimal(("CompanyId", companyId)));
    }

    [Fact]
    public async Task CreateForAnExistingPersonFillsItInAndMakesNoSecondPerson()
    {
        var client = await app.SignedInClient();
        var (personId, lastName) = NewPerson();

        // The create form is filled in from the person row: the date of birth shows as 1975-07-08
        // and the city as York.
        string form = await client.GetAsync($"/Assessor/Create?personId={personId}").Text();
        Assert.Equal(personId.ToString(), Shown(form, "PersonId"));
        Assert.Equal(lastName, Shown(form, "Person.LastName"));
        Assert.Equal("1975-07-08", Shown(form, "Person.DateOfBirth"));
        Assert.Equal("York", Shown(form, "MemberAddress.City"));

        int id = await Create(client, Minimal(("PersonId", personId.ToString()), ("Person.LastName", lastName)));
        // There is still exactly one person with that last name, and the assessor points at the
        // existing PersonID. Count returns the first value as an int, so it also reads single IDs.
        Assert.Equal(1, TestApp.Count("SELECT COUNT(*) FROM person WHERE LastName = @L", ("@L", lastName)));
        Assert.Equal(personId, TestApp.Count("SELECT PersonID FROM assessor WHERE AssessorID = @A", ("@A", id)));
    }

    [Fact]
    public async Task EditByPersonIdOpensThatPersonsAssessorOrSendsOnToCreate()
    {
        var client = await app.SignedInClient();
        var (personId, lastName) = NewPerson();
        // Adds a decoy assessor whose AssessorID equals personId but which has no person link.
        // NewPerson chose an ID that no assessor had, so the search and edit below find this row
        // only if they match the person by AssessorID.
        TestApp.Scalar("INSERT INTO assessor (AssessorID, AssessorNumber, UserName) VALUES (@P, @N, @N)", ("@P", personId), ("@N", TestApp.Unique("other")));
        Assert.Contains($"href=\"/Assessor/Create?personId={personId}\"", await client.GetAsync("/Assessor?lastName=" + lastName).Text());
        var toCreate = await client.GetAsync($"/Assessor/Edit?personId={personId}");
        // The person has no assessor yet, so Edit by personId redirects to the create form for
        // that person.
        Assert.Equal($"/Assessor/Create?personId={personId}", toCreate.Headers.Location?.OriginalString);

        var fields = Minimal(("PersonId", personId.ToString()), ("Person.LastName", lastName), ("ZalrevioInsurance", "true"));
        int id = await Create(client, fields);

        // Once the assessor exists, the same URL opens it: its number in the heading, its own
        // AssessorId, and the insurance box ticked.
        string page = await client.GetAsync($"/Assessor/Edit?personId={personId}").Text();
        Assert.Contains($"<h1>Assessor {fields["AssessorNo"]}</h1>", page);
        Assert.Equal(id.ToString(), Shown(page, "AssessorId"));
        Assert.Equal("true", Shown(page, "ZalrevioInsurance"));
    }

    [Theory]
    [InlineData("", "pw", "Username and Password are required.")]
    [InlineData("someone", "", "Username and Password are required.")]
    [InlineData("taken.user", "pw", "Username already exists.")]
    public async Task CreateRefusesMissingOrTakenUserName(string user, string password, string error)
    {
        // Inserted on every case of the theory, so the taken name exists whichever case runs.
        TestApp.Scalar("INSERT INTO assessor (AssessorNumber, UserName) VALUES ('T1', 'taken.user')");
        var client = await app.SignedInClient();
        int before = TestApp.Count("SELECT COUNT(*) FROM assessor");

        var response = await client.PostAsync("/Assessor/Create", Form(new() { ["AssessorNo"] = "E1", ["UserName"] = user, ["Password"] = password }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(error, await response.Content.ReadAsStringAsync());
        // A refused create shows the form again with status 200 and writes no assessor row.
        Assert.Equal(before, TestApp.Count("SELECT COUNT(*) FROM assessor"));
    }

    [Fact]
    public async Task CheckUsernameAnswersWhetherTheNameIsTaken()
    {
        TestApp.Scalar("INSERT INTO assessor (AssessorNumber, UserName) VALUES ('T2', 'checked.user')");
        var client = await app.SignedInClient();
        // The answer is compared as exact JSON text, so key order and casing matter.
        Assert.Equal("{\"exists\":true}", await client.GetAsync("/Assessor/CheckUsername?username=checked.user").Text());
        Assert.Equal("{\"exists\":false}", await client.GetAsync("/Assessor/CheckUsername?username=" + TestApp.Unique("free")).Text());
    }

    [Fact]
    public async Task EditSavesEmailStrandsInsurerAndPassword()
    {
        var client = await app.SignedInClient();
        var fields = FullForm(TestApp.Unique("user"), NewCompany());
        string[] contents = [TestApp.Unique("first"), TestApp.Unique("second")];
        int id = await Create(client, fields, ("c.txt", contents[0]));
        // The hidden IDs and the strand IDs of the DEC and SAP rows are read back, so the edit
        // posts as an update of those existing rows.
        fields["AssessorId"] = id.ToString();
        fields["PersonId"] = TestApp.Count("SELECT PersonID FROM assessor WHERE AssessorID = @A", ("@A", id)).ToString();
        foreach (var (i, type) in new[] { (1, "DEC"), (2, "SAP") })
            fields[$"Strands[{i}].StrandId"] = TestApp.Count("SELECT Strandid FROM assessorstrands WHERE AssessorID = @A AND StrandType = @T", ("@A", id), ("@T", type)).ToString();
        fields["Email"] = "changed@example.com";
        // Unticks DEC (index 1), ticks Commercial (index 0) and leaves SAP (index 2) ticked, so
        // all three states are checked after saving.
        fields["Strands[1].IsSelected"] = "false";
        fields["Strands[0].IsSelected"] = "true";
        fields["ComInsurance.Insurer"] = "Zurich";
        fields["NewPassword"] = "NewSecret2";

        // The upload reuses the file name c.txt with new text.
        var response = await client.PostAsync($"/Assessor/Edit/{id}", Form(fields, ("c.txt", contents[1])));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);

        string page = await client.GetAsync($"/Assessor/Edit/{id}").Text();
        foreach (var name in new[] { "Email", "Strands[0].IsSelected", "Strands[1].IsSelected", "Strands[2].IsSelected", "ComInsurance.Insurer" })
            Assert.Equal((name, fields[name]), (name, Shown(page, name)));
        Assert.DoesNotContain("NewSecret2", page);
        AssertPasswordIs(id, "NewSecret2");
        var documents = Directory.GetFiles(Path.Combine(Directory.GetCurrentDirectory(), "documents", id.ToString()));
        // Subset passes only if both texts are among the stored files, so the second c.txt is kept
        // beside the first and does not replace it.
        Assert.Subset(documents.Select(File.ReadAllText).ToHashSet(), contents.ToHashSet());
    }

    /// <summary>The stored password is the salted hash of password, with the assessor's stored salt.</summary>
    private static void AssertPasswordIs(int id, string password)
    {
        // The salt is stored per assessor in its own table. Hashing the expected password with
        // that salt must reproduce the stored Password exactly.
        string salt = (string)TestApp.Scalar("SELECT Saltvalue FROM assessorsalt WHERE AssessorID = @A", ("@A", id));
        Assert.Equal(Helpers.EncodePassword(password, salt), TestApp.Scalar("SELECT Password FROM assessor WHERE AssessorID = @A", ("@A", id)));
    }

    [Fact]
    public async Task SavedAssessorIsSentToTheRegisterOnCreateAndEdit()
    {
        var client = await app.SignedInClient();
        var fields = Minimal(("Person.FirstName", "Jana"), ("Person.DateOfBirth", "1981-04-02"), ("MemberAddress.Postcode", "LS1 4AB"),
            ("AssessorQualifications.SAP", "true"), ("AssessorStatus.statusSAP", "Registered"));
        int id = await Create(client, fields);
        // A local function, so each call posts the lookup again and sees the register's current
        // state.
        Task<string> LookUp() => client.PostForm("/Register/SearchSingle", ("assessorNo", fields["AssessorNo"])).Text();

        string page = await LookUp();
        Assert.Contains("<td>Jana</td>", page);
        Assert.Contains("<td>1981-04-02</td>", page);
        // The local status Registered shows on the register as ACTIVE under domesticSap. After the
        // edit below, Suspended shows as SUSPENDED.
        Assert.Contains("<th>domesticSap</th><td>ACTIVE</td>", page);

        fields["AssessorId"] = id.ToString();
        fields["AssessorStatus.statusSAP"] = "Suspended";
        Assert.Equal(HttpStatusCode.Redirect, (await client.PostAsync($"/Assessor/Edit/{id}", Form(fields))).StatusCode);
        Assert.Contains("<th>domesticSap</th><td>SUSPENDED</td>", await LookUp());
    }

    [Fact]
    public async Task AddNoteListsTheNoteAndRefusesAnEmptyTitle()
    {
        var client = await app.SignedInClient();
        int id = await Create(client, Minimal());

        // Both answers are exact JSON: success true for a valid note, and success false with an
        // error when the title is empty.
        Assert.Equal("{\"success\":true}", await client.PostForm("/Assessor/AddNote", ("assessorId", id.ToString()), ("title", "Audit"), ("details", "Passed")).Text());
        Assert.Equal("{\"success\":false,\"error\":\"Invalid data\"}", await client.PostForm("/Assessor/AddNote", ("assessorId", id.ToString()), ("title", ""), ("details", "x")).Text());
        Assert.Contains("<td>Audit</td><td>Passed</td>", await client.GetAsync($"/Assessor/Edit/{id}").Text());
    }

    /// <summary>A new person whose PersonID no assessor has as its AssessorID.</summary>
    private static (int Id, string LastName) NewPerson()
    {
        string lastName = TestApp.Unique("Person");
        // PersonID is set above both the highest PersonID and the highest AssessorID, so it
        // clashes with neither. With those at 40 and 57 it is 157; with both tables empty it is
        // 100.
        TestApp.Scalar(@"INSERT INTO person (PersonID, FirstName, LastName, DOB, City)
            SELECT GREATEST(COALESCE(MAX(P.PersonID), 0), (SELECT COALESCE(MAX(AssessorID), 0) FROM assessor)) + 100, 'Olive', @L, '1975-07-08', 'York' FROM person P", ("@L", lastName));
        return (TestApp.Count("SELECT PersonID FROM person WHERE LastName = @L", ("@L", lastName)), lastName);
    }

    private static Dictionary<string, string> Minimal(params (string Name, string Value)[] extra)
    {
        // Holds only the fields a create needs. The unique number and user name keep repeated
        // calls apart, and the extra pairs are added or replace these.
        var fields = new Dictionary<string, string> { ["AssessorNo"] = TestApp.Unique("N"), ["UserName"] = TestApp.Unique("user"), ["Password"] = "pw" };
        foreach (var (name, value) in extra) fields[name] = value;
        return fields;
    }

    /// <summary>
    /// Inserts a company with a unique name and returns its generated ID as text, ready to post as
    /// CompanyId.
    /// </summary>
    private static string NewCompany() =>
        TestApp.Scalar("INSERT INTO company (CompanyName) VALUES (@N); SELECT LAST_INSERT_ID();", ("@N", TestApp.Unique("Company"))).ToString();

    private static Dictionary<string, string> FullForm(string user, string companyId)
    {
        var fields = new Dictionary<string, string>
        {
            ["AssessorNo"] = TestApp.Unique("ZV"), ["UserName"] = user, ["Password"] = "Secret1",
            ["Person.FirstName"] = "Jane", ["Person.LastName"] = TestApp.Unique("Smith"), ["Person.DateOfBirth"] = "1980-05-06",
            ["Email"] = "jane@example.com", ["Telephone"] = "01234 567890", ["MemberAddress.AddressLine1"] = "1 High Street",
            ["MemberAddress.City"] = "Leeds", ["MemberAddress.Postcode"] = "LS1 1AA", ["CompanyId"] = companyId,
            ["Active"] = "true", ["CertificationDate"] = "2024-01-15", ["PersonalAddressOnRegister"] = "true",
            ["AssessorQualifications.SAP"] = "true", ["AssessorQualifications.SAPApel"] = "true",
            ["AssessorQualifications.SAPApelDate"] = "2023-11-30", ["AssessorStatus.statusSAP"] = "Registered",
            ["DomInsurance.Cost"] = "150.00",
        };
        // Four strands in this order. Only DEC (1) and SAP (2) are ticked, and other tests refer
        // to them by these positions.
        string[] types = ["Commercial", "DEC", "SAP", "Air Conditioning"];
        for (int i = 0; i < 4; i++)
        {
            fields[$"Strands[{i}].StrandType"] = types[i];
            fields[$"Strands[{i}].IsSelected"] = i is 1 or 2 ? "true" : "false";
        }
        foreach (var i in new[] { 1, 2 })
        {
            // Dates by index: DEC gets 2024-01-01 and 2025-01-01, and SAP gets 2024-02-01 and
            // 2025-02-01.
            fields[$"Strands[{i}].JoinedDate"] = $"2024-0{i}-01";
            fields[$"Strands[{i}].RenewalDate"] = $"2025-0{i}-01";
        }
        fields["Strands[2].PreviousRenewalDate"] = "2023-03-01";
        fields["Strands[2].TrainedBy"] = "Stroma";
        // Both insurance records share dates and limits but get their own insurer and policy
        // number, so a mix-up between the two shows on the edit page.
        foreach (var (prefix, insurer) in new[] { ("ComInsurance", "Hiscox"), ("DomInsurance", "Aviva") })
        {
            fields[prefix + ".StartDate"] = "2024-01-01";
            fields[prefix + ".EndDate"] = "2024-12-31";
            fields[prefix + ".Insurer"] = insurer;
            fields[prefix + ".PolicyNo"] = prefix + "-1";
            fields[prefix + ".PILimit"] = "1000000";
            fields[prefix + ".PLLimit"] = "2000000";
        }
        return fields;
    }

    private static MultipartFormDataContent Form(Dictionary<string, string> fields, params (string Name, string Text)[] files)
    {
        var form = new MultipartFormDataContent();
        foreach (var (name, value) in fields) form.Add(new StringContent(value), name);
        // Every file goes under the single field name AllFiles, with the given file name and with
        // the text as its content.
        foreach (var (name, text) in files) form.Add(new StringContent(text), "AllFiles", name);
        return form;
    }

    /// <summary>Posts the Create form and returns the new AssessorID.</summary>
    private static async Task<int> Create(HttpClient client, Dictionary<string, string> fields, params (string, string)[] files)
    {
        var response = await client.PostAsync("/Assessor/Create", Form(fields, files));
        // Success is a redirect to /Assessor; a form shown again fails here.
        Assert.Equal("/Assessor", response.Headers.Location?.OriginalString);
        // Finds the new row by its user name, which is why every form uses a unique one.
        return TestApp.Count("SELECT AssessorID FROM assessor WHERE UserName = @U", ("@U", fields["UserName"]));
    }

    /// <summary>What the page shows for a form field: the selected option, the tick, or the value.</summary>
    private static string Shown(string page, string name)
    {
        // Escaped because names such as Strands[0].IsSelected contain regex characters.
        string n = Regex.Escape(name);
        var select = Regex.Match(page, $"<select[^>]*name=\"{n}\"[\\s\\S]*?</select>");
        // For a select, the tag is the option marked selected, or empty if there is none;
        // otherwise it is the first input with that name.
        string tag = select.Success ? Regex.Match(select.Value, "<option[^>]*selected[^>]*>").Value : Regex.Match(page, $"<input[^>]*name=\"{n}\"[^>]*>").Value;
        // A checkbox reads as "true" or "false" by its checked attribute. Anything else gives its
        // value attribute, or an empty string when no tag or value matched.
        if (tag.Contains("type=\"checkbox\"")) return tag.Contains("checked") ? "true" : "false";
        return Regex.Match(tag, "value=\"([^\"]*)\"").Groups[1].Value;
    }
}

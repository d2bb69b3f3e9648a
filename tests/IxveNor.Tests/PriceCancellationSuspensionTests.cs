/*
 * Checks the price grid, lodgement cancellation and assessor suspension screens end to end. Each
 * test seeds its own rows with direct SQL, signs in through the shared app, posts forms as the
 * browser would, and then checks both the returned HTML or JSON and the database rows behind them.
 * Counts are taken before and after an action, so they rely on no other test writing to the same
 * tables at the same time.
 */
using IxveNor.DB;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace IxveNor.Tests;

[Collection("app")]
public class PriceCancellationSuspensionTests(TestApp app)
{
    /// <summary>
    /// The insert and the LAST_INSERT_ID query go into one command because TestApp.Scalar opens a
    /// new connection on every call, and MySQL keeps the last insert id per connection. A second
    /// call would not see the id. Convert.ToInt32 turns whatever numeric type the driver returns
    /// into the int that the tests use.
    /// </summary>
    private static int Id(string insertSql, params (string Name, object Value)[] parameters) =>
        Convert.ToInt32(TestApp.Scalar(insertSql + "; SELECT LAST_INSERT_ID()", parameters));

    /// <summary>
    /// Builds the attribute run that the grid writes on each rate input. The order and quoting must
    /// match the view exactly, because the tests search for it as a plain substring.
    /// </summary>
    private static string RateInput(int company, string strand, string rate) =>
        $"data-company=\"{company}\" data-strand=\"{strand}\" value=\"{rate}\"";

    [Fact]
    public async Task RatesSetForTwoCompaniesShowInTheGridAndAChangeUpdatesTheRow()
    {
        int first = Id("INSERT INTO company (CompanyName) VALUES ('Price One')");
        int second = Id("INSERT INTO company (CompanyName) VALUES ('Price Two')");
        var client = await app.SignedInClient();
        // Sets four rates: two strands for each of two companies. Each post must answer with JSON
        // containing "success":true.
        foreach (var (company, strand, rate) in new[] { (first, "SAP", "10.5"), (first, "DEC", "20"), (second, "SAP", "11"), (second, "DEC", "21") })
            Assert.Contains("\"success\":true", await client.PostForm("/Price/Update", ("companyID", $"{company}"), ("strandType", strand), ("rate", rate)).Text());

        string grid = await client.GetAsync("/Price").Text();
        Assert.Contains(RateInput(first, "SAP", "10.5"), grid);
        Assert.Contains(RateInput(first, "DEC", "20"), grid);
        Assert.Contains(RateInput(second, "SAP", "11"), grid);
        Assert.Contains(RateInput(second, "DEC", "21"), grid);

        // Posting a second rate for a company and strand that already has one must replace it. The
        // grid shows 12.25 instead of 10.5, and the count below proves no second price row was
        // added.
        await client.PostForm("/Price/Update", ("companyID", $"{first}"), ("strandType", "SAP"), ("rate", "12.25"));
        Assert.Contains(RateInput(first, "SAP", "12.25"), await client.GetAsync("/Price").Text());
        Assert.Equal(1, TestApp.Count("SELECT COUNT(*) FROM price WHERE CompanyID = @C AND StrandType = 'SAP'", ("@C", first)));
    }

    [Fact]
    public void LoadingPricesFromAnUnreachableDatabaseFailsInsteadOfShowingNoCompanies()
    {
        // The connection string points at port 1 with a two-second timeout, so opening the
        // connection fails quickly instead of hanging.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            { ["ConnectionStrings:ZalrevioLive"] = "Server=127.0.0.1;Port=1;Uid=none;Connect Timeout=2" }).Build();
        // GetAllPricing must throw rather than return an empty list, so a failed connection cannot
        // look like a register with no companies.
        Assert.ThrowsAny<Exception>(() => new PriceDB(config).GetAllPricing());
    }

    [Fact]
    public async Task SearchingAnRrnFindsTheLodgementOrSaysItIsNotFound()
    {
        string rrn = TestApp.Unique("RRN-");
        int id = Id("INSERT INTO lodgements (RRN, UPRN, Country, ZalrevioNumber) VALUES (@R, 'U77', 'Wales', 'ZAL123')", ("@R", rrn));
        var client = await app.SignedInClient();

        string found = await client.PostForm("/Cancellation/SearchLodgement", ("rrn", rrn)).Text();
        // Compares the whole JSON text, so property names, their order and their casing all
        // matter. The doubled braces are escapes in the interpolated string.
        Assert.Equal($"{{\"success\":true,\"lodgementId\":{id},\"uprn\":\"U77\",\"country\":\"Wales\",\"rrn\":\"{rrn}\",\"kno\":\"ZAL123\"}}", found);
        string missing = await client.PostForm("/Cancellation/SearchLodgement", ("rrn", TestApp.Unique("none-"))).Text();
        Assert.Contains("Lodgement not found.", missing);

        // The create form must offer every field that the cancellation post below sends.
        string form = await client.GetAsync("/Cancellation/Create").Text();
        foreach (var name in new[] { "lodgementID", "uprn", "country", "rrn", "eaCertificateNo", "reason" })
            Assert.Contains($"name=\"{name}\"", form);
    }

    [Fact]
    public async Task CancellingALodgementListsItMarksItCancelledAndCountsIt()
    {
        string rrn = TestApp.Unique("RRN-");
        int id = Id("INSERT INTO lodgements (RRN, UPRN, Country) VALUES (@R, 'U1', 'England')", ("@R", rrn));
        int before = TestApp.Count("SELECT COUNT(*) FROM cancellations");
        var client = await app.SignedInClient();

        var response = await client.PostForm("/Cancellation/Create", ("lodgementID", $"{id}"), ("uprn", "U1"), ("country", "England"),
            ("rrn", rrn), ("eaCertificateNo", "EA-9"), ("reason", "Lodged in error"));

        // The client does not follow redirects, so a successful create shows up as a Location
        // header pointing to the list.
        Assert.Equal("/Cancellation", response.Headers.Location?.OriginalString);
        string list = await client.GetAsync("/Cancellation").Text();
        Assert.Contains($"<td>{rrn}</td>", list);
        Assert.Contains("<td>Lodged in error</td>", list);
        // The list records the name of the signed-in user who made the cancellation.
        Assert.Contains($"<td>{TestApp.AdminUser}</td>", list);
        // The lodgement itself must be updated too: status set to 99 and a cancel date filled in.
        Assert.Equal(1, TestApp.Count("SELECT COUNT(*) FROM lodgements WHERE LodgementID = @I AND LodgementStatus = 99 AND CancelDate IS NOT NULL", ("@I", id)));
        // The home page count must be exactly one more than the count taken before the post.
        Assert.Contains($"<td id=\"cancellations\">{before + 1}</td>", await client.GetAsync("/").Text());
    }

    [Fact]
    public async Task CancellingALodgementTheRegisterRefusesShowsItsAnswerAndRecordsNothing()
    {
        // A lodgement with an empty RRN is posted, and the test expects the cancellation to be
        // refused.
        int id = Id("INSERT INTO lodgements (RRN, UPRN, Country) VALUES ('', 'U2', 'England')");
        int before = TestApp.Count("SELECT COUNT(*) FROM cancellations");
        var client = await app.SignedInClient();

        string page = await client.PostForm("/Cancellation/Create", ("lodgementID", $"{id}"), ("uprn", "U2"), ("country", "England"),
            ("rrn", ""), ("eaCertificateNo", "EA-8"), ("reason", "Lodged in error")).Text();

        // The refusal comes back on the same page as an error paragraph, not as a redirect.
        Assert.Contains("<p class=\"error\">Error processing cancellation: ", page);
        // Neither a cancellation row nor the cancelled status may be written when the cancellation
        // fails.
        Assert.Equal(before, TestApp.Count("SELECT COUNT(*) FROM cancellations"));
        Assert.Equal(0, TestApp.Count("SELECT COUNT(*) FROM lodgements WHERE LodgementID = @I AND LodgementStatus = 99", ("@I", id)));
    }

    [Fact]
    public async Task SuspendingSapAndCommercialDeactivatesThoseStrandsAndFlagsOnly()
    {
        string number = TestApp.Unique("S");
        int person = Id("INSERT INTO person (FirstName, LastName) VALUES ('Sue', 'Spender')");
        int assessor = Id("INSERT INTO assessor (AssessorNumber, PersonID, Active) VALUES (@N, @P, 1)", ("@N", number), ("@P", person));
        // Gives the assessor four strands and six qualification flags, all set. The assertions
        // below can then show which ones the suspension switched off.
        TestApp.Scalar("INSERT INTO assessorstrands (AssessorID, StrandType) VALUES (@A, 'SAP'), (@A, 'DEC'), (@A, 'Com'), (@A, 'AirCon');" +
            "INSERT INTO assessorqualification (AssessorId, SAP, Pub, NOS3, NOS4, NOS5, AC3) VALUES (@A, 1, 1, 1, 1, 1, 1)", ("@A", assessor));
        var client = await app.SignedInClient();

        string form = await client.GetAsync("/Suspension").Text();
        // The assessor dropdown labels each option as first name, last name and assessor number in
        // brackets.
        Assert.Contains($"<option value=\"{assessor}\">Sue Spender ({number})</option>", form);
        Assert.Contains("<option value=\"14\">Other</option>", form);

        // Only the SAP and commercial switches are sent, so only those may change.
        await client.PostForm("/Suspension/Suspend", ("SelectedAssessorId", $"{assessor}"), ("SelectedSuspensionReasonId", "7"),
            ("DateSuspended", "2024-05-01"), ("SuspendSAP", "true"), ("SuspendCommercial", "true"));

        // The success message is read from a following GET, so it must survive into the next
        // request.
        Assert.Contains("Assessor suspended successfully and records updated.", await client.GetAsync("/Suspension").Text());
        Assert.Equal(1, TestApp.Count("SELECT COUNT(*) FROM assessorsuspensions WHERE AssessorId = @A AND SuspensionReason = 7 AND DateSuspended = '2024-05-01'", ("@A", assessor)));
        // SAP and Com are deactivated, while AirCon and DEC stay active. Ordering the group makes
        // the result the fixed string "AirCon,DEC".
        Assert.Equal("AirCon,DEC", TestApp.Scalar("SELECT GROUP_CONCAT(StrandType ORDER BY StrandType) FROM assessorstrands WHERE AssessorID = @A AND Active = 1", ("@A", assessor)));
        // The assessor's edit page lists the suspension with its date and the reason name shown
        // for reason 7.
        Assert.Contains("<td>2024-05-01</td><td>Financial</td>", await client.GetAsync($"/Assessor/Edit/{assessor}").Text());
        // Flags come back in the order SAP, Pub, NOS3, NOS4, NOS5, AC3. SAP and all three NOS
        // levels are cleared, while Pub and AC3 keep their 1.
        Assert.Equal("0,1,0,0,0,1", TestApp.Scalar("SELECT CONCAT_WS(',', SAP, Pub, NOS3, NOS4, NOS5, AC3) FROM assessorqualification WHERE AssessorId = @A", ("@A", assessor)));
    }

    [Fact]
    public async Task SuspendingWithNoAssessorChosenAsksForOne()
    {
        var client = await app.SignedInClient();

        // An empty assessor id must produce a prompt instead of a suspension. The prompt is read
        // from the next GET.
        await client.PostForm("/Suspension/Suspend", ("SelectedAssessorId", ""), ("SuspendSAP", "true"));

        Assert.Contains("Please select an assessor.", await client.GetAsync("/Suspension").Text());
    }
}

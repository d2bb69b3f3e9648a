/*
 * Sends assessors to the register through EnglandRegister and reads them back, both through
 * RegisterFunctions and through the /Register search pages. Send builds one member with fixed
 * qualifications and statuses and posts it. The tests then check how those statuses appear on the
 * register, such as Suspended becoming SUSPENDED. They also check that a member holding only NOS4
 * is not found there.
 */
using IxveNor.Classes;
using LorreLin.Register;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxveNor.Tests;

/// <summary>
/// Against the register stand-in that scripts/test.sh starts and names in Register__BaseURL, which
/// the program's Main puts into Globals.BaseURL.
/// </summary>
[Collection("app")]
public class RegisterTests(TestApp app)
{
    /// <summary>
    /// Taken from the app's own container, so the register calls use the same settings as the
    /// running program.
    /// </summary>
    private IConfiguration Config => app.Services.GetRequiredService<IConfiguration>();

    /// <summary>
    /// Sends an assessor born 1980-03-07, with a blank own postcode, of a company at AB1 2CD, as
    /// the assessor screens would: SAP Registered with NOS3 to NOS5 at three statuses, or only NOS4.
    /// </summary>
    private Assessor Send(bool sap = true)
    {
        // A unique number and unique names let each search match only the member created by this
        // call.
        var member = new Assessor { AssessorNo = TestApp.Unique("REG"), Email = "reg@example.com", Telephone = "0100 000" };
        member.Person.FirstName = TestApp.Unique("Ann");
        member.Person.LastName = TestApp.Unique("Lee");
        member.Person.DateOfBirth = new DateTime(1980, 3, 7);
        member.AssessorQualifications.SAP = sap;
        // A chained assignment: NOS3 and NOS5 both follow sap, while NOS4 is set on either way.
        member.AssessorQualifications.NOS3 = member.AssessorQualifications.NOS5 = sap;
        member.AssessorQualifications.NOS4 = true;
        member.AssessorStatus.statusSAP = "Registered";
        member.AssessorStatus.statusLevel3 = "Registered";
        member.AssessorStatus.statusLevel4 = "Suspended";
        member.AssessorStatus.statusLevel5 = "Struck-Off";
        var company = new Company { Name = "Register Ltd", RegNo = "RL1" };
        company.MainAddress.Postcode = "AB1 2CD";
        // The call returns nothing that is used here; each test reads the result back from the
        // register.
        new EnglandRegister(Config).NewMemberOnEnglandRegister(member, company);
        return member;
    }

    [Fact]
    public void NewMemberSendsSapAssessorsWithTheCompanyPostcodeAndNotNos4Only()
    {
        var sap = Send();
        var nos4 = Send(sap: false);

        var register = new RegisterFunctions(Config);
        // AssessorSearch returns the register's JSON as a string, and the assessor's fields sit
        // under "data".
        var sent = JObject.Parse(register.AssessorSearch(sap.AssessorNo))["data"];
        Assert.Equal(sap.Person.LastName, (string)sent["lastName"]);
        Assert.Equal("AB1 2CD", (string)sent["searchResultsComparisonPostcode"]);
        Assert.Equal("ACTIVE", (string)sent["qualifications"]["domesticSap"]);
        // AssessorSearch gives null for a number the register does not know, which is what the
        // NOS4-only member must be.
        Assert.Null(register.AssessorSearch(nos4.AssessorNo));
    }

    [Fact]
    public void ManageAssessorAnswersWithTheRegistersReply()
    {
        string number = TestApp.Unique("MA");
        // An empty qualifications object is enough for this call. The reply must carry back the
        // number the assessor was sent under.
        string answer = new RegisterFunctions(Config).ManageAssessor(new EPBAssessor { firstName = "Max", dateOfBirth = "1980-03-07", qualifications = new() }, number);
        Assert.Equal(number, (string)JObject.Parse(answer)["data"]["schemeAssessorId"]);
    }

    [Fact]
    public async Task SingleShowsTheAssessorsNamesAndQualifications()
    {
        var member = Send();

        var client = await app.SignedInClient();
        string page = await client.PostForm("/Register/SearchSingle", ("assessorNo", member.AssessorNo)).Text();

        Assert.Contains($"<td>{member.Person.FirstName}</td>", page);
        Assert.Contains($"<td>{member.Person.LastName}</td>", page);
        Assert.Contains("<th>domesticSap</th><td>ACTIVE</td>", page);
        // Each local status maps to a register value: NOS3 Registered appears as ACTIVE, NOS4
        // Suspended as SUSPENDED, and NOS5 Struck-Off as STRUCKOFF.
        foreach (var (nos, status) in new[] { (3, "ACTIVE"), (4, "SUSPENDED"), (5, "STRUCKOFF") })
            Assert.Contains($"<th>nonDomesticNos{nos}</th><td>{status}</td>", page);
    }

    [Theory]
    [InlineData("NOSUCH")]
    [InlineData("")]
    public async Task SingleWithAnUnknownOrEmptyNumberShowsNoResult(string assessorNo)
    {
        var client = await app.SignedInClient();
        string page = await client.PostForm("/Register/SearchSingle", ("assessorNo", assessorNo)).Text();

        // The search form is still shown, with no result table and no error message.
        Assert.Contains("name=\"assessorNo\"", page);
        Assert.DoesNotContain("id=\"single-result\"", page);
        Assert.DoesNotContain("class=\"error\"", page);
    }

    [Fact]
    public async Task AllListsTheSentAssessor()
    {
        var member = Send();

        var client = await app.SignedInClient();
        string page = await client.PostForm("/Register/SearchAll").Text();

        Assert.Contains($"<td>{member.AssessorNo}</td><td>{member.Person.FirstName}</td>", page);
        // Reads the header names from the first row of the all-results table and the cells from
        // this member's row. The column is then found by name rather than position. If
        // domesticRdSap were missing, IndexOf would return -1 and the indexer would throw.
        var heads = Regex.Matches(Regex.Match(page, "<table id=\"all-results\">[\\s\\S]*?</tr>").Value, "<th>(.*?)</th>").Select(m => m.Groups[1].Value).ToList();
        var cells = Regex.Matches(Regex.Match(page, $"<td>{member.AssessorNo}</td>[\\s\\S]*?</tr>").Value, "<td>(.*?)</td>").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal("INACTIVE", cells[heads.IndexOf("domesticRdSap")]);
    }

    [Fact]
    public async Task StatusFindsTheAssessorWithItsScheme()
    {
        var member = Send();

        var client = await app.SignedInClient();
        string page = await client.PostForm("/Register/CheckStatus", ("firstName", member.Person.FirstName),
            ("lastName", member.Person.LastName), ("dob", "1980-03-07")).Text();

        Assert.Contains($"<td>{member.AssessorNo}</td><td>{member.Person.FirstName}</td>", page);
        // The status row shows the scheme as "Scheme 18" next to the email address that Send set.
        Assert.Contains("<td>Scheme 18</td><td>reg@example.com</td>", page);
    }

    [Fact]
    public async Task StatusWithoutADateOfBirthAsksForIt()
    {
        var client = await app.SignedInClient();
        string page = await client.PostForm("/Register/CheckStatus", ("firstName", "Ann"), ("lastName", "Lee"), ("dob", "")).Text();

        // An empty date of birth stops the check before any register call and shows a single
        // error.
        Assert.Contains("<p class=\"error\">Please provide First Name, Last Name, and Date of Birth.</p>", page);
    }
}

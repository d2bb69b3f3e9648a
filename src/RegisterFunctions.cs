/*
 * Wraps calls to the remote register's HTTP API. Each API method first fetches an access token
 * from the shared EPBAuthentication instance and sends a GET, PUT or POST with that token in the
 * Authorization header. It then returns the response body, an error message or a deserialized
 * list. Endpoint addresses come from the Globals instance. Cancel also updates the local lodgement
 * record through MembersDB, using the configuration given to the constructor, but only after the
 * register accepts the cancellation.
 */
using LorreLin.Register;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using IxveNor.DB;
using static LorreLin.Register.Globals;
public class RegisterFunctions
{
    public bool TokenCreated;
    public DateTime TimeTokenCreated;
    public EPBToken ResultReg;
    /// <summary>
    /// Used only by Cancel, to build a MembersDB for the local status update.
    /// </summary>
    private readonly IConfiguration _configuration;
    Globals globals = new Globals();
    /// <summary>
    /// Created once per RegisterFunctions instance; GetAccessToken is called at the start of every
    /// API method.
    /// </summary>
    EPBAuthentication Authen = new EPBAuthentication("YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET");

    public RegisterFunctions(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    /// <summary>
    /// Returns the raw JSON body of the assessor list, or the WebException message when the request
    /// fails. Callers get a string either way and must tell the two apart by its content.
    /// </summary>
    public string AssessorList()
    {
        JSONResult Result = new JSONResult();
        EPBToken CurrentToken = Authen.GetAccessToken();

        HttpWebRequest AccreditationListRequest = WebRequest.Create(globals.AssessorListURL) as HttpWebRequest;
        AccreditationListRequest.Method = "GET";
        AccreditationListRequest.Headers.Add(HttpRequestHeader.Authorization, CurrentToken.token_type + " " + CurrentToken.access_token);
        AccreditationListRequest.ContentLength = 0;

        string output = "";
        try
        {
            using (var response = AccreditationListRequest.GetResponse() as HttpWebResponse)
            {
                using var reader = new StreamReader(response.GetResponseStream());
                Result.ResultData = reader.ReadToEnd();
            }
            // The parsed object is discarded; parsing only confirms that the body is a JSON object
            // before it is returned. A parse error is not a WebException, so it leaves this
            // method.
            Newtonsoft.Json.Linq.JObject.Parse(Result.ResultData);
            output = Result.ResultData;

           


        }
        catch (System.Net.WebException ex)
        {
            output = ex.Message;
        }

        return output;

    }

    /// <summary>
    /// Looks up one assessor by appending the escaped number to AssessorManageURL; a null number
    /// becomes an empty segment. On a WebException the result is never set, so null is returned.
    /// </summary>
    public string AssessorSearch(string AssessorNo)
    {

        JSONResult Result = new JSONResult();
        EPBToken CurrentToken = Authen.GetAccessToken();

        string url = globals.AssessorManageURL;
        WebRequest request = WebRequest.Create(url + Uri.EscapeDataString(AssessorNo ?? ""));
        request.Method = "GET";
        request.Headers.Add(HttpRequestHeader.Authorization, CurrentToken.token_type + " " + CurrentToken.access_token);
        request.ContentLength = 0;

        try
        {
            using (var response = request.GetResponse() as HttpWebResponse)
            {
                using var reader = new StreamReader(response.GetResponseStream());
                Result.ResultData = reader.ReadToEnd();
            }
        }
        catch (System.Net.WebException e)
        {

        }
        return Result.ResultData;
    }

    /// <summary>
    /// Holds a response body; ResultData stays null until a read succeeds or an error message is
    /// stored.
    /// </summary>
    public class JSONResult
    {
        public string ResultData { get; set; }
    }

    /// <summary>
    /// Sends the serialized assessor as a PUT body. Returns the register's response, or the error
    /// text when the request fails.
    /// </summary>
    public string ManageAssessor(EPBAssessor AssessorDetails, string AssessorNo)
    {
        EPBToken CurrentToken = Authen.GetAccessToken();
        JSONResult Result = new JSONResult();

        string JSONData = Newtonsoft.Json.JsonConvert.SerializeObject(AssessorDetails);

        WebRequest request = WebRequest.Create(globals.AssessorManageURL + Uri.EscapeDataString(AssessorNo ?? ""));
        request.Method = "PUT";
        byte[] WriteData = Encoding.UTF8.GetBytes(JSONData);

        request.Headers.Add("Authorization", CurrentToken.token_type + " " + CurrentToken.access_token);

        // ContentLength is the UTF-8 byte count rather than the character count, so it still
        // matches the body when names contain non-ASCII characters.
        request.ContentLength = WriteData.Length;
        // The body is written before the try block, so a failure while opening or writing the
        // request stream is not turned into error text.
        Stream data = request.GetRequestStream();
        data.Write(WriteData, 0, WriteData.Length);
        data.Close();
        try
        {
            WebResponse response = request.GetResponse();

            Stream ResponseStream = response.GetResponseStream();

            StreamReader reader = new StreamReader(ResponseStream);

            Result.ResultData = reader.ReadToEnd();
            response.Close();

        }
        catch (WebException Ex)
        {
            Result.ResultData = Ex.Message;
        }

        return Result.ResultData;

    }



    /// <summary>
    /// Asks the register to set the assessment identified by RRN to CANCELLED through a POST to its
    /// status endpoint. Returns "Successful" on 200 or 201; otherwise it returns the register's
    /// response body or an exception message.
    /// </summary>
    public string Cancel(string RRN, int LodgementID)
    {
        string URL = globals.DefaultURL + "api/assessments/" + Uri.EscapeDataString(RRN ?? "") + "/status" ;
        EPBToken CurrentToken = Authen.GetAccessToken();
        string output = "";
     



        string JSONData = "{ \"status\" : \"CANCELLED\" }";

      
        // ServicePointManager settings are process-wide, so this protocol choice applies to every
        // request made afterwards, not only this one.
        System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.SystemDefault;

        try
        {           
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            httpWebRequest.Method = "POST";


            httpWebRequest.Headers.Add("Authorization", CurrentToken.token_type + " " + CurrentToken.access_token);
            httpWebRequest.ContentType = "application/json";
            // The string length equals the byte count here because the literal is plain ASCII.
            httpWebRequest.ContentLength =   JSONData.Length;
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(JSONData);
                streamWriter.Flush();
                streamWriter.Close();
            }

            try
            {
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                // The single | evaluates both comparisons; with booleans the outcome is the same
                // as with ||.
                if ((httpResponse.StatusCode == System.Net.HttpStatusCode.Created) | (httpResponse.StatusCode == System.Net.HttpStatusCode.OK))
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                    {
                        output = streamReader.ReadToEnd();
                    }

                    // The local lodgement is updated only after the register confirms the
                    // cancellation, and the body read above is then replaced by "Successful".
                    new MembersDB(_configuration).UpdateLodgementStatus(LodgementID);

                    output = "Successful";
                }
                else
                {
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))

                    {
                        output = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                }
                httpResponse.Close();
            }
            catch (System.Net.WebException ex)
            {
                // HttpWebRequest raises a WebException for error status codes. When a response is
                // attached, its body (the register's error detail) is returned; without one, as on
                // a connection failure, the exception message is returned.
                if (ex.Response == null)
                {
                    output = ex.Message;
                }
                else
                {
                    using (var streamReader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        output = streamReader.ReadToEnd();
                        streamReader.Close();
                    }
                }
            }
            catch (System.Exception ex)
            {
                output = ex.Message;
            }
        }
        catch (System.Net.WebException ex)
        {
            // Reached by WebExceptions from creating the request or sending its body, before any
            // response exists.
            output = ex.Message;
        }
        return output;

    }



    /// <summary>
    /// Finds assessors by name and date of birth through the query string, with each value escaped
    /// and any null sent as empty. Returns an empty list when the request fails.
    /// </summary>
    public List<ManageSchemeAssessorClass> ManageAssessorStatus(string FirstName, string LastName, string DateOfBirth)
    {
        EPBToken CurrentToken = Authen.GetAccessToken();

        List<ManageSchemeAssessorClass> Result = new List<ManageSchemeAssessorClass>();


        string URL = globals.DefaultURL + "api/assessors";



        URL = URL + "?firstName=" + Uri.EscapeDataString(FirstName ?? "") + "&lastName=" + Uri.EscapeDataString(LastName ?? "") + "&dateOfBirth=" + Uri.EscapeDataString(DateOfBirth ?? "");
        string output = "";

        HttpWebRequest httpWebRequest = WebRequest.Create(URL) as HttpWebRequest;
        httpWebRequest.Method = "GET";
        httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, CurrentToken.token_type + " " + CurrentToken.access_token);
        httpWebRequest.ContentLength = 0;

        


        try
        {
            using (var response = httpWebRequest.GetResponse() as HttpWebResponse)
            {
                using var reader = new StreamReader(response.GetResponseStream());
                output = reader.ReadToEnd();
            }

            // The response is expected to hold a data list, which is copied whole into Result
            // after its dates are set.
            Data ManageDetails = Newtonsoft.Json.JsonConvert.DeserializeObject<Data>(output);
            for (int i = 0; i <= ManageDetails.data.Count - 1; i++)
            {
                // Each returned entry's dateOfBirth is overwritten with the caller's DateOfBirth,
                // parsed with the current culture. A string that cannot be parsed throws
                // FormatException, which the WebException catch does not handle.
                ManageDetails.data[i].dateOfBirth = Convert.ToDateTime(DateOfBirth);
            };

            Result.AddRange(ManageDetails.data);
        }
        catch (System.Net.WebException ex)
        {

        }

        return Result;
    }
}

/*
 * Gets an OAuth client-credentials access token for the register and keeps it fresh in the
 * background. EPBAuthentication posts the credentials to Globals.TokenURL while it is being
 * constructed and stores the returned EPBToken. It then arms a one-shot timer whose callback
 * requests a new token, swaps it in and re-arms the timer. Callers read the current token through
 * GetAccessToken. Globals supplies the token address, which is built from the static BaseURL.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Web;

namespace LorreLin.Register
{
    public class EPBAuthentication
    {
        private string clientId;
        private string clientSecret;
        private string request;
        private EPBToken token;
        private Timer accessTokenRenewer;
        /// <summary>
        /// Measured in minutes. The timer fires once (no period) and is re-armed after each
        /// attempt, for example at 57, then 114, then 171 minutes.
        /// </summary>
        private const int RefreshTokenDuration = 57;
        private Globals globals = new Globals();
        public EPBAuthentication(string clientId, string clientSecret)
        {
            // This assignment is process-wide. It changes the allowed protocols for every
            // ServicePointManager-based connection in the process, not only for the token
            // requests.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Credentials come from the arguments, the token address from Globals.
            this.clientId = clientId;
            this.clientSecret = clientSecret;
            // The body is built once and reused for every renewal. UrlEncode keeps characters such
            // as & or = in the credentials from splitting the form fields.
            this.request = string.Format("grant_type=client_credentials&client_id={0}&client_secret={1}&scope=scheme:assessor:list", HttpUtility.UrlEncode(clientId), HttpUtility.UrlEncode(clientSecret));
            // The first token is fetched over the network inside the constructor. Any request or
            // parse failure escapes the constructor, so no instance is created.
            this.token = this.HttpPostToken(globals.TokenURL, this.request);
            // A period of Timeout.InfiniteTimeSpan makes the timer fire once;
            // OnTokenExpiredCallback re-arms it. The state argument is not read by the callback.
            this.accessTokenRenewer = new Timer(new TimerCallback(this.OnTokenExpiredCallback), this, TimeSpan.FromMinutes(RefreshTokenDuration), Timeout.InfiniteTimeSpan);
        }

        private EPBToken HttpPostToken(string tokenUri, string requestDetails)
        {
            WebRequest webRequest = WebRequest.Create(tokenUri);
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.Method = "POST";
                                  
            // UrlEncode has already percent-encoded any non-ASCII characters and the fixed parts
            // are plain ASCII, so ASCII encoding loses nothing.
            byte[] bytes = Encoding.ASCII.GetBytes(requestDetails);
            // The request stream is disposed before GetResponse is called, and that call is what
            // sends the request.
            using (Stream outputStream = webRequest.GetRequestStream())
            {
                outputStream.Write(bytes, 0, bytes.Length);
            }


            // GetResponse throws WebException on an error status. The exception propagates to the
            // constructor or to OnTokenExpiredCallback.
            using (WebResponse webResponse = webRequest.GetResponse())
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(EPBToken));
                // EPBToken has no data-contract attributes, so its public properties are matched
                // to the JSON keys by name.
                return (EPBToken)serializer.ReadObject(webResponse.GetResponseStream());
            }
        }

        /// <summary>
        /// This may return an older token if the last renewal failed. The timer thread can replace
        /// the token at any time, so read it when it is needed rather than caching it.
        /// </summary>
        public EPBToken GetAccessToken()
        {
            return this.token;
        }

        // Refreshes the current access token.
        private void RenewAccessToken()
        {
            // If this call throws, the assignment below never runs and the previous token stays in
            // use.
            EPBToken newAccessToken = HttpPostToken(globals.TokenURL, request);
            // swap the new token with the old one
            // Note: the swap is thread-safe
            this.token = newAccessToken;
            Console.WriteLine(string.Format("Renewed token for user: {0}", this.clientId));
        }

        /// <summary>
        /// Runs on a thread-pool thread. Every exception is caught here, because nothing above the
        /// timer handles them.
        /// </summary>
        private void OnTokenExpiredCallback(object stateInfo)
        {
            try
            {
                RenewAccessToken();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Failed renewing access token. Details: {0}", ex.Message));
            }
            finally
            {
                try
                {
                    // Re-arming happens whether or not the renewal succeeded. The next attempt is
                    // due 57 minutes after this one ends, so the time taken by the request adds to
                    // the gap.
                    accessTokenRenewer.Change(TimeSpan.FromMinutes(RefreshTokenDuration), Timeout.InfiniteTimeSpan);
                }
                catch (Exception ex)
                {
                    // If re-arming fails, no further renewals happen and GetAccessToken keeps
                    // returning the last token.
                    Console.WriteLine(string.Format("Failed to reschedule the timer to renew access token. Details: {0}", ex.Message));
                }
            }
        }
    }

    /// <summary>
    /// The lower-case, underscored property names must match the JSON keys of the token response
    /// for deserialization to fill them. Every value is stored as a string, and only access_token
    /// is read in this code.
    /// </summary>
    public class EPBToken
    {
        private string m_access_token;
        private string m_token_type;
        private string m_expires_in;
        private string m_scope;

        public string access_token
        {
            get { return m_access_token; }
            set { m_access_token = value; }
        }

        public string token_type
        {
            get { return m_token_type; }
            set { m_token_type = value; }
        }

        public string expires_in
        {
            get { return m_expires_in; }
            set { m_expires_in = value; }
        }

        public string scope
        {
            get { return m_scope; }
            set { m_scope = value; }
        }
    }
    /// <summary>
    /// Holds the default credentials and the service addresses that EPBAuthentication reads.
    /// </summary>
    public class Globals
    {
        // Set from the Register:BaseURL setting at start; every address below is built from it.
        public static string BaseURL { get; set; } = "https://api.epb.digital.communities.gov.uk/";
        public string ClientID { get; set; } = "YOUR_CLIENT_ID";
        public string ClientSecret { get; set; } = "YOUR_CLIENT_SECRET";
        public int StromaID { get; set; } = 5;
        /// <summary>
        /// These addresses are computed from BaseURL when a Globals instance is created. Changing
        /// BaseURL later does not update an existing instance, and EPBAuthentication creates its
        /// own instance on construction.
        /// </summary>
        public string TokenURL { get; set; } = BaseURL + "auth/oauth/token";
        public string AssessorListURL { get; set; } = BaseURL + "api/schemes/18/assessors";
        public string SchemesURL { get; set; } = BaseURL + "api/schemes";
        public string DefaultURL { get; set; } = BaseURL;
        public string AssessorSearchURL { get; set; } = BaseURL + "api/schemes/18/assessors/";
        public string AssessorManageURL { get; set; } = BaseURL + "api/schemes/18/assessors/";
        public string AssessorManageStatusURL { get; set; } = BaseURL + "assessors/";
    }
}

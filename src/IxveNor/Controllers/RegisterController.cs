/*
 * Front end to an external assessor register, reached through RegisterFunctions built from the app
 * configuration. Three POST actions serve the tabs of one Index view: a single search by assessor
 * number, a full list, and a status check by name and date of birth. Each action sets ActiveTab so
 * the view reopens on the tab just used. The register's JSON reply is parsed into
 * ManageAssessorClass objects with Newtonsoft.Json. On any exception the message goes into
 * ViewBag.Error and the view is still rendered.
 */
using Microsoft.AspNetCore.Mvc;
using RegisterLibrary;
using IxveNor.Models;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Authorization;

namespace IxveNor.Controllers
{
    [Authorize]
    public class RegisterController : Controller
    {
        private readonly RegisterFunctions _registerFunctions;
        private readonly IConfiguration _configuration;

        public RegisterController(IConfiguration configuration)
        {
            _configuration = configuration;
            // RegisterFunctions is created per controller instance rather than injected, and
            // receives the same IConfiguration the controller got.
            _registerFunctions = new RegisterFunctions(_configuration);
        }

        public IActionResult Index()
        {
            return View(new RegisterViewModel());
        }

        [HttpPost]
        public IActionResult SearchSingle(string assessorNo)
        {
            var model = new RegisterViewModel { SearchAssessorNo = assessorNo, ActiveTab = "single" };
            // A blank number skips the remote call and shows the tab with no result and no error
            // message.
            if (string.IsNullOrEmpty(assessorNo))
            {
                return View("Index", model);
            }

            try
            {
                string response = _registerFunctions.AssessorSearch(assessorNo);
                // An empty reply leaves SingleResult unassigned.
                if (!string.IsNullOrEmpty(response))
                {
                    var json = JObject.Parse(response);
                    // Reads the record from a top-level data property; if there is none, it takes
                    // the value of the first property instead, so {"result": {...}} yields the
                    // inner object.
                    var data = json["data"] ?? json.First?.First;
                    
                    if (data != null)
                    {
                        var assessor = new ManageAssessorClass();
                        // Explicit string casts on JToken give null for missing keys rather than
                        // throwing.
                        assessor.firstName = (string)data["firstName"];
                        assessor.lastName = (string)data["lastName"];
                        assessor.schemeAssessorId = (string)data["schemeAssessorId"];
                        // dateOfBirth is converted only when the key exists; a value that cannot
                        // become a DateTime throws, and the catch reports it.
                        if (data["dateOfBirth"] != null)
                        {
                            assessor.dateOfBirth = (System.DateTime)data["dateOfBirth"];
                        }
                        assessor.searchResultsComparisonPostcode = (string)data["searchResultsComparisonPostcode"];

                        // Each qualification is copied as its JSON text via ToString, and ?.
                        // leaves the field null when that key is absent.
                        if (data["qualifications"] != null)
                        {
                            assessor.domesticSap = data["qualifications"]["domesticSap"]?.ToString();
                            assessor.domesticRdSap = data["qualifications"]["domesticRdSap"]?.ToString();
                            assessor.nonDomesticSp3 = data["qualifications"]["nonDomesticSp3"]?.ToString();
                            assessor.nonDomesticCc4 = data["qualifications"]["nonDomesticCc4"]?.ToString();
                            assessor.nonDomesticDec = data["qualifications"]["nonDomesticDec"]?.ToString();
                            assessor.nonDomesticNos3 = data["qualifications"]["nonDomesticNos3"]?.ToString();
                            assessor.nonDomesticNos4 = data["qualifications"]["nonDomesticNos4"]?.ToString();
                            assessor.nonDomesticNos5 = data["qualifications"]["nonDomesticNos5"]?.ToString();
                            assessor.gda = data["qualifications"]["gda"]?.ToString();
                        }

                        model.SingleResult = assessor;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The model still carries the searched number, so the form keeps it alongside the
                // error.
                ViewBag.Error = "Error searching register: " + ex.Message;
            }

            return View("Index", model);
        }

        [HttpPost]
        public IActionResult SearchAll()
        {
            var model = new RegisterViewModel { ActiveTab = "batch" };
            try
            {
                string response = _registerFunctions.AssessorList();
                // There is no empty-reply check here; JObject.Parse throws on an empty string, and
                // the catch turns that into the error message.
                var json = JObject.Parse(response);
                // Tries data.assessors first. Failing that, it walks four levels of first
                // children, which for {"x": {"y": [...]}} reaches the array: property x, its
                // object, property y, then its array.
                var list = json["data"]?["assessors"] as JArray 
                           ?? json.First?.First?.First?.First as JArray;

                // If neither path finds an array, AllResults is left unassigned and no error is
                // shown.
                if (list != null)
                {
                    model.AllResults = new System.Collections.Generic.List<ManageAssessorClass>();
                    foreach (var item in list)
                    {
                        var obj = item as JObject;
                        // Array entries that are not JSON objects are skipped.
                        if (obj != null)
                        {
                            var assessor = new ManageAssessorClass();
                            assessor.firstName = (string)obj["firstName"];
                            assessor.lastName = (string)obj["lastName"];
                            assessor.schemeAssessorId = (string)obj["schemeAssessorId"];
                            if (obj["dateOfBirth"] != null)
                            {
                                assessor.dateOfBirth = (System.DateTime)obj["dateOfBirth"];
                            }
                            assessor.searchResultsComparisonPostcode = (string)obj["searchResultsComparisonPostcode"];

                            if (obj["qualifications"] != null)
                            {
                                assessor.domesticSap = obj["qualifications"]["domesticSap"]?.ToString();
                                assessor.domesticRdSap = obj["qualifications"]["domesticRdSap"]?.ToString();
                                assessor.nonDomesticSp3 = obj["qualifications"]["nonDomesticSp3"]?.ToString();
                                assessor.nonDomesticCc4 = obj["qualifications"]["nonDomesticCc4"]?.ToString();
                                assessor.nonDomesticDec = obj["qualifications"]["nonDomesticDec"]?.ToString();
                                assessor.nonDomesticNos3 = obj["qualifications"]["nonDomesticNos3"]?.ToString();
                                assessor.nonDomesticNos4 = obj["qualifications"]["nonDomesticNos4"]?.ToString();
                                assessor.nonDomesticNos5 = obj["qualifications"]["nonDomesticNos5"]?.ToString();
                                assessor.gda = obj["qualifications"]["gda"]?.ToString();
                            }
                            model.AllResults.Add(assessor);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                ViewBag.Error = "Error loading assessor list: " + ex.Message;
            }

            return View("Index", model);
        }

        [HttpPost]
        public IActionResult CheckStatus(string firstName, string lastName, System.DateTime? dob)
        {
            var model = new RegisterViewModel 
            { 
                StatusFirstName = firstName, 
                StatusLastName = lastName, 
                StatusDOB = dob,
                ActiveTab = "status"
            };

            // All three inputs are required before the register is queried; the entered values are
            // already on the model, so the form is refilled with them.
            if (string.IsNullOrEmpty(firstName) || string.IsNullOrEmpty(lastName) || dob == null)
            {
                ViewBag.Error = "Please provide First Name, Last Name, and Date of Birth.";
                return View("Index", model);
            }

            try
            {
                // The date is sent to the register as yyyy-MM-dd text, so 1 July 1975 becomes
                // 1975-07-01; the result is stored as returned, with no JSON parsing here.
                string dobStr = dob.Value.ToString("yyyy-MM-dd");
                model.StatusResults = _registerFunctions.ManageAssessorStatus(firstName, lastName, dobStr);
            }
            catch (System.Exception ex)
            {
                ViewBag.Error = "Error checking status: " + ex.Message;
            }

            return View("Index", model);
        }
    }
}

/*
 * Lets signed-in users list cancellations and cancel a lodgement. The page first looks up the
 * lodgement by RRN through SearchLodgement, which returns the first matching row as JSON, and then
 * posts its details to Create. Create asks RegisterFunctions to cancel on the register, and only
 * records the cancellation locally when that call answers exactly "Successful".
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using IxveNor.DB;
using System;
using Microsoft.Extensions.Configuration;

namespace IxveNor.Controllers
{
    [Authorize]
    public class CancellationController : Controller
    {
        private readonly MembersDB _membersDB;
        private readonly IConfiguration _configuration;

        public CancellationController(MembersDB membersDB, IConfiguration configuration)
        {
            _membersDB = membersDB;
            _configuration = configuration;
        }

        public IActionResult Index()
        {
            var cancellations = _membersDB.GetAllCancellations();
            return View(cancellations);
        }

        [HttpGet]
        public IActionResult Create()
        {
            return View();
        }

        [HttpPost]
        public IActionResult SearchLodgement(string rrn)
        {
            var lodgements = _membersDB.GetLodgement(rrn);
            // When several rows match, only the first is used; with none, success is false. The
            // ZalrevioNumber column is sent back as kno.
            if (lodgements.Rows.Count > 0)
            {
                var row = lodgements.Rows[0];
                return Json(new { 
                    success = true, 
                    lodgementId = row["LodgementID"],
                    uprn = row["UPRN"],
                    country = row["Country"],
                    rrn = row["RRN"],
                    kno = row["ZalrevioNumber"]
                });
            }
            return Json(new { success = false, error = "Lodgement not found." });
        }

        [HttpPost]
        public IActionResult Create(int lodgementID, string uprn, string country, string rrn, string eaCertificateNo, string reason)
        {
            try
            {
                // The signed-in user's name is stored with the record as the person who cancelled.
                var userName = User.Identity.Name; // username from cookie auth
                string answer = new RegisterFunctions(_configuration).Cancel(rrn, lodgementID);
                // Any other answer is thrown so the catch shows its text as the error and
                // InsertCancelRecord is skipped. The record uses local server time from
                // DateTime.Now.
                if (answer != "Successful") throw new Exception(answer);
                _membersDB.InsertCancelRecord(lodgementID, uprn, country, rrn, DateTime.Now, eaCertificateNo, reason, userName);
                return RedirectToAction("Index");
            }
            catch (Exception ex)
            {
                ViewBag.Error = "Error processing cancellation: " + ex.Message;
                // The view comes back with no model, so the posted fields are not filled in again.
                return View();
            }
        }
    }
}

/*
 * Records assessor suspensions. Index fills an AssessorViewModel with the assessor and reason
 * lists, defaulting the date to now. Suspend checks that an assessor was selected, then passes the
 * reason, date and four category flags to MembersDB.AddSuspension. It reports the outcome through
 * TempData and redirects back to Index.
 */
using IxveNor.DB;
using IxveNor.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using Microsoft.AspNetCore.Authorization;

namespace IxveNor.Controllers
{
    [Authorize]
    public class SuspensionController : Controller
    {
        private readonly MembersDB _membersDB;

        public SuspensionController(MembersDB membersDB)
        {
            _membersDB = membersDB;
        }

        public IActionResult Index()
        {
            var model = new AssessorViewModel
            {
                AssessorsList = _membersDB.GetAllAssessorsForDropdown(),
                SuspensionReasons = _membersDB.GetSuspensionReasons(),
                DateSuspended = DateTime.Now
            };
            return View(model);
        }

        [HttpPost]
        public IActionResult Suspend(AssessorViewModel model)
        {
            // An id of 0 or below means no assessor was picked in the dropdown.
            if (model.SelectedAssessorId <= 0)
            {
                // TempData survives the redirect, so the message reaches the freshly loaded Index
                // page; ViewBag would be lost across it.
                TempData["Error"] = "Please select an assessor.";
                return RedirectToAction("Index");
            }

            // A date that was left empty or failed to bind stays at DateTime.MinValue and is
            // replaced with the current time.
            bool success = _membersDB.AddSuspension(
                model.SelectedAssessorId, 
                model.SelectedSuspensionReasonId, 
                model.DateSuspended == DateTime.MinValue ? DateTime.Now : model.DateSuspended,
                model.SuspendSAP,
                model.SuspendDEC,
                model.SuspendCommercial,
                model.SuspendAirCon
            );

            if (success)
            {
                TempData["Message"] = "Assessor suspended successfully and records updated.";
            }
            else
            {
                TempData["Error"] = "Failed to process suspension. Please check logs.";
            }

            return RedirectToAction("Index");
        }
    }
}

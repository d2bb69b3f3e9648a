/*
 * Lets an authorised user set a new password for an assessor identified by number. ChangePassword
 * checks its inputs in order: both fields present, confirmation matching, assessor existing. It
 * then makes sure the assessor has a salt, hashes the password with Helpers.EncodePassword and
 * stores the hash through MembersDB. Every outcome re-renders Index with a ViewBag message.
 */
using IxveNor.DB;
using IxveNor.Helper;
using Microsoft.AspNetCore.Mvc;
using System;
using Microsoft.AspNetCore.Authorization;

namespace IxveNor.Controllers
{
    [Authorize]
    public class SettingsController : Controller
    {
        private readonly MembersDB _membersDB;

        public SettingsController(MembersDB membersDB)
        {
            _membersDB = membersDB;
        }

        public IActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public IActionResult ChangePassword(string assessorNo, string newPassword, string confirmPassword)
        {
            // confirmPassword is not tested for emptiness here; the match check below rejects a
            // blank confirmation whenever the new password is non-blank.
            if (string.IsNullOrEmpty(assessorNo) || string.IsNullOrEmpty(newPassword))
            {
                ViewBag.Error = "Please fill in all fields.";
                return View("Index");
            }

            if (newPassword != confirmPassword)
            {
                ViewBag.Error = "Passwords do not match.";
                return View("Index");
            }

            int assessorID = _membersDB.GetAssessorID(assessorNo);
            // A return of 0 from GetAssessorID is taken to mean no such assessor.
            if (assessorID == 0)
            {
                ViewBag.Error = "Assessor not found.";
                return View("Index");
            }

            // Retrieve custom salt for assessor or generate new one
            string salt = _membersDB.GetAssessorSalt(assessorNo);
            // An existing salt is reused. Only when none is stored is a new one generated and
            // saved before hashing, so the stored hash and salt stay paired.
            if (string.IsNullOrEmpty(salt))
            {
                salt = Helpers.GenerateSalt(16);
                _membersDB.UpdateAssessorSalt(assessorID, salt);
            }

            string hashedPassword = Helpers.EncodePassword(newPassword, salt);
            _membersDB.UpdatePassword(assessorID, hashedPassword);

            ViewBag.Success = "Password updated successfully.";
            return View("Index");
        }
    }
}

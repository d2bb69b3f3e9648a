/*
 * Lets signed-in users search, create and edit assessors, together with the person record each one
 * links to, a checklist of documents held, uploaded files and notes. Create and Edit run the same
 * way: check the input, write the person row, store the password encoded with a fresh salt, and
 * save the assessor through MembersDB. After that they write uploads under documents/<assessorId>
 * in the current working directory and push the reloaded assessor to the England register through
 * SendToRegister. Every path that shows a form again first refills ViewBag.Companies. AddNote and
 * CheckUsername answer in-page calls with JSON.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using IxveNor.Classes;
using IxveNor.DB;
using IxveNor.Helper;
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxveNor.Models;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using LorreLin.Register;

namespace IxveNor.Controllers
{
    /// <summary>
    /// Any signed-in user may use these actions, since no role is named here, unlike
    /// EmployeeController.
    /// </summary>
    [Authorize]
    public class AssessorController : Controller
    {
        private readonly MembersDB _membersDB;
        private readonly CompanyDB _companyDB;
        private readonly MemberPersonDB _personDB;
        private readonly IConfiguration _configuration;

        public AssessorController(MembersDB membersDB, CompanyDB companyDB, MemberPersonDB personDB, IConfiguration configuration)
        {
            _membersDB = membersDB;
            _companyDB = companyDB;
            _personDB = personDB;
            _configuration = configuration;
        }

        /// <summary>
        /// A search runs only when at least one of the four criteria is given; with all of them
        /// empty, Results is left unset and the page shows just the form. The criteria are copied
        /// into the model so the form keeps them.
        /// </summary>
        public IActionResult Index(string firstName, string lastName, DateTime? dob, string assessorNo)
        {
            var model = new AssessorViewModel
            {
                SearchFirstName = firstName,
                SearchLastName = lastName,
                SearchDOB = dob,
                SearchAssessorNo = assessorNo
            };

            if (!string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(lastName) || dob.HasValue || !string.IsNullOrEmpty(assessorNo))
            {
                model.Results = _membersDB.SearchAssessors(firstName, lastName, dob, assessorNo);
            }

            return View(model);
        }

        /// <summary>
        /// When personId matches a stored person, the form is prefilled with that person's email,
        /// telephone and address. An unknown or absent id gives a blank model rather than an error,
        /// and Edit sends users here with personId when a person has no assessor yet.
        /// </summary>
        [HttpGet]
        public IActionResult Create(int? personId)
        {
            ViewBag.Companies = _companyDB.GetAllCompanies();
            var model = new Assessor();

            if (personId.HasValue)
            {
                var person = _personDB.GetPersonByID(personId.Value);
                if (person != null)
                {
                    model.PersonId = person.PersonId;
                    model.Person = person;
                    model.Email = person.Email;
                    model.Telephone = person.Telephone;
                    model.MemberAddress = person.Address;
                }
            }

            // Initialize default strands
            var hardcodedStrands = new[] { "Commercial", "DEC", "SAP", "Air Conditioning" };
            // Each of the four strands starts unselected, joined today and due for renewal on the
            // same day one year later.
            foreach (var s in hardcodedStrands)
            {
                model.Strands.Add(new Strand 
                { 
                    StrandType = s, 
                    IsSelected = false,
                    JoinedDate = DateTime.Today,
                    RenewalDate = DateTime.Today.AddYears(1)
                });
            }

            return View(model);
        }

        /// <summary>
        /// The person row is written before the assessor so that assessor.PersonId points at it.
        /// Files and notes need the AssessorId set by AddAssessor. The document checkboxes arrive
        /// as separate bool parameters rather than through the model.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Create(Assessor assessor, List<IFormFile> AllFiles, bool HasAgreement, bool HasPhoto, bool HasInsurance, bool HasCodeConduct, bool HasCRB, bool HasQualification, bool HasPassport)
        {
            // These two fields are checked by hand, and ModelState.IsValid is not consulted in
            // this action, so other binding errors do not stop the save.
            if (string.IsNullOrEmpty(assessor.UserName) || string.IsNullOrEmpty(assessor.Password))
            {
                ModelState.AddModelError("", "Username and Password are required.");
                ViewBag.Companies = _companyDB.GetAllCompanies();
                return View(assessor);
            }

            // An exclude id of 0 is passed because a new assessor has no id yet; CheckUsername
            // uses the same default.
            if (_membersDB.CheckAssessorUserName(assessor.UserName, 0))
            {
                ModelState.AddModelError("UserName", "Username already exists.");
                ViewBag.Companies = _companyDB.GetAllCompanies();
                return View(assessor);
            }

            // Create or Update Person
            if (assessor.Person == null) assessor.Person = new Person();
            assessor.Person.Email = assessor.Email;
            assessor.Person.Telephone = assessor.Telephone;
            if (assessor.MemberAddress != null)
            {
                assessor.Person.Address = assessor.MemberAddress;
            }
            
            // A positive PersonId means the form was prefilled from an existing person, so that
            // row is edited. Otherwise a new person is added, and the id that AddPerson set on the
            // Person object is copied back onto the assessor.
            if (assessor.PersonId > 0)
            {
                assessor.Person.PersonId = assessor.PersonId;
                _personDB.EditPerson(assessor.Person);
            }
            else
            {
                if (!_personDB.AddPerson(assessor.Person))
                {
                    ModelState.AddModelError("", "Failed to create person record.");
                    ViewBag.Companies = _companyDB.GetAllCompanies();
                    return View(assessor);
                }
                assessor.PersonId = assessor.Person.PersonId;
            }

            // Set Documents info (manual toggle)
            assessor.Saltvalue = Helpers.GenerateSalt(16);
            // The plain password on the model is replaced by its encoded form before AddAssessor,
            // so only the encoded value and its salt go to the store.
            assessor.Password = Helpers.EncodePassword(assessor.Password, assessor.Saltvalue);
            assessor.Documents = new AssessorDocuments
            {
                AgreementForm = HasAgreement,
                Photo = HasPhoto,
                InsurancePolicy = HasInsurance,
                CodeOfConduct = HasCodeConduct,
                CRB = HasCRB,
                Qualification = HasQualification,
                Passport_DrivingLicense = HasPassport
            };

            // If AddAssessor fails, the person row written above stays, and the form comes back
            // with a general error.
            if (_membersDB.AddAssessor(assessor))
            {
                // Files and notes are stored only when AddAssessor has left a positive AssessorId,
                // since the folder name and the notes are keyed by it.
                if (assessor.AssessorId > 0)
                {
                    string uploadPath = Path.Combine(Directory.GetCurrentDirectory(), "documents", assessor.AssessorId.ToString());
                    if (!Directory.Exists(uploadPath))
                        Directory.CreateDirectory(uploadPath);

                    // Files uploaded via AllFiles
                    if (AllFiles != null && AllFiles.Count > 0)
                    {
                        foreach (var f in AllFiles)
                        {
                            if (f.Length > 0)
                            {
                                // Path.GetFileName drops any directory part of the name the client
                                // sent, so files land directly in the assessor's folder under
                                // their uploaded names. FileMode.Create overwrites a file that
                                // already has that name.
                                string filePath = Path.Combine(uploadPath, Path.GetFileName(f.FileName));
                                using (var stream = new FileStream(filePath, FileMode.Create))
                                {
                                    await f.CopyToAsync(stream);
                                }
                            }
                        }
                    }

                    // Notes
                    if (assessor.NotesList != null && assessor.NotesList.Count > 0)
                    {
                        foreach (var note in assessor.NotesList)
                        {
                            // A note missing either its title or its details is skipped without
                            // any message.
                            if (!string.IsNullOrEmpty(note.Title) && !string.IsNullOrEmpty(note.Details))
                            {
                                _membersDB.AddNote(assessor.AssessorId, note.Title, note.Details);
                            }
                        }
                    }
                }

                // Registration runs only after AddAssessor succeeds and after files and notes are
                // stored, and it is followed by the redirect to the list.
                SendToRegister(assessor.AssessorId);
                return RedirectToAction("Index");
            }

            ModelState.AddModelError("", "Failed to create member record.");
            ViewBag.Companies = _companyDB.GetAllCompanies();
            return View(assessor);
        }
        /// <summary>
        /// When personId is given, the assessor is found by person; otherwise by id. If no assessor
        /// is found but the person exists, the user goes to Create with that person prefilled. With
        /// neither found, the result is 404; a missing personId is looked up as 0.
        /// </summary>
        [HttpGet]
        public IActionResult Edit(int id, int? personId)
        {
            var assessor = personId.HasValue ? _membersDB.GetAssessorByPersonID(personId.Value) : _membersDB.GetAssessorByID(id);
            if (assessor == null)
            {
                var person = _personDB.GetPersonByID(personId ?? 0);
                if (person != null)
                {
                    return RedirectToAction("Create", new { personId });
                }
                return NotFound();
            }
            
            // The stored password is a one-way hash and is not sent to the page.
            assessor.Password = string.Empty;
            ViewBag.Companies = _companyDB.GetAllCompanies();
            
            // Load linked Person record if exists
            assessor.Person = _personDB.GetPersonByID(assessor.PersonId);
            // A missing person row is replaced by an empty Person so the person fields have an
            // object to bind to.
            if (assessor.Person == null) assessor.Person = new Person();
            ViewBag.SuspensionReasons = _membersDB.GetSuspensionReasons();

            return View(assessor);
        }

        /// <summary>
        /// An empty NewPassword keeps the stored password read back from the store, because the
        /// form never carries it. A non-empty one gets a new salt and is encoded with it.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Edit(Assessor assessor, string NewPassword, List<IFormFile> AllFiles, bool HasAgreement, bool HasPhoto, bool HasInsurance, bool HasCodeConduct, bool HasCRB, bool HasQualification, bool HasPassport)
        {
            if (!string.IsNullOrEmpty(NewPassword))
            {
                assessor.Saltvalue = Helpers.GenerateSalt(16);
                // The new salt is written by its own UpdateAssessorSalt call before EditAssessor
                // runs, not as part of the assessor save.
                _membersDB.UpdateAssessorSalt(assessor.AssessorId, assessor.Saltvalue);
                assessor.Password = Helpers.EncodePassword(NewPassword, assessor.Saltvalue);
            }
            else
            {
                var existing = _membersDB.GetAssessorByID(assessor.AssessorId);
                assessor.Password = existing.Password;
            }

            // Set Documents info (manual toggle)
            if (assessor.Documents == null) assessor.Documents = new AssessorDocuments();
            assessor.Documents.AgreementForm = HasAgreement;
            assessor.Documents.Photo = HasPhoto;
            assessor.Documents.InsurancePolicy = HasInsurance;
            assessor.Documents.CodeOfConduct = HasCodeConduct;
            assessor.Documents.CRB = HasCRB;
            assessor.Documents.Qualification = HasQualification;
            assessor.Documents.Passport_DrivingLicense = HasPassport;

            // Save uploaded documents
            string uploadDir = Path.Combine(Directory.GetCurrentDirectory(), "documents", assessor.AssessorId.ToString());
            if (!Directory.Exists(uploadDir))
                Directory.CreateDirectory(uploadDir);

            if (AllFiles != null && AllFiles.Count > 0)
            {
                foreach (var f in AllFiles)
                {
                    if (f.Length > 0)
                    {
                        // Unlike Create, uploads here go through SaveFile, which adds a timestamp
                        // to the name, so uploading the same file name twice keeps both copies.
                        // Files are written before EditAssessor runs and stay whatever it returns.
                        await SaveFile(f, uploadDir, Path.GetFileNameWithoutExtension(f.FileName));
                    }
                }
            }

            if (_membersDB.EditAssessor(assessor))
            {
                // Also update the Person record if exists
                if (assessor.Person != null)
                {
                    // The person row is edited only after the assessor saves. It takes its email
                    // and telephone from the assessor fields, and its address too when one was
                    // posted.
                    assessor.Person.PersonId = assessor.PersonId;
                    assessor.Person.Email = assessor.Email;
                    assessor.Person.Telephone = assessor.Telephone;
                    if (assessor.MemberAddress != null) assessor.Person.Address = assessor.MemberAddress;
                    _personDB.EditPerson(assessor.Person);
                }
                SendToRegister(assessor.AssessorId);
                return RedirectToAction("Index");
            }

            // On failure, no error message is added; only the company list is reloaded before the
            // form is shown again.
            ViewBag.Companies = _companyDB.GetAllCompanies();
            return View(assessor);
        }

        /// <summary>
        /// Builds the name as prefix_ticks plus the original extension, so "cert.pdf" is stored as
        /// "cert_&lt;ticks&gt;.pdf". It returns null for a null or empty file and otherwise the
        /// stored name, which Edit does not use.
        /// </summary>
        private async Task<string> SaveFile(IFormFile file, string dir, string prefix)
        {
            if (file == null || file.Length == 0) return null;
            var ext = Path.GetExtension(file.FileName);
            var filename = $"{prefix}_{DateTime.Now.Ticks}{ext}";
            var filePath = Path.Combine(dir, filename);
            using (var stream = new FileStream(filePath, FileMode.Create))
            {
                await file.CopyToAsync(stream);
            }
            return filename;
        }

        /// <summary>
        /// Reloads the assessor from the store rather than using the posted model, so the register
        /// receives the saved values. It then attaches the linked person, or an empty Person when
        /// none is found, and the assessor's company before calling NewMemberOnEnglandRegister.
        /// Both Create and Edit call this same method.
        /// </summary>
        private void SendToRegister(int assessorId)
        {
            var member = _membersDB.GetAssessorByID(assessorId);
            member.Person = _personDB.GetPersonByID(member.PersonId) ?? new Person();
            new EnglandRegister(_configuration).NewMemberOnEnglandRegister(member, _companyDB.GetCompanyByID(member.CompanyId));
        }

        /// <summary>
        /// The store is called only for a positive id with a non-empty title and non-empty details;
        /// otherwise the JSON reports success false and nothing is written.
        /// </summary>
        [HttpPost]
        public IActionResult AddNote(int assessorId, string title, string details)
        {
            if (assessorId > 0 && !string.IsNullOrEmpty(title) && !string.IsNullOrEmpty(details))
            {
                _membersDB.AddNote(assessorId, title, details);
                return Json(new { success = true });
            }
            return Json(new { success = false, error = "Invalid data" });
        }

        /// <summary>
        /// excludeId is passed straight to CheckAssessorUserName, and the JSON carries only whether
        /// the name exists.
        /// </summary>
        [HttpGet]
        public IActionResult CheckUsername(string username, int excludeId = 0)
        {
            bool exists = _membersDB.CheckAssessorUserName(username, excludeId);
            return Json(new { exists = exists });
        }
    }
}

/*
 * Lets authorised users search, create and edit person records through MemberPersonDB. Search
 * results come back as a DataTable. Index hands that table straight to its view, while SearchJson
 * reshapes it into a JSON list for script callers. Create and Edit follow a GET form, POST save
 * pattern: a successful save redirects to Index, and a failed one re-shows the submitted person so
 * the form keeps its values.
 */
using IxveNor.Classes;
using IxveNor.DB;
using IxveNor.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.AspNetCore.Authorization;

namespace IxveNor.Controllers
{
    [Authorize]
    public class PersonController : Controller
    {
        private readonly MemberPersonDB _personDB;

        public PersonController(MemberPersonDB personDB)
        {
            _personDB = personDB;
        }

        public IActionResult Index(string firstName, string lastName)
        {
            DataTable dt;
            // A search runs only when at least one name is given; with both names blank the view
            // gets an empty DataTable, so the page opens with no rows.
            if (!string.IsNullOrEmpty(firstName) || !string.IsNullOrEmpty(lastName))
            {
                // Null names become empty strings before reaching the database layer, so a
                // last-name-only search still passes two strings.
                dt = _personDB.SearchPerson(firstName ?? "", lastName ?? "");
            }
            else
            {
                dt = new DataTable();
            }

            return View(dt);
        }

        [HttpGet]
        public IActionResult SearchJson(string firstName, string lastName)
        {
            // Unlike Index, this calls SearchPerson even when both names are blank.
            var dt = _personDB.SearchPerson(firstName ?? "", lastName ?? "");
            var list = new List<object>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new
                {
                    personID = row["PersonID"],
                    firstName = row["FirstName"],
                    lastName = row["LastName"],
                    dateOfBirth = row["DateOfBirth"] != DBNull.Value ? Convert.ToDateTime(row["DateOfBirth"]).ToString("yyyy-MM-dd") : ""
                });
            }
            return Json(list);
        }

        [HttpGet]
        public IActionResult Create()
        {
            return View(new Person());
        }

        [HttpPost]
        public IActionResult Create(Person person)
        {
            if (_personDB.AddPerson(person))
            {
                return RedirectToAction("Index");
            }
            return View(person);
        }

        [HttpGet]
        public IActionResult Edit(int id)
        {
            var person = _personDB.GetPersonByID(id);
            // A null from GetPersonByID means no person has that id, and the action answers with
            // 404.
            if (person == null)
            {
                return NotFound();
            }
            return View(person);
        }

        [HttpPost]
        public IActionResult Edit(Person person)
        {
            if (_personDB.EditPerson(person))
            {
                return RedirectToAction("Index");
            }
            return View(person);
        }
    }
}

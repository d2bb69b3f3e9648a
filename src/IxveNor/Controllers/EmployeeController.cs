/*
 * Lets Admin users keep staff logins. Create rejects a taken username, then stores the password
 * encoded with a new salt. Edit starts from the stored record and copies across only the editable
 * fields, so the salt and password stay as they were unless NewPassword is given.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using IxveNor.Classes;
using IxveNor.DB;
using IxveNor.Helper;
using System;

namespace IxveNor.Controllers
{
    /// <summary>
    /// Only users in the Admin role reach any action here.
    /// </summary>
    [Authorize(Roles = "Admin")]
    public class EmployeeController : Controller
    {
        private readonly EmployeesDB _employeesDB;

        public EmployeeController(EmployeesDB employeesDB)
        {
            _employeesDB = employeesDB;
        }

        public IActionResult Index()
        {
            var employees = _employeesDB.GetAllEmployees();
            return View(employees);
        }

        [HttpGet]
        public IActionResult Create()
        {
            return View(new Employees());
        }

        [HttpPost]
        public IActionResult Create(Employees employee)
        {
            // Uniqueness is checked before any encoding, so a duplicate name returns the form with
            // the password still in plain form on the model.
            if (_employeesDB.CheckEmployeeUserName(employee.UserName))
            {
                ModelState.AddModelError("UserName", "Username already exists.");
                return View(employee);
            }

            // Generate salt and encode password
            employee.Salt = Helpers.GenerateSalt(16);
            // The salt is generated first because EncodePassword takes it as an input; both values
            // are stored on the employee.
            employee.Password = Helpers.EncodePassword(employee.Password, employee.Salt);

            if (_employeesDB.AddEmployee(employee))
            {
                return RedirectToAction("Index");
            }

            ModelState.AddModelError("", "Error adding employee.");
            return View(employee);
        }

        [HttpGet]
        public IActionResult Edit(int id)
        {
            var employee = _employeesDB.GetEmployeeByID(id);
            if (employee == null) return NotFound();
            return View(employee);
        }

        [HttpPost]
        public IActionResult Edit(Employees employee, string NewPassword)
        {
            // Changes are applied to the record loaded from the store, so fields not on the form,
            // such as Salt and Password, are not blanked by binding.
            var existing = _employeesDB.GetEmployeeByID(employee.EmployeeID);
            if (existing == null) return NotFound();
            // Uniqueness is checked only when the name actually changes, ignoring case, so editing
            // "jsmith" to "JSmith" passes without a lookup.
            if (!string.Equals(existing.UserName, employee.UserName, StringComparison.OrdinalIgnoreCase) && _employeesDB.CheckEmployeeUserName(employee.UserName))
            {
                ModelState.AddModelError("UserName", "Username already exists.");
                return View(employee);
            }

            existing.FirstName = employee.FirstName;
            existing.LastName = employee.LastName;
            existing.UserName = employee.UserName;
            existing.Active = employee.Active;
            existing.Role = employee.Role;

            if (!string.IsNullOrEmpty(NewPassword))
            {
                // A record with no salt gets one before the new password is encoded with it; an
                // existing salt is reused.
                if (string.IsNullOrEmpty(existing.Salt))
                {
                    existing.Salt = Helpers.GenerateSalt(16);
                }
                existing.Password = Helpers.EncodePassword(NewPassword, existing.Salt);
            }

            if (_employeesDB.EditEmployee(existing))
            {
                return RedirectToAction("Index");
            }

            ModelState.AddModelError("", "Error updating employee.");
            // On failure, the posted employee is shown again, not the updated record.
            return View(employee);
        }
    }
}

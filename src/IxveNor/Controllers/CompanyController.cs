/*
 * Lets any signed-in user list, search, add and edit companies through CompanyDB. Lists come back
 * as a DataTable for the view, and single records as Company objects.
 */
using IxveNor.Classes;
using IxveNor.DB;
using IxveNor.Helper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System;
using System.Data;

namespace IxveNor.Controllers
{
    [Authorize]
    public class CompanyController : Controller
    {
        private readonly CompanyDB _companyDB;

        public CompanyController(CompanyDB companyDB)
        {
            _companyDB = companyDB;
        }

        public IActionResult Index(string searchName)
        {
            DataTable companies;
            // An empty or null search shows every company. The term goes into ViewBag so the
            // search box keeps it.
            if (!string.IsNullOrEmpty(searchName))
            {
                companies = _companyDB.SearchCompanies(searchName);
            }
            else
            {
                companies = _companyDB.GetAllCompanies();
            }
            ViewBag.SearchName = searchName;
            return View(companies);
        }

        [HttpGet]
        public IActionResult Create()
        {
            return View(new Company());
        }

        [HttpPost]
        public IActionResult Create(Company company)
        {
            // Only CompanyDB's result decides success here; false shows the same form again with a
            // general error.
            if (_companyDB.AddCompany(company))
            {
                return RedirectToAction("Index");
            }
            ModelState.AddModelError("", "Error creating company.");
            return View(company);
        }

        [HttpGet]
        public IActionResult Edit(int id)
        {
            var company = _companyDB.GetCompanyByID(id);
            // An unknown id gives 404 rather than an empty form.
            if (company == null) return NotFound();
            return View(company);
        }

        [HttpPost]
        public IActionResult Edit(Company company)
        {
            if (_companyDB.EditCompany(company))
            {
                return RedirectToAction("Index");
            }
            ModelState.AddModelError("", "Error updating company.");
            return View(company);
        }
    }
}

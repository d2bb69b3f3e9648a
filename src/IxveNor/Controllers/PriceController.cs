/*
 * Shows the pricing table together with a company list, and accepts in-place price changes. Index
 * combines PriceDB pricing with companies converted from DataTable rows into CompanyItem objects.
 * Update writes one rate and reports the outcome as a JSON success flag.
 */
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
    public class PriceController : Controller
    {
        private readonly PriceDB _priceDB;
        private readonly CompanyDB _companyDB;

        public PriceController(PriceDB priceDB, CompanyDB companyDB)
        {
            _priceDB = priceDB;
            _companyDB = companyDB;
        }

        public IActionResult Index()
        {
            var viewModel = new PriceViewModel();
            viewModel.Prices = _priceDB.GetAllPricing();
            
            var dtCompanies = _companyDB.GetAllCompanies();
            viewModel.Companies = new List<CompanyItem>();
            // Each row must have CompanyID and CompanyName columns; Convert.ToInt32 throws if the
            // id is DBNull, while a DBNull name converts to an empty string through ToString.
            foreach (DataRow row in dtCompanies.Rows)
            {
                viewModel.Companies.Add(new CompanyItem 
                { 
                    CompanyId = Convert.ToInt32(row["CompanyID"]), 
                    CompanyName = row["CompanyName"].ToString() ?? ""
                });
            }

            return View(viewModel);
        }

        [HttpGet]
        public IActionResult Edit(int companyID)
        {
            return RedirectToAction("Index");
        }

        [HttpPost]
        public IActionResult Update(int companyID, string strandType, double rate)
        {
            // Returns JSON rather than a view, so the caller reads success from the response body;
            // a false from UpdatePrice gives success = false.
            if (_priceDB.UpdatePrice(companyID, strandType, rate, 1))
            {
                return Json(new { success = true });
            }
            return Json(new { success = false });
        }
    }
}

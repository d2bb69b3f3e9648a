/*
 * Serves the signed-in dashboard and the error page. Index asks MembersDB for four counts and
 * packs them into a DashboardViewModel. Error renders the id of the failing request.
 */
using IxveNor.DB;
using IxveNor.Models;
using IxveNor.Classes;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using System.Diagnostics;
using Microsoft.AspNetCore.Authorization;

namespace IxveNor.Controllers
{
    [Authorize]
    public class HomeController : Controller
    {
        private readonly MembersDB _membersDB;

        public HomeController(MembersDB membersDB)
        {
            _membersDB = membersDB;
        }

        public IActionResult Index()
        {
            // Four separate database calls, one per dashboard figure, run on every request with no
            // caching.
            var viewModel = new DashboardViewModel
            {
                ActiveMembers = _membersDB.GetActiveMembersCount(),
                TotalLodgements = _membersDB.GetTotalLodgementsCount(),
                NewCompanies = _membersDB.GetNewCompaniesCount(),
                Cancellations = _membersDB.GetCancellationsCount()
            };

            return View(viewModel);
        }

        public IActionResult Privacy()
        {
            return View();
        }

        /// <summary>
        /// With no location and NoStore set, the response tells clients and proxies not to keep it,
        /// so each error page shows its own request id.
        /// </summary>
        [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
        public IActionResult Error()
        {
            // Prefers the current Activity id used by distributed tracing, and falls back to
            // ASP.NET Core's per-request TraceIdentifier when no activity is running.
            return View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
        }
    }
}

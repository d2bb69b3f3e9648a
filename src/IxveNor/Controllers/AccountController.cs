/*
 * Signs employees in and out with cookie authentication. The POST login looks up the user's salt,
 * encodes the password with it and has EmployeesDB check the pair. On success it writes or deletes
 * a remember-me username cookie and issues a principal with a name and two role claims. The GET
 * login reads that cookie to prefill the form.
 */
using IxveNor.Classes;
using IxveNor.DB;
using IxveNor.Helper;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Security.Claims;

namespace IxveNor.Controllers
{
    public class AccountController : Controller
    {
        private readonly EmployeesDB _employeesDB;

        public AccountController(EmployeesDB employeesDB)
        {
            _employeesDB = employeesDB;
        }

        [HttpGet]
        public IActionResult Login()
        {

            if (User.Identity.IsAuthenticated)
            {
                return RedirectToAction("Index", "Home");
            }

            // This cookie exists only after a remember-me login; it prefills the name and re-ticks
            // the box, never the password.
            if (Request.Cookies.TryGetValue("Zalrevio_RememberMe_User", out string username))
            {
                ViewBag.SavedUsername = username;
                ViewBag.RememberMeChecked = true;
            }

            return View();
        }

        [HttpPost]
        public async Task<IActionResult> Login(string username, string password, bool rememberMe)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                ViewBag.Error = "Please enter both username and password.";
                return View();
            }

            // A null or empty salt counts as an unknown user, so no password is encoded or
            // checked.
            string salt = _employeesDB.GetSaltByUserName(username);

            if (string.IsNullOrEmpty(salt))
            {
                ViewBag.Error = "Invalid username.";
                return View();
            }

            string encodedPassword = Helpers.EncodePassword(password, salt);
            Employees employee = new() { UserName = username, Password = encodedPassword };

            if (_employeesDB.CheckEmployee(employee))
            {
                // These options are used only in the remember-me branch, where the username cookie
                // lives 30 days and is kept from page scripts and cross-site requests.
                var cookieOptions = new CookieOptions
                {
                    Expires = rememberMe ? DateTime.Now.AddDays(30) : DateTime.Now.AddDays(-1),
                    HttpOnly = true,
                    Secure = true,
                    SameSite = SameSiteMode.Strict
                };

                if (rememberMe)
                {

                    Response.Cookies.Append("Zalrevio_RememberMe_User", username, cookieOptions);
                }
                else
                {

                    Response.Cookies.Delete("Zalrevio_RememberMe_User");
                }


                // Each user gets the fixed User role plus the text of GetEmployeeRole, so checks
                // for either role pass.
                var claims = new List<Claim>
                {
                    new Claim(ClaimTypes.Name, username),
                    new Claim(ClaimTypes.Role, "User"),
                    new Claim(ClaimTypes.Role, _employeesDB.GetEmployeeRole(username).ToString())
                };

                var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);
                // When false, the authentication cookie lasts only for the browser session.
                var authProperties = new AuthenticationProperties
                {
                    IsPersistent = rememberMe,
                };

                await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(claimsIdentity), authProperties);

                return RedirectToAction("Index", "Home");
            }
            else
            {
                ViewBag.Error = "Invalid password.";
                return View();
            }
        }


        public async Task<IActionResult> Logout()
        {
            // The remember-me cookie is left in place, so the login page still prefills the
            // username.
            await HttpContext.SignOutAsync(CookieAuthenticationDefaults.AuthenticationScheme);

            return RedirectToAction("Login");
        }
    }
}

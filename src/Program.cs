/*
 * Configures and starts the MVC web host. It takes the register base address from configuration,
 * registers the database classes for injection and sets up cookie sign-in, then builds the request
 * pipeline that serves controller routes and static assets.
 */
using IxveNor.DB;
using Microsoft.AspNetCore.Authentication.Cookies;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // The null-coalescing fallback keeps the existing static value when the Register:BaseURL
        // key is missing, so the override applies only when it is configured.
        LorreLin.Register.Globals.BaseURL = builder.Configuration["Register:BaseURL"] ?? LorreLin.Register.Globals.BaseURL;
        builder.Services.AddControllersWithViews();
        builder.Services.AddTransient<EmployeesDB>();
        builder.Services.AddTransient<MembersDB>();
        builder.Services.AddTransient<CompanyDB>();
        builder.Services.AddTransient<PriceDB>();
        builder.Services.AddTransient<MemberPersonDB>();
        builder.Services.AddAuthentication("Cookies").AddCookie(options =>
        {
            options.LoginPath = "/Account/Login";
            options.LogoutPath = "/Account/Logout";
            options.ExpireTimeSpan = TimeSpan.FromDays(30);
            // With sliding expiration, a request made after half of the 30-day window has passed
            // reissues the cookie with a fresh expiry.
            options.SlidingExpiration = true;
            options.Cookie.IsEssential = true;
        });

        var app = builder.Build();
        if (!app.Environment.IsDevelopment())
        {
            app.UseExceptionHandler("/Home/Error");
            app.UseHsts();
        }

        app.UseHttpsRedirection();

        app.UseRouting();

        // Authentication must run before authorization so the cookie's user is known when access
        // rules are checked.
        app.UseAuthentication();
        app.UseAuthorization();

        app.MapStaticAssets();

        app.MapControllerRoute(
            name: "default",
            pattern: "{controller=Home}/{action=Index}/{id?}")
            .WithStaticAssets();


        app.Run();
    }
}

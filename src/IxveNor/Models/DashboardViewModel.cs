/*
 * Four whole-number totals for the dashboard; each is zero until set.
 */
namespace IxveNor.Models
{
    public class DashboardViewModel
    {
        public int ActiveMembers { get; set; }
        public int TotalLodgements { get; set; }
        public int NewCompanies { get; set; }
        public int Cancellations { get; set; }
    }
}

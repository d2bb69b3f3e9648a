/*
 * Pairs a table of prices with a list of companies by ID and name; both start empty, not null.
 */
using System.Collections.Generic;
using System.Data;

namespace IxveNor.Models
{
    public class PriceViewModel
    {
        public DataTable Prices { get; set; } = new DataTable();
        public List<CompanyItem> Companies { get; set; } = new List<CompanyItem>();
    }

    public class CompanyItem
    {
        public int CompanyId { get; set; }
        public string CompanyName { get; set; } = string.Empty;
    }
}

/*
 * A plain record of a company with its contact details and one Address; the strings start empty
 * and MainAddress starts as a new Address.
 */
namespace IxveNor.Classes
{
    public class Company
    {
        public int CompanyId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string RegNo { get; set; } = string.Empty;
        public string Website { get; set; } = string.Empty;
        public string Telephone { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public Address MainAddress { get; set; } = new Address();
    }
}

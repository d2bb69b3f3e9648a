/*
 * Defines an employee account whose role is one of two values; a new Employees object starts
 * active with the ViewRecords role and empty strings.
 */
namespace IxveNor.Classes
{
    public enum RoleType
    {
        ViewRecords,
        Admin
    }

    public class Employees
    {
        public int EmployeeID { get; set; }
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Salt { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        public RoleType Role { get; set; } = RoleType.ViewRecords;
    }
}

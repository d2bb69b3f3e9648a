/*
 * Plain records for a person and a postal address, with no logic; the strings start empty and
 * Active starts true. Address is also the type of Company.MainAddress, so a change to it affects
 * both people and companies.
 */
using System;

namespace IxveNor.Classes
{
    public class Person
    {
        public int PersonId { get; set; }
        public string FirstName { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string MiddleName { get; set; } = string.Empty;
        public string Prefix { get; set; } = string.Empty;
        public string Suffix { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Telephone { get; set; } = string.Empty;
        public string Specialisms { get; set; } = string.Empty;
        // DateTime.MinValue stands for "no date of birth" (stored as NULL by MemberPersonDB).
        public DateTime DateOfBirth { get; set; } = DateTime.MinValue;
        public bool Active { get; set; } = true;
        /// <summary>
        /// Starts as an empty Address, so its lines can be read on a new Person before one is
        /// assigned.
        /// </summary>
        public Address Address { get; set; } = new Address();
    }

    public class Address
    {
        public string AddressLine1 { get; set; } = string.Empty;
        public string AddressLine2 { get; set; } = string.Empty;
        public string AddressLine3 { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string Postcode { get; set; } = string.Empty;
    }
}

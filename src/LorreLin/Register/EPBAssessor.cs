/*
 * Holds the assessor record that EnglandRegister fills in and passes to
 * RegisterFunctions.ManageAssessor. It mixes properties and public fields. The nested contact,
 * qualification and company parts stay null until a caller assigns them. The date of birth is kept
 * as a formatted string, and each qualification holds a status word such as ACTIVE or INACTIVE.
 */
namespace LorreLin.Register
{
    public class EPBAssessor
    {
        public string firstName { get; set; }

        public string lastName { get; set; }

        public string middleNames { get; set; }

        public string dateOfBirth { get; set; }

        /// <summary>
        /// EnglandRegister fills this from the member's postcode or the company's postcode. It
        /// leaves it null when neither applies, and sets it to an empty string when every
        /// qualification is INACTIVE.
        /// </summary>
        public string searchResultsComparisonPostcode;

        public Contact contactDetails;

        public Qualification qualifications;

        public companyDetail companyDetails;

        public class Contact
        {
            public string telephoneNumber { get; set; }

            public string email { get; set; }
        }

        public class companyDetail
        {
            public string companyRegNo;

            public string companyAddressLine1;

            public string companyAddressLine2;

            public string companyAddressLine3;

            public string companyTown;


            public string companyPostcode;


            public string companyWebsite;

            public string companyTelephoneNumber;

            public string companyEmail;

            public string companyName;        
        }

        public class Qualification
        {
            public string domesticSap;

            public string domesticRdSap;

            public string nonDomesticSp3;

            public string nonDomesticCc4;

            public string nonDomesticDec;

            public string nonDomesticNos3;

            public string nonDomesticNos4;

            public string nonDomesticNos5;

            public string gda;
        }
    }
}

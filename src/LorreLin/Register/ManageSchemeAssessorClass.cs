/*
 * Describes an assessor as held under a scheme, with nested parts for registration, address,
 * contact, qualifications and company. Every nested part is created by its initializer, so the
 * read-only pass-through properties, such as email, name and domesticSap, can be read on a new
 * instance without null checks. The date of birth is a DateTime here, whereas EPBAssessor holds it
 * as a string. Data holds a list of these records.
 */
using RegisterLibrary;
using System;

namespace LorreLin.Register
{
    public class ManageSchemeAssessorClass
    {
        public string firstName { get; set; }

        public string lastName { get; set; }

        public string middleNames { get; set; }

        public string schemeAssessorId { get; set; }

        public DateTime dateOfBirth { get; set; }

        public string searchResultsComparisonPostcode { get; set; }

        /// <summary>
        /// The setters accept null. After a part is replaced with null, its pass-through getters
        /// below throw NullReferenceException.
        /// </summary>
        public registered registeredBy { get; set; } = new registered();

        /// <summary>
        /// Inside this class, the name AddressRequest resolves to the nested class defined below,
        /// not to the one declared at namespace level.
        /// </summary>
        public AddressRequest address { get; set; }= new AddressRequest();
        public Contact contactDetails { get; set; } = new Contact();
        public Qualification qualifications { get; set; } = new Qualification();

        /// <summary>
        /// The nested Company has only website, telephone, email and name, so it cannot hold a
        /// registration number or address lines.
        /// </summary>
        public Company companyDetails { get; set; } = new Company();




        /// <summary>
        /// These properties have no setters and read through to the nested objects. For example,
        /// setting qualifications.domesticSap to "ACTIVE" makes domesticSap return "ACTIVE".
        /// </summary>
        public string email { get { return contactDetails.email; } }
        public string telephoneNumber { get { return contactDetails.telephoneNumber; } }
        /// <summary>
        /// The name comes from the registering body held in registeredBy, not from the assessor's
        /// own names.
        /// </summary>
        public string name { get { return registeredBy.name; } }

        public string domesticSap { get { return qualifications.domesticSap; } }

        public string nonDomesticNos4 { get { return qualifications.nonDomesticNos4; } }

        public string nonDomesticNos5 { get { return qualifications.nonDomesticNos5; } }

        public string nonDomesticSp3 { get { return qualifications.nonDomesticSp3; } }

        public string domesticRdSap { get { return qualifications.domesticRdSap; } }

        public string gda { get { return qualifications.gda; } }

        public string nonDomesticCc4 { get { return qualifications.nonDomesticCc4; } }

        public string nonDomesticDec { get { return qualifications.nonDomesticDec; } }

        public string nonDomesticNos3 { get { return qualifications.nonDomesticNos3; } }

        [Serializable]
        public class Contact
        {
            public string telephoneNumber { get; set; }

            public string email { get; set; }
        }
        

        [Serializable]
        public class registered
        {

            public string name { get; set; }

            public string schemeId { get; set; }
        }

        [Serializable]
        public class Qualification
        {

            public string domesticSap { get; set; }

            public string domesticRdSap { get; set; }

            public string nonDomesticSp3 { get; set; }

            public string nonDomesticCc4 { get; set; }

            public string nonDomesticDec { get; set; }

            public string nonDomesticNos3 { get; set; }

            public string nonDomesticNos4 { get; set; }

            public string nonDomesticNos5 { get; set; }

            public string gda { get; set; }
            
        }

        [Serializable]
        public class AddressRequest
        {

            public string postcode { get; set; }

            public string buildingNameNumber { get; set; }

            public string street { get; set; }

            public string town { get; set; }

            public string addressId { get; set; }

            public string addressType { get; set; }
        }

        [Serializable]
        public class Company
        {

            public string companyWebsite { get; set; }

            public string companyTelephoneNumber { get; set; }

            public string companyEmail { get; set; }

            public string companyName { get; set; }

        }
    }
}

/*
 * Describes an assessor record with nested parts for registration, address, contact,
 * qualifications and company. The constructor creates each nested part, so a new instance has no
 * null parts. The top-level qualification properties are their own settable storage, not
 * pass-throughs, so a value must be written to whichever copy the consumer reads. Here the company
 * part holds only a name.
 */
using IxveNor.Classes;
using System;

namespace RegisterLibrary
{
    [Serializable]
    public class ManageAssessorClass
    {
        public string firstName { get; set; }

        public string lastName { get; set; }

        public string middleNames { get; set; }

        public string schemeAssessorId { get; set; }

        public DateTime dateOfBirth { get; set; }

        public string searchResultsComparisonPostcode { get; set; }
        public AddressRequest address { get; set; }
        public Registered registeredBy { get; set; }
        public Contact contactDetails { get; set; }
        public Qualification qualifications { get; set; }
        public Company companyDetails { get; set; }


        /// <summary>
        /// These properties are separate from qualifications. For example, setting
        /// qualifications.nonDomesticDec to "ACTIVE" leaves nonDomesticDec null, and the reverse is
        /// also true.
        /// </summary>
        public string domesticSap { get; set; }

        public string domesticRdSap { get; set; }

        public string nonDomesticSp3 { get; set; }

        public string nonDomesticCc4 { get; set; }

        public string nonDomesticDec { get; set; }

        public string nonDomesticNos3 { get; set; }

        public string nonDomesticNos4 { get; set; }

        public string nonDomesticNos5 { get; set; }

        public string gda { get; set; }

        /// <summary>
        /// All five nested parts are created here. Any of them can later be set to null through its
        /// public setter.
        /// </summary>
        public ManageAssessorClass()
        {
            address = new AddressRequest();
            registeredBy = new Registered();
            contactDetails = new Contact();
            qualifications = new Qualification();
            companyDetails = new Company();
        }

        [Serializable]
        public class Contact
        {
            public string telephoneNumber { get; set; }

            public string email { get; set; }
        }
        

        [Serializable]
        public class Registered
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

            /// <summary>
            /// Only the company name can be held here; there are no fields for website, telephone,
            /// email or address.
            /// </summary>
            public string name { get; set; }

        }
    }
}

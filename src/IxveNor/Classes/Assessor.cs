/*
 * Plain data classes describing an assessor record and everything attached to it: strands with
 * join and renewal dates, notes, suspensions and a set of document flags. Every string starts as
 * an empty string, and every nested object or list is created when the class is constructed. A
 * freshly built Assessor can therefore be read or bound without null checks on those members. Most
 * DateTime members default to the moment of construction, so an unset date reads as "now" rather
 * than DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace IxveNor.Classes
{
    /// <summary>
    /// Aggregate for one assessor: scalar identity and contact fields, plus a nested person,
    /// address, documents, qualifications, status, two insurance records and the note and
    /// suspension lists.
    /// </summary>
    public class Assessor
    {
        public int AssessorId { get; set; }
        public int PersonId { get; set; }
        public int CompanyId { get; set; }
        public string AssessorNo { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string Saltvalue { get; set; } = string.Empty;
        public bool PersonalAddressOnRegister { get; set; }
        public DateTime CertificationDate { get; set; } = DateTime.Now;
        public string Email { get; set; } = string.Empty;
        public string Telephone { get; set; } = string.Empty;
        /// <summary>
        /// Active starts true, so a new Assessor counts as active unless a caller sets it to false.
        /// </summary>
        public bool Active { get; set; } = true;
        public bool ZalrevioInsurance { get; set; }
        
        // Nested Objects
        public Person Person { get; set; } = new Person();
        public Address MemberAddress { get; set; } = new Address();
        public List<Strand> Strands { get; set; } = new List<Strand>();
        public AssessorDocuments Documents { get; set; } = new AssessorDocuments();
        public AssessorQualifications AssessorQualifications { get; set; } = new AssessorQualifications();
        public AssessorStatuses AssessorStatus { get; set; } = new AssessorStatuses();
        public Insurance ComInsurance { get; set; } = new Insurance();
        public Insurance DomInsurance { get; set; } = new Insurance();
        public List<AssessorNote> NotesList { get; set; } = new List<AssessorNote>();
        public List<AssessorSuspension> Suspensions { get; set; } = new List<AssessorSuspension>();
    }

    public class Strand
    {
        public int StrandId { get; set; }
        public string StrandType { get; set; } = string.Empty;
        public DateTime JoinedDate { get; set; } = DateTime.Now;
        public DateTime RenewalDate { get; set; } = DateTime.Now;
        public string TrainedBy { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, unlike JoinedDate and RenewalDate, so a strand can carry no previous renewal
        /// date at all.
        /// </summary>
        public DateTime? PreviousRenewalDate { get; set; }
        public bool IsSelected { get; set; }
    }

    public class AssessorNote
    {
        public int NoteId { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Details { get; set; } = string.Empty;
        public DateTime DateAdded { get; set; } = DateTime.Now;
        public string AddedBy { get; set; } = string.Empty;
    }

    public class AssessorSuspension
    {
        public int SuspensionId { get; set; }
        public string Reason { get; set; } = string.Empty;
        /// <summary>
        /// StartDate has no initializer and so defaults to DateTime.MinValue, while EndDate stays
        /// null until an end is set.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Status { get; set; } = string.Empty;
    }

    /// <summary>
    /// One boolean per document kind, all false until set.
    /// </summary>
    public class AssessorDocuments
    {
        public bool Photo { get; set; }
        public bool InsurancePolicy { get; set; }
        public bool CRB { get; set; }
        public bool AgreementForm { get; set; }
        public bool CodeOfConduct { get; set; }
        public bool Qualification { get; set; }
        public bool Passport_DrivingLicense { get; set; }
    }
}

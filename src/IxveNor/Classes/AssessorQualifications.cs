/*
 * Plain data classes with settable properties and no logic: qualification flags with their Apel
 * flags and dates, one status string per qualification, and an insurance policy record. The tests
 * post form fields named AssessorQualifications.SAP, AssessorStatus.statusSAP and
 * DomInsurance.Cost, so renaming a property here also changes the form field names those pages
 * bind.
 */
using System;

namespace IxveNor.Classes
{
    public class AssessorQualifications
    {
        public bool NOS3 { get; set; }
        public bool NOS4 { get; set; }
        public bool NOS5 { get; set; }
        public bool Pub { get; set; }
        public bool SAP { get; set; }
        public bool AC3 { get; set; }
        public bool AC4 { get; set; }

        /// <summary>
        /// The Apel flags do not pair one-to-one with the flags above: Sp3Apel and DECApel have no
        /// plain flag, and Pub and AC3 have no Apel flag.
        /// </summary>
        public bool NOS3Apel { get; set; }
        public bool NOS4Apel { get; set; }
        public bool NOS5Apel { get; set; }
        public bool Sp3Apel { get; set; }
        public bool AC4Apel { get; set; }
        public bool DECApel { get; set; }
        public bool SAPApel { get; set; }

        /// <summary>
        /// Nullable, so a missing date stays null instead of taking a default DateTime.
        /// </summary>
        public DateTime? NOS3ApelDate { get; set; }
        public DateTime? NOS4ApelDate { get; set; }
        public DateTime? NOS5ApelDate { get; set; }
        public DateTime? SP3ApelDate { get; set; }
        public DateTime? AC4ApelDate { get; set; }
        public DateTime? DECApelDate { get; set; }
        public DateTime? SAPApelDate { get; set; }
    }

    /// <summary>
    /// Register status per qualification: Registered, Inactive, Struck-Off or Suspended.
    /// </summary>
    public class AssessorStatuses
    {
        public string statusSAP { get; set; } = string.Empty;
        public string statusLevel3 { get; set; } = string.Empty;
        public string statusLevel4 { get; set; } = string.Empty;
        public string statusLevel5 { get; set; } = string.Empty;
        public string statusDEC { get; set; } = string.Empty;
        public string statusSP3 { get; set; } = string.Empty;
        public string statusAC4 { get; set; } = string.Empty;
    }

    public class Insurance
    {
        public int InsuranceId { get; set; }
        /// <summary>
        /// Both dates default to the moment the object is built, not to an empty value.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Now;
        public DateTime EndDate { get; set; } = DateTime.Now;
        public string Insurer { get; set; } = string.Empty;
        public string PolicyNo { get; set; } = string.Empty;
        /// <summary>
        /// The cover limits are free text, so a value such as 1000000 is kept exactly as typed.
        /// </summary>
        public string PILimit { get; set; } = string.Empty;
        public string PLLimit { get; set; } = string.Empty;
        public bool Active { get; set; } = true;
        public decimal Cost { get; set; }
    }
}

/*
 * Converts a member and an optional company into an EPBAssessor and hands it, with the member's
 * assessor number, to RegisterFunctions.ManageAssessor. The record is built in order: personal
 * fields, a comparison postcode taken from the member or the company, contact details, company
 * details, then one status word per qualification. Nothing is sent unless at least one of the SAP,
 * Pub, NOS3 or AC3 flags is set. The stored configuration is used only to create the
 * RegisterFunctions instance for each call.
 */
using LorreLin.Register;
using IxveNor.Classes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Web;
using System.Xml.Serialization;

namespace LorreLin.Register
{
    public class EnglandRegister
    {
        private readonly IConfiguration _configuration;
        public EnglandRegister(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Create a new assessor in the select register assessor list
        /// </summary>
        /// <param name="Member">Assessor details</param>
        public void NewMemberOnEnglandRegister(Assessor Member, Company CompanyDetails)
        {
            //Set values for new EPB Assessor
            EPBAssessor ThisAssessor = new EPBAssessor();
            // Person, MemberAddress, AssessorQualifications and AssessorStatus are dereferenced
            // without checks, so they must not be null.
            ThisAssessor.firstName = Member.Person.FirstName;
            ThisAssessor.lastName = Member.Person.LastName;
            // For example, a birth date of 3 March 1980 becomes "1980-03-03".
            ThisAssessor.dateOfBirth = Member.Person.DateOfBirth.ToString("yyyy-MM-dd");
            // Middle names are never taken from the member; the field is always sent as an empty
            // string rather than null.
            ThisAssessor.middleNames = "";

            //If there is no postcode set. get that of the comapny its linked too
            if (String.IsNullOrWhiteSpace(Member.MemberAddress.Postcode))
            {
                // Trace of the cases when the member's postcode is blank: with no company, the
                // postcode stays null; with a company and PersonalAddressOnRegister true, it stays
                // null; with a company and PersonalAddressOnRegister false, the company's
                // main-address postcode is used.
                if (CompanyDetails != null)
                {
                    // only passes the company postcode if the assessor's personal address is not shown on the register
                    if (!Member.PersonalAddressOnRegister)
                    {
                        // MainAddress is dereferenced here outside any try block, so it must be
                        // non-null on this path.
                        ThisAssessor.searchResultsComparisonPostcode = CompanyDetails.MainAddress.Postcode;
                    }
                }
            }
            else
            {
                // Reached only for a non-blank postcode. A whitespace-only value such as " "
                // counts as blank and takes the company branch above.
                ThisAssessor.searchResultsComparisonPostcode = Member.MemberAddress.Postcode;
            }

            //Contact details
            ThisAssessor.contactDetails = new EPBAssessor.Contact();
            ThisAssessor.contactDetails.email = Member.Email;
            ThisAssessor.contactDetails.telephoneNumber = Member.Telephone;

            //Qualifiations
            ThisAssessor.qualifications = new EPBAssessor.Qualification();
            bool QualificationFound = false;
            // Only these four flags open the gate. For example, a member with only NOS4 set leaves
            // QualificationFound false, so no record is built or sent.
            if (Member.AssessorQualifications.SAP | Member.AssessorQualifications.Pub | Member.AssessorQualifications.NOS3 | Member.AssessorQualifications.AC3)
            {
                QualificationFound = true;
            }

            //Only add if there is at least one qualifation
            if (QualificationFound)
            {
                ThisAssessor.companyDetails = new EPBAssessor.companyDetail();
                // With no company, companyDetails is still created, but every field in it stays
                // null.
                ThisAssessor.companyDetails.companyRegNo = CompanyDetails?.RegNo;

                if (CompanyDetails != null)
                {
                    // The outer try swallows failures from the website, telephone, email and name
                    // lines. A failure there stops copying the fields that follow it.
                    try {
                    if (CompanyDetails != null)
                    {
                        // A failure while copying the address, such as a null MainAddress, is
                        // swallowed here. Copying then continues with the website and the fields
                        // after it.
                        try {
                            ThisAssessor.companyDetails.companyAddressLine1 = CompanyDetails.MainAddress.AddressLine1;
                        ThisAssessor.companyDetails.companyAddressLine2 = CompanyDetails.MainAddress.AddressLine2;
                        ThisAssessor.companyDetails.companyAddressLine3 = CompanyDetails.MainAddress.AddressLine3;
                        ThisAssessor.companyDetails.companyTown = CompanyDetails.MainAddress.City;
                        ThisAssessor.companyDetails.companyPostcode = CompanyDetails.MainAddress.Postcode; } catch (Exception e) { }
                    }
                        ThisAssessor.companyDetails.companyWebsite = CompanyDetails.Website;
                        ThisAssessor.companyDetails.companyTelephoneNumber = CompanyDetails.Telephone;
                        ThisAssessor.companyDetails.companyEmail = CompanyDetails.Email;
                        ThisAssessor.companyDetails.companyName = CompanyDetails.Name; } catch (Exception ed) { }
                }

                //Set to inactive unless activated below
                ThisAssessor.qualifications.gda = "INACTIVE";
                ThisAssessor.qualifications.domesticRdSap = "INACTIVE";

                //If applicable add SAP
                if (Member.AssessorQualifications.SAP)
                {
                    // String.Equals is ordinal and case-sensitive, so "registered" or a value
                    // outside the four listed, such as "Pending", leaves domesticSap null. A null
                    // status throws NullReferenceException, which is not caught anywhere in this
                    // method.
                    if (Member.AssessorStatus.statusSAP.Equals("Registered")) { ThisAssessor.qualifications.domesticSap = "ACTIVE"; }
                    if (Member.AssessorStatus.statusSAP.Equals("Inactive")) { ThisAssessor.qualifications.domesticSap = "INACTIVE"; }
                    if (Member.AssessorStatus.statusSAP.Equals("Struck-Off")) { ThisAssessor.qualifications.domesticSap = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusSAP.Equals("Suspended")) { ThisAssessor.qualifications.domesticSap = "SUSPENDED"; }
                }
                else
                {
                    // When the flag is off, the status text is ignored and the qualification is
                    // sent as INACTIVE.
                    ThisAssessor.qualifications.domesticSap = "INACTIVE";
                }

                //If applicable add DEC
                if (Member.AssessorQualifications.Pub)
                {
                    // The Pub flag is read against statusDEC and fills nonDomesticDec.
                    if (Member.AssessorStatus.statusDEC.Equals("Registered")) { ThisAssessor.qualifications.nonDomesticDec = "ACTIVE"; }
                    if (Member.AssessorStatus.statusDEC.Equals("Inactive")) { ThisAssessor.qualifications.nonDomesticDec = "INACTIVE"; }
                    if (Member.AssessorStatus.statusDEC.Equals("Struck-Off")) { ThisAssessor.qualifications.nonDomesticDec = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusDEC.Equals("Suspended")) { ThisAssessor.qualifications.nonDomesticDec = "SUSPENDED"; }
                }
                else
                {
                    ThisAssessor.qualifications.nonDomesticDec = "INACTIVE";
                }

                //If applicable add NOS3
                if (Member.AssessorQualifications.NOS3)
                {
                    // The NOS3 flag is read against statusLevel3.
                    if (Member.AssessorStatus.statusLevel3.Equals("Registered")) { ThisAssessor.qualifications.nonDomesticNos3 = "ACTIVE"; }
                    if (Member.AssessorStatus.statusLevel3.Equals("Inactive")) { ThisAssessor.qualifications.nonDomesticNos3 = "INACTIVE"; }
                    if (Member.AssessorStatus.statusLevel3.Equals("Struck-Off")) { ThisAssessor.qualifications.nonDomesticNos3 = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusLevel3.Equals("Suspended")) { ThisAssessor.qualifications.nonDomesticNos3 = "SUSPENDED"; }
                }
                else
                {
                    ThisAssessor.qualifications.nonDomesticNos3 = "INACTIVE";
                }

                //If applicable add NOS4
                if (Member.AssessorQualifications.NOS4)
                {
                    // NOS4 can reach this point only if one of the four gate flags is also set.
                    if (Member.AssessorStatus.statusLevel4.Equals("Registered")) { ThisAssessor.qualifications.nonDomesticNos4 = "ACTIVE"; }
                    if (Member.AssessorStatus.statusLevel4.Equals("Inactive")) { ThisAssessor.qualifications.nonDomesticNos4 = "INACTIVE"; }
                    if (Member.AssessorStatus.statusLevel4.Equals("Struck-Off")) { ThisAssessor.qualifications.nonDomesticNos4 = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusLevel4.Equals("Suspended")) { ThisAssessor.qualifications.nonDomesticNos4 = "SUSPENDED"; }
                }
                else
                {
                    ThisAssessor.qualifications.nonDomesticNos4 = "INACTIVE";
                }

                //If applicable add NOS5
                if (Member.AssessorQualifications.NOS5)
                {
                    if (Member.AssessorStatus.statusLevel5.Equals("Registered")) { ThisAssessor.qualifications.nonDomesticNos5 = "ACTIVE"; }
                    if (Member.AssessorStatus.statusLevel5.Equals("Inactive")) { ThisAssessor.qualifications.nonDomesticNos5 = "INACTIVE"; }
                    if (Member.AssessorStatus.statusLevel5.Equals("Struck-Off")) { ThisAssessor.qualifications.nonDomesticNos5 = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusLevel5.Equals("Suspended")) { ThisAssessor.qualifications.nonDomesticNos5 = "SUSPENDED"; }
                }
                else
                {
                    ThisAssessor.qualifications.nonDomesticNos5 = "INACTIVE";
                }

                //If applicable add AC3
                if (Member.AssessorQualifications.AC3)
                {
                    // The AC3 flag is read against statusSP3 and fills nonDomesticSp3.
                    if (Member.AssessorStatus.statusSP3.Equals("Registered")) { ThisAssessor.qualifications.nonDomesticSp3 = "ACTIVE"; }
                    if (Member.AssessorStatus.statusSP3.Equals("Inactive")) { ThisAssessor.qualifications.nonDomesticSp3 = "INACTIVE"; }
                    if (Member.AssessorStatus.statusSP3.Equals("Struck-Off")) { ThisAssessor.qualifications.nonDomesticSp3 = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusSP3.Equals("Suspended")) { ThisAssessor.qualifications.nonDomesticSp3 = "SUSPENDED"; }
                }
                else
                {
                    ThisAssessor.qualifications.nonDomesticSp3 = "INACTIVE";
                }

                //If applicable add AC4
                if (Member.AssessorQualifications.AC4)
                {
                    // The AC4 flag is read against statusAC4 and fills nonDomesticCc4.
                    if (Member.AssessorStatus.statusAC4.Equals("Registered")) { ThisAssessor.qualifications.nonDomesticCc4 = "ACTIVE"; }
                    if (Member.AssessorStatus.statusAC4.Equals("Inactive")) { ThisAssessor.qualifications.nonDomesticCc4 = "INACTIVE"; }
                    if (Member.AssessorStatus.statusAC4.Equals("Struck-Off")) { ThisAssessor.qualifications.nonDomesticCc4 = "STRUCKOFF"; }
                    if (Member.AssessorStatus.statusAC4.Equals("Suspended")) { ThisAssessor.qualifications.nonDomesticCc4 = "SUSPENDED"; }
                }
                else
                {
                    ThisAssessor.qualifications.nonDomesticCc4 = "INACTIVE";
                }

                //Clear this field when no qualifications added
                try
                {
                    // gda is not part of this test, and domesticRdSap is always INACTIVE, so the
                    // result depends on the other seven values. For example, SAP set with status
                    // "Inactive" and no other flag makes all seven INACTIVE, and the postcode is
                    // cleared. A SUSPENDED value, or a null left by an unmatched status, keeps the
                    // postcode.
                    if (ThisAssessor.qualifications.nonDomesticCc4 == "INACTIVE" & ThisAssessor.qualifications.nonDomesticSp3 == "INACTIVE" & ThisAssessor.qualifications.nonDomesticNos5 == "INACTIVE" & ThisAssessor.qualifications.nonDomesticNos4 == "INACTIVE" & ThisAssessor.qualifications.nonDomesticNos3 == "INACTIVE" & ThisAssessor.qualifications.nonDomesticDec == "INACTIVE" & ThisAssessor.qualifications.domesticSap == "INACTIVE" & ThisAssessor.qualifications.domesticRdSap == "INACTIVE")
                    {
                        // The postcode is set to an empty string, not null, so the field is still
                        // present.
                        ThisAssessor.searchResultsComparisonPostcode = "";
                    }
                }
                catch (Exception e) { }

                //Create assessor and job ref
                // The member's assessor number is passed alongside the built record.
                new RegisterFunctions(_configuration).ManageAssessor(ThisAssessor, Member.AssessorNo);
            }
        }
    }
}

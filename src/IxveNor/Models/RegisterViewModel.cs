using System;
using System.Collections.Generic;
using LorreLin.Register;
using RegisterLibrary;

namespace IxveNor.Models
{
    /// <summary>
    /// One page in three parts chosen by ActiveTab: "single", "batch" or "status".
    /// </summary>
    public class RegisterViewModel
    {
        public string ActiveTab { get; set; } = "single";
        public string SearchAssessorNo { get; set; }
        public ManageAssessorClass SingleResult { get; set; }
        public List<ManageAssessorClass> AllResults { get; set; }
        public string StatusFirstName { get; set; }
        public string StatusLastName { get; set; }
        public DateTime? StatusDOB { get; set; }
        public List<ManageSchemeAssessorClass> StatusResults { get; set; }
    }
}

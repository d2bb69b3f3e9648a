/*
 * View model data only: search criteria with a DataTable of results, plus the lists and choices
 * for suspending an assessor, and two small item classes for its drop-down lists. The collections
 * and the table start empty, so a view can enumerate them before any search or load.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace IxveNor.Models
{
    /// <summary>
    /// Serves both the assessor search (Search* and Results) and the suspension form.
    /// </summary>
    public class AssessorViewModel
    {
        public string SearchFirstName { get; set; }
        public string SearchLastName { get; set; }
        public DateTime? SearchDOB { get; set; }
        public string SearchAssessorNo { get; set; }
        public DataTable Results { get; set; } = new DataTable();

        public List<AssessorDropdownItem> AssessorsList { get; set; } = new List<AssessorDropdownItem>();
        public List<SuspensionReasonItem> SuspensionReasons { get; set; } = new List<SuspensionReasonItem>();
        public int SelectedAssessorId { get; set; }
        public int SelectedSuspensionReasonId { get; set; }
        /// <summary>
        /// A plain DateTime, so an unset value is DateTime.MinValue, not null.
        /// </summary>
        public DateTime DateSuspended { get; set; }
        public bool SuspendSAP { get; set; }
        public bool SuspendDEC { get; set; }
        public bool SuspendCommercial { get; set; }
        public bool SuspendAirCon { get; set; }
    }

    public class AssessorDropdownItem
    {
        public int AssessorId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
    }

    public class SuspensionReasonItem
    {
        public int ReasonId { get; set; }
        public string ReasonText { get; set; } = string.Empty;
    }
}

/*
 * Wraps a list of scheme assessor records under a member named data, which starts empty.
 */
using System;
using System.Collections.Generic;

namespace LorreLin.Register
{
    [Serializable]
    public class Data
    {
        public List<ManageSchemeAssessorClass> data { get; set; } = new List<ManageSchemeAssessorClass>();
    }
}

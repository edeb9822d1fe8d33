/*
 * A candidate in a session's attendance, carrying presence, agency code and the session's start
 * and end dates.
 */
using System;

namespace MIVOTOR.Models
{
    public class Candidate
    {
        public string Name { get; set; }
        public string MSPIN { get; set; }
        public bool IsPresent { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string AgencyCode { get; set; }
    }
}

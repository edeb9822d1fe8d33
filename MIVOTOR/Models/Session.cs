/*
 * A training session with its program and faculty. ProgramInfo and FacultyInfo hold text shown to
 * the user, and Faculty_Id links the session to a Faculty; in the tests, 0 means no faculty.
 */
using System;

namespace MIVOTOR.Models
{
    public class Session
    {
        public string SessionID { get; set; }
        public string ProgramInfo { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Duration { get; set; }
        public string ProgramCode { get; set; }
        public string ProgramName { get; set; }
        public int User_Id { get; set; }
        public int Faculty_Id { get; set; }
        public string FacultyInfo { get; set; }
    }
}

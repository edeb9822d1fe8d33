/*
 * A trainer who can be assigned to a session by Faculty_Id.
 */
namespace MIVOTOR.Models
{
    public class Faculty
    {
        public int Faculty_Id { get; set; }
        public string FacultyCode { get; set; }
        public string FacultyName { get; set; }
    }
}

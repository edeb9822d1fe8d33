/*
 * The signed-in user, of whom only the agency id is kept.
 */
namespace MIVOTOR.Models
{
    public class User
    {
        public int Agency_Id { get; set; }
    }
}

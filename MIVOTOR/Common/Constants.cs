/*
 * Gathers the back end's endpoint URLs and the signed-in user. Each URL is a computed property, so
 * it is rebuilt from BASE_URL on every read, and a later change of BASE_URL redirects all further
 * requests. The URLs ending in ? expect a query string to be appended. The user lives on one
 * shared instance, which getInstance creates on its first call.
 */
using MIVOTOR.Models;

namespace MIVOTOR.Common
{
    public class Constants
    {
        /// <summary>
        /// The back end's address; every URL below is built from it.
        /// </summary>
        public static string BASE_URL = "http://localhost:5080/";

        public static string LOGIN_URL => BASE_URL + "api/Login";
        public static string FORGOT_URL => BASE_URL + "api/ForgotPassword?";
        public static string GET_SESSION_LIST_URL => BASE_URL + "api/Sessions?";
        public static string GET_FACULTY_LIST_URL => BASE_URL + "api/Faculty?";
        public static string UPDATE_FACULTY_URL => BASE_URL + "api/UpdateFaculty";
        public static string GET_CANDIDATE_LIST_URL => BASE_URL + "api/Candidates?";
        public static string UPDATE_ATTENDANCE_URL => BASE_URL + "api/UpdateAttendance";

        static Constants instance;

        public static Constants getInstance()
        {
            if (instance == null)
            {
                instance = new Constants();
            }
            return instance;
        }

        public User CurrentUser { get; set; }
    }
}

/*
 * Gives a cached user's first and last name with a space between them, or "" for an unknown id.
 */
namespace SBase
{
    public class GarletorUsers
    {
        public static string getUserFirstLastName(int pUserID)
        {
            GarletorUser tUser = GarletorCache.Users.Find(a => a.UserID == pUserID);
            return tUser == null ? "" : tUser.Firstname + " " + tUser.Lastname;
        }
    }
}

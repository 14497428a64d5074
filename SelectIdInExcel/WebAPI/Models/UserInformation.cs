/*
 * The signed-in user as the web API's api/users/me answers it (JSON, read with Newtonsoft.Json,
 * whose property names match regardless of case).
 */
namespace SelectIdInExcel.WebAPI.Models
{
    public class UserInformation
    {
        public string Name { get; set; }
        public string Email { get; set; }
    }
}

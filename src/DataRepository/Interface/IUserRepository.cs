/*
 * Contract of the user store. Most methods answer a ResponseMessage code as an int. Login instead
 * returns a JSON object carrying the code and contact references, and ResetPasswordRequestAddEdit
 * an ApiResponse with the reset key.
 */
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Authentication.DataRepository.Interface
{
    public interface IUserRepository
    {
        Task<JObject> Login(User user);
        Task<int> CompanySwitch(CompanySwitcher companySwitcher);
        Task<int> ChangePassword(User user);
        Task<ApiResponse> ResetPasswordRequestAddEdit(User user);
        Task<int> AddUser(User user);
        Task<int> EditUser(User user);
        Task<int> UpdateUserStatus(User user, string activityBy, string activityFrom);
        void LogData(string url, string request, IRestResponse response);
    }
}

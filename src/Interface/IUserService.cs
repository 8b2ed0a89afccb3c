/*
 * Contract for account operations: login, company switching, password change, forgotten-password
 * email and reset, and adding, editing or changing the status of users. Every method
 * asynchronously returns an ApiResponse that carries a code, a message and an optional payload.
 */
using System.Threading.Tasks;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;

namespace Authentication.BusinessService.Interface
{
    public interface IUserService
    {
        Task<ApiResponse> Authenticate(User user);
        Task<ApiResponse> CompanySwitch(CompanySwitcher companySwitcher);
        Task<ApiResponse> ChangePassword(User user);
        Task<ApiResponse> AddUser(User user);
        Task<ApiResponse> EditUser(User user);
        Task<ApiResponse> ForgetPassword(User user, string baseUrl, string resetType);
        Task<ApiResponse> ResetPassword(User user);
        Task<ApiResponse> UpdateUserStatus(User user, string activityBy, string activityFrom);
    }
}

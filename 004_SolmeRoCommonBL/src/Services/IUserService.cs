/*
 * Contract for user management. It covers the current user with a change event, loading by ID or
 * name, saving, deleting and setting passwords. It also covers login with an error message, role
 * lists, admin checks and capping active users at a count.
 */
using System;
using System.Collections.Generic;
using SolmeRo.CommonBL.Data.Types;

namespace SolmeRo.CommonBL.Services
{
    public interface IUserService
    {
        event EventHandler<UserLoginArgs> CurrentUserChanged;

        User CurrentUser { get; }
        void Delete(User user);
        void DisableActiveUserCountToLimit(int maxUserCount);

        List<User> GetAllUser();

        User GetFirstTimeAdminUser();

        List<string> GetUserRoles();

        void InitUserRoles(List<string> userRoles);

        bool IsAdmin(User user);

        bool IsSingleAdmin(User user);

        bool IsUniqueUserName(string userName);
        
        User Load(Guid id);

        User Load(string userName);

        bool Login(string userName, string password, out string error);

        void ReloadCurrentUser();

        void Save(User user);

        void SetPassword(User user, string password, bool saveUser=true);
    }
}

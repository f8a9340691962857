/*
 * Declares user management: login with an error message passed out on failure, password setting,
 * loading by Guid or name, saving and deleting users, and role lists. Callers can check admin
 * status, get a first-time admin user and cap the number of active users. It tracks the current
 * user and raises an event when that user changes.
 */
using System.Collections.Generic;
using SolmeRo.Common.Data.Types;

namespace SolmeRo.Common.Interfaces;

public interface IUserService
{
    User? CurrentUser { get; }

    event EventHandler<UserLoginArgs> CurrentUserChanged;

    bool Login(string userName, string password, out string error);

    /// <summary>
    /// Setting saveUser to false changes the password on the object without persisting it.
    /// </summary>
    void SetPassword(User user, string password, bool saveUser = true);

    List<User> GetAllUser();

    User? Load(Guid id);

    User? Load(string userName);

    void Save(User user);

    void Delete(User user);

    bool IsAdmin(User user);

    bool IsSingleAdmin(User user);

    User GetFirstTimeAdminUser();

    void InitUserRoles(List<string> userRoles);

    List<string> GetUserRoles();

    bool IsUniqueUserName(string userName);

    void ReloadCurrentUser();

    void DisableActiveUserCountToLimit(int maxUserCount);
}

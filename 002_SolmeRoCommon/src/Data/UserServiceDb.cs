/*
 * Wraps the generic data access for User records. Login looks the name up, rejects inactive users,
 * then checks the password through PasswordHelper; on success it replaces CurrentUser and raises
 * CurrentUserChanged with both the old and the new user. The remaining methods load, save and
 * delete users, answer admin questions, and limit the number of active users, while the role list
 * is only held in memory.
 */
using SolmeRo.Common.Data.Types;
using SolmeRo.Common.Interfaces;

namespace SolmeRo.Common.Data;

public class UserServiceDb : IUserService
{
    private readonly IGenericAccess<User> _access;
    private List<string> _userRoles;

    public event EventHandler<UserLoginArgs> CurrentUserChanged;
    public User CurrentUser { get; private set; }

    public UserServiceDb(IDataStorage storage)
    {

        _access = storage.GetGenericAccess<User>();


    }


    public bool Login(string userName, string password, out string error)
    {
        error = string.Empty;
        // If several rows share the name, only the first one returned is checked.
        var user = _access.GetWhere(u => u.UserName.Equals(userName)).FirstOrDefault();
        if (user == null)
        {
            error = @"Der Benutzername ist unbekannt";
            return false;
        }

        if (!user.Active)
        {
            error = @"Der Benutzer ist deaktiviert";
            return false;
        }

        if (PasswordHelper.VerifyPassword(password, user.PasswordHash, user.PasswordSalt))
        {
            // The previous user is kept so the event can report both sides; on the first login
            // oldUser is null.
            var oldUser = CurrentUser;
            CurrentUser = user;
            CurrentUserChanged?.Invoke(this, new UserLoginArgs() { newUser = CurrentUser, oldUser = oldUser });
            return true;
        }

        error = @"Das Passwort ist falsch";
        return false;
    }

    public void SetPassword(User user, string password, bool saveUser = true)
    {
        // The hash call returns its salt through the out parameter, and both are stored. With
        // saveUser false, only the object in memory changes.
        var password_hash = PasswordHelper.HashPasword(password, out var salt);
        user.PasswordHash = password_hash;
        user.PasswordSalt = salt;

        if (saveUser)
        {
            Save(user);
        }
    }

    public List<User> GetAllUser()
    {
        return _access.GetItemsWhereOrderBy(u => true, u => u.UserName);
    }

    public User Load(Guid id)
    {
        return _access.GetItem(id);
    }

    public User Load(string userName)
    {
        return _access.GetItemsWhereOrderBy(u => u.UserName.Equals(userName), u => u.UserName).FirstOrDefault();
    }

    public void Save(User user)
    {
        _access.Save(user);
    }

    public void Delete(User user)
    {
        _access.Delete(user);
    }

    public bool IsAdmin(User user)
    {
        if (user == null) { return false; }
        return user.IsAdmin;
    }

    public bool IsSingleAdmin(User user)
    {
        if (!this.IsAdmin(user)) { return false; }
        // Only active admins count. The result is true when exactly one remains and it has the
        // same ID as the given user.
        var adminUsers = GetAllUser().Where(u => IsAdmin(u) && u.Active).ToList();

        return adminUsers.Count == 1 && adminUsers[0].ID == user.ID;
    }

    public User GetFirstTimeAdminUser()
    {
        var admin = new User()
        {
            Active = true,
            UserName = "admin",
            Abbreviation = "ADMIN",
            IsAdmin = true,
            ForceNewPassword = true
        };
        Save(admin);

        return admin;
    }

    public void InitUserRoles(List<string> userRoles)
    {
        _userRoles = userRoles;
    }

    public List<string> GetUserRoles()
    {
        return _userRoles;
    }

    public bool IsUniqueUserName(string userName)
    {
        return _access.GetItemsWhereOrderBy(u => u.UserName.Equals(userName), u => u.ID).ToList().Count <= 0;
    }

    public void ReloadCurrentUser()
    {
        if (CurrentUser == null) { return; }

        // Replaces CurrentUser with a fresh copy from storage without raising CurrentUserChanged.
        CurrentUser = Load(CurrentUser.ID);
    }

    public void DisableActiveUserCountToLimit(int maxUserCount)
    {
        // Users named "admin" in any letter case are skipped, so they are never counted or
        // disabled. Admins sort first; admins share DateTime.MinValue, so only non-admins are
        // ordered oldest first. Example with maxUserCount 2 and the order admin B, older C, newer
        // D: B and C stay active and D is disabled.
        var sortedUsers = this.GetAllUser().Where(u => u.Active && u.UserName.ToLower() != "admin")
            .OrderByDescending(u => u.IsAdmin).ThenBy(item => !item.IsAdmin ? item.Created : DateTime.MinValue).ToList();

        var count = 0;
        foreach (var user in sortedUsers)
        {
            count++;
            if (count > maxUserCount)
            {
                user.Active = false;
                Save(user);
            }
        }
    }
}

/*
 * Manages application users held in a generic data store: login against a salted password hash,
 * password setting, lookups, saving and deleting, and admin and activation rules. A successful
 * Login replaces CurrentUser and raises CurrentUserChanged with the old and the new user, while
 * ReloadCurrentUser refreshes it from the store without raising the event. Role names are kept in
 * memory only, set by InitUserRoles and returned by GetUserRoles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolmeRo.CommonBL.Data.Interface;
using SolmeRo.CommonBL.Data.Types;

namespace SolmeRo.CommonBL.Services;

public class UserServiceDb : IUserService
{
    /// <summary>
    /// Typed store access obtained once from the IDataStorage given to the constructor; every query
    /// and write in this class goes through it.
    /// </summary>
    private readonly IGenericAccess<User> _access;
    /// <summary>
    /// Null until InitUserRoles runs; GetUserRoles hands back this same list reference.
    /// </summary>
    private List<string> _userRoles;

    public UserServiceDb(IDataStorage storage)
    {
        _access = storage.GetGenericAccess<User>();
    }

    /// <summary>
    ///     Bei Erfolg wird der User als current gesetzt.
    /// </summary>
    public bool Login(string userName, string password, out string error)
    {
        error = string.Empty;
        // Checks run in a fixed order (unknown name, deactivated, wrong password), and each
        // failure returns false with its own message while CurrentUser stays as it was.
        var newUser = _access.GetWhere(u => u.UserName.Equals(userName)).FirstOrDefault();
        if (newUser == null)
        {
            error = "Der Benutzername ist unbekannt";
            return false;
        }
        if (!newUser.Active)
        {
            error = "Der Benutzer ist deaktiviert";
            return false;
        }
        if (PasswordHelper.VerifyPassword(password, newUser.PasswordHash, newUser.PasswordSalt))
        {
            var oldUser = CurrentUser;
            CurrentUser = newUser;

            // notify of change
            CurrentUserChanged?.Invoke(this, new UserLoginArgs { newUser = CurrentUser, oldUser = oldUser });

            return true;
        }

        error = "Das Passwort ist falsch";
        return false;
    }

    public void SetPassword(User user, string password, bool saveUser = true)
    {
        string hash, salt;
        // Each call produces a fresh salt, so setting the same password twice stores different
        // hash and salt pairs; pass saveUser false to write the user later.
        hash = PasswordHelper.HashPasword(password, out salt);
        user.PasswordHash = hash;
        user.PasswordSalt = salt;
        if (saveUser) Save(user);
    }

    public User CurrentUser { get; private set; }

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
        if (user == null) return false;

        return user.IsAdmin;
    }

    public bool IsSingleAdmin(User user)
    {
        if (!IsAdmin(user)) return false;

        // Only active admins count, and the given user is matched by ID: with admin A active and
        // admin B inactive, IsSingleAdmin(A) is true.
        var _admins = GetAllUser().Where(u => IsAdmin(u) && u.Active).ToList();
        return _admins.Count == 1 && _admins[0].ID == user.ID;
    }

    public User GetFirstTimeAdminUser()
    {
        // Each call creates and saves a further user; no hash or salt is set here, and
        // ForceNewPassword is true.
        var user = new User
        {
            Active = true,
            UserName = "admin",
            Abbreviation = "ADMIN",
            IsAdmin = true,
            ForceNewPassword = true
        };

        Save(user);
        return user;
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
        var users = _access.GetItemsWhereOrderBy(u => u.UserName.Equals(userName), u => u.ID).ToList();
        return users.Count <= 0;
    }

    public void ReloadCurrentUser()
    {
        if (CurrentUser == null) return;

        CurrentUser = Load(CurrentUser.ID);
    }

    /// <summary>
    ///     Setzt alle User deaktiv, die über dem Max-Limit sind. Alle Admin-User haben Vorrang.
    /// </summary>
    public void DisableActiveUserCountToLimit(int maxUserCount)
    {
        // Users named admin in any casing are skipped and never count against the limit. Admins
        // come first, then non-admins ordered oldest Created first, and everyone past maxUserCount
        // is deactivated and saved. Example with limit 2: admin-flagged B and non-admins C
        // (created before D) leave B and C active, and D is deactivated.
        var userToDisable = GetAllUser()
            .Where(u => u.Active && u.UserName.ToLower() != "admin")
            .OrderByDescending(u => u.IsAdmin)
            .ThenBy(item => !item.IsAdmin ? item.Created : DateTime.MinValue).ToList();

        var count = 0;
        foreach (var user in userToDisable)
        {
            count++;
            if (count <= maxUserCount) continue;

            user.Active = false;
            Save(user);
        }
    }

    #region event

    public event EventHandler<UserLoginArgs> CurrentUserChanged;

    #endregion
}

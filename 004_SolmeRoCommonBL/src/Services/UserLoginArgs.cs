/*
 * Event payload holding an old and a new user, either of which may be null.
 */
using SolmeRo.CommonBL.Data.Types;

namespace SolmeRo.CommonBL.Services;

public class UserLoginArgs : EventArgs
{
    public User? oldUser { get; set; }
    public User? newUser { get; set; }
}

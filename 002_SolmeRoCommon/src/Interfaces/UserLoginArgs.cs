/*
 * Event data carrying the previous and the new user of a login change.
 */
using SolmeRo.Common.Data.Types;

namespace SolmeRo.Common.Interfaces;

public class UserLoginArgs : EventArgs
{
    public User oldUser { get; set; }
    public User newUser { get; set; }
}

using System;

namespace SolmeRo.Common.Emailer;

/// <summary>
/// Raised for invalid send arguments; wraps an optional inner cause.
/// </summary>
public class EmailerException : Exception
{
    public EmailerException(string message, Exception? e = null) : base(message, e)
    {
    }
}

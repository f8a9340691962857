/*
 * Exception type for data-layer failures, with a message and an optional inner cause.
 */
using System;

namespace SolmeRo.Common.Data;

public class DbException : Exception
{
    public DbException(string message, Exception? e = null) : base(message, e)
    {
    }
}

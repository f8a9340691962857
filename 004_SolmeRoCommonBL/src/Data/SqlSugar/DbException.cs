/*
 * Exception raised by the SqlSugar access layer, wrapping the original exception when one is
 * given.
 */
using System;

namespace SolmeRo.CommonBL.Data.SqlSugar
{
    public class DbException : Exception
    {
        public DbException(string message, Exception? e = null) : base(message, e)
        {
        }
    }
}

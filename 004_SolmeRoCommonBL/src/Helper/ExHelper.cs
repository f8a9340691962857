/*
 * Concatenates a message with the messages of an exception and all its inner exceptions, separated
 * by " | ". An empty message starts with the outermost exception's message.
 */
using System;

namespace SolmeRo.CommonBL.Helper
{
    public static class ExHelper
    {
        public static string GetExtendedMessage(string msg, Exception e)
        {
            Exception ex = e;
            while (ex != null)
            {
                if (String.IsNullOrEmpty(msg))
                {
                    msg = ex.Message ?? "";
                }
                else
                {
                    msg += " | " + ex.Message;
                }

                ex = ex.InnerException;
            }

            return msg;
        }
    }
}

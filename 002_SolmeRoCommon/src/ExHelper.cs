/*
 * Joins the caller's message with the messages of an exception and each of its inner exceptions,
 * separated by pipes, into one string.
 */
using System;

namespace SolmeRo.Common;

/// <summary>
/// 异常处理帮助类
/// </summary>
public static class ExHelper
{
    /// <summary>
    /// 获取扩展的异常消息
    /// </summary>
    /// <param name="e"></param>
    /// <param name="msg"></param>
    /// <returns></returns>
    public static string GetExtendedMessage(string msg, Exception e)
    {
        for (Exception inner = e; inner is not null; inner = inner.InnerException)
        {
            // An empty prefix takes the first message alone, so no separator leads the result.
            if (string.IsNullOrEmpty(msg))
            {
                msg = inner.Message ?? string.Empty;
            }
            else
            {
                msg += " | " + inner.Message;
            }
        }
        return msg;
    }
}

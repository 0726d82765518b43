/*
 * Writes an exception's full text, its type, message and stack trace, to standard error.
 */
using System;

namespace NormeLor.Frame.Core.Common.Helper
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// 将异常写到标准错误
        /// </summary>
        public static void LogException(Exception ex)
        {
            Console.Error.WriteLine(ex);
        }
    }
}

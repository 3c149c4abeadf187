/*
 * Sends program log messages to one shared ILog logger. Write logs at INFO and WriteException logs
 * at ERROR, and each message is first prefixed with the calling file and method found on the
 * stack. UnInit is meant to run once, at program exit, after the last message. LogLevel lists the
 * levels from ALL at 0 up to OFF at 6.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace RENVEBEX.Base
{
    public enum LogLevel
    {
        [Item("All")]
        ALL = 0,
        [Item("DEBUG")]
        DEBUG,
        [Item("INFO")]
        INFO,
        [Item("WARN")]
        WARN,
        [Item("ERROR")]
        ERROR,
        [Item("FATAL")]
        FATAL,
        [Item("OFF")]
        OFF
    }

    public static class LogHelper
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every call.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(Assembly.GetCallingAssembly().FullName);

        #region Public methods

        public static List<string> GetAllLogPath()
        {
            return logger.GetAllLogFilePath();
        }

        public static void Write(string msg)
        {
            string log = AppendStackInfo(msg);
            logger.Log(LogLevel.INFO, log);
        }

        /// <summary>
        /// Values fill the placeholders of msg. Null becomes "Null", and reference types other than
        /// string become empty. For example, Write("n={0}{1}", 5, null) logs "n=5Null".
        /// </summary>
        public static void Write(string msg, params object[] values)
        {
            string log = AppendStackInfo(string.Format(msg, MakeValueAvailable(values)));
            logger.Log(LogLevel.INFO, log);
        }

        public static void WriteException(Exception ex)
        {
            // Exception.ToString includes the type, message, stack trace and any inner exceptions.
            string log = AppendStackInfo(ex.ToString());
            logger.Log(LogLevel.ERROR, log);
        }

        public static void WriteException(Exception ex, string msg)
        {
            // For example, WriteException(ex, "Start Exception!") logs "Start Exception!: "
            // followed by the full exception text.
            string log = AppendStackInfo(msg + ": " + ex.ToString());
            logger.Log(LogLevel.ERROR, log);
        }
        public static void UnInit()
        {
            logger.UnInit();//释放线程锁
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Builds a new array, so the caller's values are left untouched.
        /// </summary>
        private static object[] MakeValueAvailable(params object[] values)
        {
            object[] result = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = GetParameterInfo(values[i]);
            }
            return result;
        }

        //获取传递的参数信息
        private static string GetParameterInfo(object value)
        {
            StringBuilder builder = new StringBuilder();
            if (value != null)
            {
                var type = value.GetType();
                if (type.IsValueType)
                {
                    // Value types are written with their own ToString output.
                    builder.Append(value);
                }
                else if (type == typeof(string))
                {
                    builder.Append(value);
                }
            }
            else
            {
                builder.Append("Null");
            }

            //remove "\0" characters
            builder.Replace("\0", "");
            return builder.ToString();
        }

        private static string AppendStackInfo(string msg)
        {
            try
            {
                // Skipping two frames passes over this method and the public Write or
                // WriteException method, which leaves the method that called the logger.
                StackTrace st = new StackTrace(new StackFrame(2, true));
                StackFrame sf = st.GetFrame(0);
                string fileName = sf.GetFileName();
                // GetFileName returns a full path; for "...\App.xaml.cs" this yields "App.xaml",
                // so the prefix becomes "App.xaml.OnStartup() ".
                if (fileName.Contains("."))
                {
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                }
                string newMsg = string.Format("{0}.{1}() ", fileName, sf.GetMethod().Name) + msg;
                return newMsg;
            }
            catch (Exception)
            {
                // When there is no source file information, GetFileName returns null and the
                // Contains call throws, so the message is logged without the prefix.
                return msg;
            }
        }

        #endregion
    }
}

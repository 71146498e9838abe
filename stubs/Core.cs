// Stand-in of the Welririx platform (Welririx.Core): a small replacement with only the members that the
// billing applets call, written for this project. It is not the platform itself.
namespace Welririx.Core.Logging
{
    /// <summary>
    /// How serious a Result is; an Error result has failed.
    /// </summary>
    public enum ResultSeverity
    {
        Error
    }
}

namespace Welririx.Core
{
    using System;
    using System.Collections.Generic;
    using System.Resources;
    using Welririx.Core.AccessControl;
    using Welririx.Core.Business;
    using Welririx.Core.Logging;

    /// <summary>
    /// The outcome of a call: success, or failed with the messages of every failure added to it.
    /// A Result never changes; + gives a new one.
    /// </summary>
    public class Result
    {
        public static readonly Result Success = new Result(false, new string[0]);

        private readonly bool m_bFailed;
        private readonly string[] m_aMessages;

        private Result(bool p_bFailed, string[] p_aMessages)
        {
            m_bFailed = p_bFailed;
            m_aMessages = p_aMessages;
        }

        public Result(object p_oSource, long p_lCode, ResultSeverity p_severity, string p_sMessage)
            : this(p_severity == ResultSeverity.Error,
                new string[] { (p_oSource == null ? "" : p_oSource.GetType().Name) + " [" + p_lCode + "]: " + p_sMessage })
        {
        }

        public Result(object p_oSource, long p_lCode, ResultSeverity p_severity, Exception p_exception)
            : this(p_oSource, p_lCode, p_severity, p_exception.GetType().Name + ": " + p_exception.Message)
        {
        }

        public bool HasFailed { get { return m_bFailed; } }

        public bool IsSuccess { get { return !m_bFailed; } }

        public static Result operator +(Result p_left, Result p_right)
        {
            List<string> l_lstMessages = new List<string>(p_left.m_aMessages);
            l_lstMessages.AddRange(p_right.m_aMessages);
            return new Result(p_left.m_bFailed || p_right.m_bFailed, l_lstMessages.ToArray());
        }

        public override string ToString()
        {
            return IsSuccess ? "Success" : "Failed: " + string.Join(" | ", m_aMessages);
        }
    }

    /// <summary>
    /// Carries a failed Result out of a call that cannot return one.
    /// </summary>
    public class ResultException : Exception
    {
        public ResultException(Result p_result) : base(p_result.ToString())
        {
        }
    }

    public static class NullDefault
    {
        public const int IntDefault = 0;
    }

    public enum DataType
    {
        Integer,
        String,
        Date,
        Currency
    }

    /// <summary>
    /// Casts that treat null and DBNull as the null default.
    /// </summary>
    public static class Converter
    {
        public static int CastToInt(object p_oValue)
        {
            return p_oValue == null || p_oValue is DBNull ? NullDefault.IntDefault : Convert.ToInt32(p_oValue);
        }

        public static string CastToString(object p_oValue)
        {
            return p_oValue == null || p_oValue is DBNull ? null : Convert.ToString(p_oValue);
        }
    }

    /// <summary>
    /// The server's shared services: components by moniker, the string table and the database.
    /// </summary>
    public static class ServerApplication
    {
        private static readonly LocalStrings m_strings = new LocalStrings();

        /// <summary>
        /// The SQLite database of the business components, set by the host.
        /// </summary>
        public static string ConnectionString { get; set; }

        public static LocalStrings Strings { get { return m_strings; } }

        /// <summary>
        /// Creates the class whose full name is the moniker, from the loaded assemblies, for the user;
        /// null when no such class is loaded.
        /// </summary>
        public static object NewComponent(string p_sMoniker, IAccessUser p_user)
        {
            foreach (System.Reflection.Assembly l_assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type l_type = l_assembly.GetType(p_sMoniker);
                if (l_type != null)
                {
                    object l_oComponent = Activator.CreateInstance(l_type);
                    BusinessComponent l_business = l_oComponent as BusinessComponent;
                    if (l_business != null)
                        l_business.User = p_user;
                    return l_oComponent;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The string table: each class's strings are the resources embedded under its full name.
    /// </summary>
    public class LocalStrings
    {
        /// <summary>
        /// Reads string p_sId of the owner's class; leaves p_sText as it is when there is none.
        /// </summary>
        public Result LoadLocalString(ref string p_sText, object p_oOwner, string p_sId)
        {
            Type l_type = p_oOwner.GetType();
            if (Array.IndexOf(l_type.Assembly.GetManifestResourceNames(), l_type.FullName + ".resources") >= 0)
            {
                string l_sText = new ResourceManager(l_type).GetString(p_sId);
                if (l_sText != null)
                    p_sText = l_sText;
            }
            return Result.Success;
        }
    }
}

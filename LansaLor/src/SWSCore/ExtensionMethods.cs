using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using MelneRex;

namespace LansaLor.SWSCore
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Loads the user control at the virtual path (with its markup), then runs the constructor
        /// of its code-behind class that takes the given arguments on it.
        /// </summary>
        public static Control LoadControl(Page page, string virtualPath, params object[] constructorArgs)
        {
            var control = page.LoadControl(virtualPath);
            var codeBehind = control.GetType().BaseType;
            var constructor = codeBehind.GetConstructor(constructorArgs.Select(a => a.GetType()).ToArray());
            if (constructor == null)
                throw new LansaLorException("The user control has no constructor for these arguments.").AddData("virtualPath", virtualPath);
            constructor.Invoke(control, constructorArgs);
            return control;
        }

        public static void HandleError(this Exception error)
        {
            AppErrors.HandleError(error);
        }

        public static string GetErrorMsg(this Exception error)
        {
            return Util.GetErrorMsg(error);
        }

        /// <summary>Makes a decimal parameter a SQL Server money value.</summary>
        public static IDbDataParameter ConfigureDecimalAsMoney(this IDbDataParameter parameter)
        {
            var sqlParameter = parameter as SqlParameter;
            if (sqlParameter != null)
                sqlParameter.SqlDbType = SqlDbType.Money;
            parameter.Precision = 19;
            parameter.Scale = 4;
            return parameter;
        }

        /// <summary>
        /// Joins the values with the delimiter; without includeSpaceInDelimiter the delimiter's
        /// spaces are dropped.
        /// </summary>
        public static string ToStringList(this IEnumerable<string> values, string delimiter = ",", bool includeSpaceInDelimiter = false)
        {
            return string.Join(includeSpaceInDelimiter ? delimiter : delimiter.Trim(), values);
        }
    }
}

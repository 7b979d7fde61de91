// Stand-in for the maker's exception library (custom_exception.CCustomException and the namespace
// nsexceptionhandler), which is not to be had. It holds only what this library calls: the error ID
// goes into Source as "ID|application", the shape that CEncode's catch blocks write.
using System;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace custom_exception
{
    public class CCustomException : Exception
    {
        public CCustomException(uint errorID, string application, string location, string stackTrace)
            : base(location + Environment.NewLine + stackTrace)
        {
            Source = errorID.ToString() + "|" + application;
        }

        public static bool CheckErrorIDExsists(Exception ex)
        {
            return ex.Source != null && Regex.IsMatch(ex.Source, @"^\d+\|");
        }

        public static void Rethrow(Exception ex)
        {
            ExceptionDispatchInfo.Capture(ex).Throw();
        }
    }
}

namespace nsexceptionhandler
{
}

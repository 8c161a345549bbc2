// Stand-in for the pendant's DRAVEVIO.Robotics.Dcl error reporting: reports to standard error.
using System;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics.Dcl
{
    public class GeneralException : Exception
    {
    }

    public static class ExceptionHelp
    {
        /// <summary>Reports, then rethrows the same exception with its type and stack kept.</summary>
        public static void GenerateException(object sender, string method, Exception exc, params string[] info)
        {
            Report(sender, method, exc, info);
            ExceptionDispatchInfo.Capture(exc).Throw();
        }

        public static void ReThrowException(object sender, string method, Exception exc)
        {
            ExceptionDispatchInfo.Capture(exc).Throw();
        }

        public static void HandleException(object sender, string method, Exception exc)
        {
            Report(sender, method, exc);
        }

        public static void TraceHandledSystemExceptions(object sender, string method, Exception exc, params string[] info)
        {
            Report(sender, method, exc, info);
        }

        private static void Report(object sender, string method, Exception exc, params string[] info)
        {
            string source = sender == null ? string.Empty : sender.GetType().Name + ".";
            Console.Error.WriteLine("{0}{1}: {2}: {3}{4}", source, method, exc.GetType().Name, exc.Message, string.Concat(info));
        }
    }

    public static class NetTrace
    {
        public static void Write(string format, params object[] args)
        {
            Console.Error.Write(args.Length == 0 ? format : string.Format(format, args));
        }
    }
}

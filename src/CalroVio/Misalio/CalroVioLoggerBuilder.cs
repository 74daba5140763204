/*
 * Hands out loggers from LoggerFactory, named after the calling type or shared by the whole app.
 */
using System.Diagnostics;
using Services;

namespace Misalio
{
    public class CalroVioLoggerBuilder
    {
        internal static Logger Get() 
        {
            try
            {
                // Frame 0 is Get itself, so frame 1 is its caller, and that method's ReflectedType
                // names the logger.
                return LoggerFactory<CalroVioLoggerBuilder>.GetLogger(new StackTrace().GetFrame(1).GetMethod().ReflectedType);
            }
            catch
            {
                // If the stack walk throws for any reason, the shared logger is used instead.
                return Shared;
            }
        }

        internal static readonly Logger Shared = LoggerFactory<CalroVioLoggerBuilder>.GetLogger<CalroVioLoggerBuilder>();

        public static void Init(params LogTarget[] targets) 
        {
            LoggerFactory<ServicesLoggerBuilder>.Init(targets);
        }

    }
}

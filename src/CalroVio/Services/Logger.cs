/*
 * A small logging layer. Each Logger carries a source name and writes every message to all targets
 * of its library's LoggerFactory. Those targets start as one console target until Init replaces
 * them.
 */
namespace Services
{
    public enum LogLevel
    {
        Info,
        Error,
    }

    /// <summary>Where log lines go.</summary>
    public abstract class LogTarget
    {
        public abstract void Write(LogLevel level, string source, string message);
    }

    public sealed class ConsoleLogTarget : LogTarget
    {
        public override void Write(LogLevel level, string source, string message)
        {
            Console.Error.WriteLine($"{level} {source}: {message}");
        }
    }

    public class Logger
    {
        readonly string _source;
        readonly Func<LogTarget[]> _targets;

        internal Logger(string source, Func<LogTarget[]> targets)
        {
            _source = source;
            // The targets are read through a delegate on every write, so a Logger created before
            // Init still writes to the targets that Init sets later.
            _targets = targets;
        }

        public void Info(object message) => Write(LogLevel.Info, message);

        public void Error(object error) => Write(LogLevel.Error, error);

        void Write(LogLevel level, object message)
        {
            foreach (var target in _targets())
                target.Write(level, _source, message?.ToString() ?? "");
        }
    }

    /// <summary>Loggers of one library, writing to the targets that the library was initialised with.</summary>
    public static class LoggerFactory<TLibrary>
    {
        /// <summary>
        /// This static field exists separately for each closed generic type, so each TLibrary keeps
        /// its own list of targets.
        /// </summary>
        static LogTarget[] _targets = [new ConsoleLogTarget()];

        public static void Init(params LogTarget[] targets) => _targets = targets;

        /// <summary>
        /// The source name is the type's simple name, or TLibrary's name when type is null.
        /// </summary>
        public static Logger GetLogger(Type? type) => new(type?.Name ?? typeof(TLibrary).Name, () => _targets);

        public static Logger GetLogger<T>() => GetLogger(typeof(T));
    }

    public class ServicesLoggerBuilder
    {
    }
}

// Stand-in for Serilog.Sinks.Xamarin (not served): the Android log sink. Each event goes to the
// device log, standard error, as a logcat line "<level letter>/<tag>: <text>", the tag being the
// event's source context (the logger's category) as on Android.
using System;
using System.IO;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;

namespace Serilog
{
    public static class LoggerConfigurationXamarinExtensions
    {
        private const string DefaultAndroidLogOutputTemplate = "[{Level}] {Message:l}{NewLine:l}{Exception:l}";

        /// <summary>Writes log events to the device log.</summary>
        public static LoggerConfiguration AndroidLog(
            this LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum,
            string outputTemplate = DefaultAndroidLogOutputTemplate)
        {
            if (sinkConfiguration == null)
                throw new ArgumentNullException(nameof(sinkConfiguration));

            var formatter = new MessageTemplateTextFormatter(outputTemplate);
            return sinkConfiguration.Sink(new Sinks.Xamarin.AndroidLogSink(formatter), restrictedToMinimumLevel);
        }
    }
}

namespace Serilog.Sinks.Xamarin
{
    public class AndroidLogSink : ILogEventSink
    {
        private static readonly object Gate = new object();
        private readonly ITextFormatter _textFormatter;

        public AndroidLogSink(ITextFormatter textFormatter)
        {
            _textFormatter = textFormatter ?? throw new ArgumentNullException(nameof(textFormatter));
        }

        public void Emit(LogEvent logEvent)
        {
            var text = new StringWriter();
            _textFormatter.Format(logEvent, text);

            var tag = logEvent.Properties.TryGetValue(Constants.SourceContextPropertyName, out var context)
                ? context.ToString("l", null)
                : string.Empty;

            // One logcat line per line of the rendered event (an exception's stack runs over several).
            var level = Letter(logEvent.Level);
            var lines = text.ToString().TrimEnd('\r', '\n').Split('\n');
            lock (Gate)
            {
                foreach (var line in lines)
                    Console.Error.WriteLine(level + "/" + tag + ": " + line.TrimEnd('\r'));
            }
        }

        private static char Letter(LogEventLevel level)
        {
            switch (level)
            {
                case LogEventLevel.Verbose:
                    return 'V';
                case LogEventLevel.Debug:
                    return 'D';
                case LogEventLevel.Information:
                    return 'I';
                case LogEventLevel.Warning:
                    return 'W';
                case LogEventLevel.Error:
                    return 'E';
                default:
                    // Fatal goes to Log.Wtf, shown as an assert-level line.
                    return 'A';
            }
        }
    }
}

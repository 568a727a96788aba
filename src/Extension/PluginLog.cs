/*
 * Extension methods on ILog that prefix each message with the caller's file name, line number and
 * member name, which the compiler fills in through the caller-info attributes, and then append the
 * caller's text and optional data. Data objects are turned into indented JSON, and the finished
 * string goes to log.Info, log.Warn or log.Error. StartMethod and FinishMethod also tag the
 * message with "Start" or "Finish" and the runtime type of the data. The class keeps no state
 * apart from the shared serializer settings, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;


namespace Brarovo.Front.Api.EfstaFr.Extension
{
    internal static class PluginLog
    {
        private const string StartFunction = "Start";
        private const string FinishFunction = "Finish";

        /// <summary>
        /// Ignoring reference loops lets object graphs with back-references be written instead of
        /// throwing, and enums are written by name rather than by number.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new Newtonsoft.Json.Converters.StringEnumConverter() }
        };

        public static void StartMethod(this ILog log, string text = "", object data = null, [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), Message(StartFunction, text, data), log.Info);
        }

        public static void FinishMethod(this ILog log, string text = "", object data = null, [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), Message(FinishFunction, text, data), log.Info);
        }

        public static void DebugInfo(this ILog log, string text = "", object data = null,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            // With null data, Serialize returns an empty string, so the message ends at "text:".
            LogMessage(BaseMessage(functionName, lineNumber, filename), text + ":" + Serialize(data), log.Info);
        }

        /// <summary>
        /// data is boxed when passed to Serialize. A value-type default such as 0 is not null, so
        /// it is still written, giving "text:\n0".
        /// </summary>
        public static void DebugInfo<T>(this ILog log, string text = "", T data = default(T),
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), text + ":" + Serialize(data), log.Info);
        }

        public static void DebugWarn(this ILog log, string text = "", object data = null,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), text + ":" + Serialize(data), log.Warn);
        }

        public static void DebugError(this ILog log, string text, Exception ex,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            // Only one level of inner exception is included. If there is none, that part is an
            // empty line.
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"{text}: ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}{Environment.NewLine} StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        public static void DebugError(this ILog log, Exception ex,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename),
                $"ERROR: {ex.Message}{Environment.NewLine}{ex.InnerException?.Message}  {Environment.NewLine}     StackTrace: {ex?.StackTrace}",
                log.Error);
        }

        /// <summary>
        /// A string plus an Exception binds to the (string, Exception) overload, not this one,
        /// because Exception is more specific than object.
        /// </summary>
        public static void DebugError(this ILog log, string errorText = "", object data = null,
            [System.Runtime.CompilerServices.CallerMemberName] string functionName = "",
            [System.Runtime.CompilerServices.CallerLineNumber] long lineNumber = 0,
            [System.Runtime.CompilerServices.CallerFilePath] string filename = "")
        {
            LogMessage(BaseMessage(functionName, lineNumber, filename), $"{errorText}: ERROR: {errorText}:" + Serialize(data), log.Error);
        }

        private static string Serialize(object data)
        {
            // Returning empty here avoids writing a stray newline or the literal "null" after the
            // colon.
            if (data == null)
            {
                return string.Empty;
            }

            // The leading newline puts the JSON block on its own lines below the message header.
            return "\n" + JsonConvert.SerializeObject(data, _jsonSerializerSettings);
        }

        private static void LogMessage(string baseMessage, string content, Action<string> logMethod)
        {
            // A null delegate means nothing is logged.
            logMethod?.Invoke(baseMessage + " :: " + content);
        }

        private static string BaseMessage(string functionName, long lineNumber, string filename)
        {
            // Path.GetFileName cuts the compile-time full path down to the name, so
            // "/build/src/Foo.cs" becomes "Foo.cs".
            return $"(File: {Path.GetFileName(filename)}, line {lineNumber}), Function:: {functionName}";
        }

        private static string Message(string function, string text, object data)
        {
            var dataString = string.Empty;

            if (data != null)
            {
                // GetType gives the runtime type, so an int of 5 appears as "System.Int32 is:\n5".
                dataString = $"{data.GetType()} is:{Serialize(data)}";
            }

            return function + ":: " + text + ": " + dataString;
        }
    }
}

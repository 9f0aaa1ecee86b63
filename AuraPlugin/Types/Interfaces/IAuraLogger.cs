/*
 * Logging contract with one method per severity, plus a method that takes log events from the
 * client services SDK.
 */
using Avaya.ClientServices;
using System;
using System.Runtime.CompilerServices;

namespace AuraPlugin.Types.Interfaces
{
    public interface IAuraLogger
    {
        void Log_AuraLogMessageEvents(LogMessageEventArgs logMessageEventArgs);
        void LogStarting();
        /// <summary>
        /// The caller-info attributes make the compiler supply the calling file, member and line
        /// when these arguments are omitted, so callers pass only the message.
        /// </summary>
        void Flush([CallerFilePath] string sourceFilePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int sourceLineNumber = -1);
        void LogInfo(string msg, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1);

        void LogWarning(string msg, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1);

        /// <summary>
        /// The optional exception comes right after the message and before the caller-info
        /// parameters, so a call can pass it by position as the second argument.
        /// </summary>
        void LogError(string msg, Exception? ex = null, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1);

        void LogSuccess(string msg, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1);
    }
}

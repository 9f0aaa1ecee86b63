/*
 * Buffers formatted log lines in memory and appends them to a current log file in a directory
 * taken from the app setting reader. It rotates that file by size and trims old archives. Every
 * public entry point and the timer meet on syncLock. The first call that reaches EnsureInitialized
 * reads the directory and limits, puts a system header at the front of the buffer and starts the
 * flush timer, so appSettingReader must be set before the first log, file-list or zip call.
 * FlushToFile empties the buffer on each timer tick, on Flush, on CreateZip and at process exit,
 * and calls RotateIfNeeded before each append.
 */
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Enums;
using AuraPlugin.Types.Interfaces;
using Avaya.ClientServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace AuraPlugin
{
    /// <summary>
    /// Writes the program's log lines to "CurrentLog.log" in the logger directory. Lines are kept in memory
    /// and written by a timer (every LogFlushTimeInSec) or by Flush(). A current file that has reached
    /// LogFileSizeLimitKb is renamed to "AuraPluginLog_{time}.log" and at most LogFilesToHold log files are kept.
    /// Settings are read on the first log line, not before.
    /// </summary>
    public class AuraLogger : IAuraLogger, IAuraLogOperation
    {
        private const string CurrentLogFileName = "CurrentLog.log";
        private const string ArchivedLogFilePrefix = "AuraPluginLog_";
        /// <summary>
        /// Matches both the current file and the archives but not the zip, so the zip is never
        /// listed or packed into itself.
        /// </summary>
        private const string LogFilePattern = "*.log";
        private const string ZipFileName = "AuraPluginLogs.zip";
        private const string SdkSourceName = "SDKManager";
        private const string SeparatorLine = "********************************************************************************";

        public IRuntimeData runtimeDataService { get; set; }
        public IAppSettingReader appSettingReader { get; set; }

        /// <summary>
        /// Guards pendingLines, the lazily read settings and all file work, because callers, the
        /// timer thread and the process-exit handler all reach them. Monitor locks are re-entrant,
        /// so CreateZip can call FlushToFile while already holding this lock.
        /// </summary>
        private readonly object syncLock = new object();
        private readonly List<string> pendingLines = new List<string>();
        private bool initialized;
        private string logDirectory;
        private AuraLoggerConfig loggerConfig;
        /// <summary>
        /// Kept in a field so the timer stays reachable and keeps firing for the life of the
        /// logger.
        /// </summary>
        private Timer flushTimer;

        /// <summary>
        /// Adds the start banner without calling EnsureInitialized. If nothing has been logged yet,
        /// the header inserted later at index 0 lands above this banner.
        /// </summary>
        public void LogStarting()
        {
            lock (syncLock)
            {
                pendingLines.Add(SeparatorLine);
                pendingLines.Add($"{Timestamp()}: ---------- AuraPlugin START ----------");
                pendingLines.Add(SeparatorLine);
            }
        }

        public void Log_AuraLogMessageEvents(LogMessageEventArgs logMessageEventArgs)
        {
            AuraLoggerLevel level;
            // Only Error and Warning keep their weight; any other SDK level is written as INFO.
            switch (logMessageEventArgs.Level)
            {
                case LogLevel.Error:
                    level = AuraLoggerLevel.Error;
                    break;
                case LogLevel.Warning:
                    level = AuraLoggerLevel.Warning;
                    break;
                default:
                    level = AuraLoggerLevel.Info;
                    break;
            }
            // The source slot gets "SDKManager", which has no path separator and so stays whole.
            // The member slot gets the SDK tag and the line number is 0, giving
            // "[SDKManager:0(tag)]".
            WriteLog(level, logMessageEventArgs.Message, SdkSourceName, logMessageEventArgs.Tag, 0);
        }

        public void Flush([CallerFilePath] string sourceFilePath = "",
            [CallerMemberName] string memberName = "",
            [CallerLineNumber] int sourceLineNumber = -1)
        {
            // Writing this line first also initializes the logger, so the flush below has a
            // directory and a config to use.
            WriteLog(AuraLoggerLevel.Info, "Log Flush Requested", sourceFilePath, memberName, sourceLineNumber);
            FlushToFile();
        }

        public void LogInfo(string msg, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1)
        {
            WriteLog(AuraLoggerLevel.Info, msg, sourceFilePath, memberName, sourceLineNumber);
        }

        public void LogWarning(string msg, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1)
        {
            WriteLog(AuraLoggerLevel.Warning, msg, sourceFilePath, memberName, sourceLineNumber);
        }

        public void LogError(string msg, Exception? ex = null, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1)
        {
            if (ex != null)
            {
                // Exception.ToString brings the type, message, stack trace and inner exceptions
                // into the one log line.
                msg = $"{msg} Exception: {ex}";
            }
            WriteLog(AuraLoggerLevel.Error, msg, sourceFilePath, memberName, sourceLineNumber);
        }

        public void LogSuccess(string msg, [CallerFilePath] string sourceFilePath = "",
                [CallerMemberName] string memberName = "",
                [CallerLineNumber] int sourceLineNumber = -1)
        {
            WriteLog(AuraLoggerLevel.Success, msg, sourceFilePath, memberName, sourceLineNumber);
        }

        public List<string> GetAllLogFileNames()
        {
            lock (syncLock)
            {
                EnsureInitialized();
                // When nothing has been flushed yet and the directory is missing, this returns an
                // empty list rather than letting GetFiles throw.
                if (!Directory.Exists(logDirectory))
                {
                    return new List<string>();
                }
                // Ordinal descending order puts "CurrentLog.log" first, since 'C' sorts after 'A'.
                // The archives follow newest first because their time stamps are fixed width.
                return Directory.GetFiles(logDirectory, LogFilePattern, SearchOption.TopDirectoryOnly)
                    .Select(Path.GetFileName)
                    .OrderByDescending(c => c, StringComparer.Ordinal)
                    .ToList();
            }
        }

        public string? GetLogFileFullPath(string fileName)
        {
            lock (syncLock)
            {
                EnsureInitialized();
                if (string.IsNullOrEmpty(fileName))
                {
                    return null;
                }
                // Path.GetFileName drops any directory part, so "sub\x.log" and "..\x.log" both
                // resolve to "x.log" directly in the log directory. The method returns null for an
                // empty name or a file that does not exist.
                var fullPath = Path.GetFullPath(Path.Combine(logDirectory, Path.GetFileName(fileName)));
                return File.Exists(fullPath) ? fullPath : null;
            }
        }

        /// <summary>
        /// Writes the pending lines, then archives every log file into "AuraPluginLogs.zip" inside the logger directory.
        /// </summary>
        public string? CreateZip()
        {
            lock (syncLock)
            {
                EnsureInitialized();
                // Flushing first puts the lines logged so far into the files being packed.
                FlushToFile();

                // The directory may not exist yet if nothing was flushed, and the zip is written
                // inside it.
                Directory.CreateDirectory(logDirectory);
                var zipFilePath = Path.GetFullPath(Path.Combine(logDirectory, ZipFileName));
                // ZipArchiveMode.Create opens the path as a new file and fails if one exists, so
                // an older zip is removed first.
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }

                using (var zip = ZipFile.Open(zipFilePath, ZipArchiveMode.Create))
                {
                    // This runs under syncLock, so no flush appends to a file while it is being
                    // read into the zip.
                    foreach (var file in Directory.GetFiles(logDirectory, LogFilePattern, SearchOption.TopDirectoryOnly))
                    {
                        zip.CreateEntryFromFile(file, Path.GetFileName(file));
                    }
                }
                return zipFilePath;
            }
        }

        private void WriteLog(AuraLoggerLevel level, string msg, string sourceFilePath, string memberName, int sourceLineNumber)
        {
            var line = $"{Timestamp()}:[{level.ToString().ToUpperInvariant()}]:[{SourceFileName(sourceFilePath)}:{sourceLineNumber}({memberName})]: {msg}";
            lock (syncLock)
            {
                EnsureInitialized();
                pendingLines.Add(line);
            }
        }

        /// <summary>
        /// On the first use: reads the settings, puts the system and runtime information first and starts the flush timer.
        /// </summary>
        private void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }
            // Set before the settings are read, so this block runs at most once per logger.
            initialized = true;

            logDirectory = appSettingReader.GetLoggerDirectory();
            loggerConfig = appSettingReader.GetLoggerConfig();

            var header = new List<string>
            {
                SeparatorLine,
                $"\tOS Name:\t{Environment.OSVersion}",
                $"\tIs 64bit OS:\t{Environment.Is64BitOperatingSystem}"
            };
            // runtimeDataService is optional; without it the header holds only the two OS lines.
            // Each runtime entry becomes a tab-indented "Key: Value" line.
            var runtimeData = runtimeDataService?.GetAllConfig();
            if (runtimeData != null)
            {
                header.AddRange(runtimeData.Select(c => $"\t{c.Key}:\t{c.Value}"));
            }
            header.Add(SeparatorLine);
            // Inserting at 0 places the header before any line already buffered, such as the start
            // banner.
            pendingLines.InsertRange(0, header);

            // a thread-pool timer: it needs no message loop
            var interval = TimeSpan.FromSeconds(Math.Max(1, loggerConfig.LogFlushTimeInSec));
            flushTimer = new Timer(c => FlushToFile(), null, interval, interval);
            // Lines buffered since the last tick are written when the process exits.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => FlushToFile();
        }

        private void FlushToFile()
        {
            lock (syncLock)
            {
                if (pendingLines.Count == 0)
                {
                    return;
                }
                try
                {
                    Directory.CreateDirectory(logDirectory);
                    // With too little free space the write is skipped, but the buffer is still
                    // cleared below.
                    if (HasEnoughDriveSpace())
                    {
                        // Rotating before the append means a full file is archived first and this
                        // batch starts the new file. Only the size before writing is checked, so
                        // one batch can take the file past the limit.
                        RotateIfNeeded();
                        // FileShare.ReadWrite | FileShare.Delete lets other processes read the
                        // file while it is open. UTF8Encoding(false) writes no byte-order mark
                        // into a new file.
                        using (var stream = new FileStream(CurrentLogFilePath(), FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                        using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                        {
                            pendingLines.ForEach(writer.WriteLine);
                        }
                    }
                }
                catch (Exception)
                {
                    // nowhere to report it: the lines are dropped, so memory does not grow while the disk refuses
                }
                // The buffer is cleared whether the lines were written, skipped for space or
                // failed, so each line gets a single attempt.
                pendingLines.Clear();
            }
        }

        private void RotateIfNeeded()
        {
            var currentFile = new FileInfo(CurrentLogFilePath());
            // The cast to long keeps the byte limit from overflowing int. A limit of 1024 KB
            // rotates at 1,048,576 bytes, and 3,000,000 KB gives 3,072,000,000 without wrapping.
            if (!currentFile.Exists || currentFile.Length < (long)loggerConfig.LogFileSizeLimitKb * 1024)
            {
                return;
            }

            // The time stamp is fixed width down to milliseconds, so archive names sort by time
            // under ordinal comparison.
            var archivedFile = Path.Combine(logDirectory, $"{ArchivedLogFilePrefix}{DateTime.Now:yyyyMMdd_HHmmss_fff}.log");
            currentFile.MoveTo(archivedFile);

            // the new current file counts as one of the files to hold
            var filesToDelete = Directory.GetFiles(logDirectory, ArchivedLogFilePrefix + LogFilePattern, SearchOption.TopDirectoryOnly)
                .OrderByDescending(c => c, StringComparer.Ordinal)
                .Skip(Math.Max(0, loggerConfig.LogFilesToHold - 1));
            // Newest archives come first, so Skip keeps them. With LogFilesToHold 5, four archives
            // plus CurrentLog.log remain; a value of 1 or less makes the skip 0 and deletes every
            // archive.
            foreach (var file in filesToDelete)
            {
                File.Delete(file);
            }
        }

        private bool HasEnoughDriveSpace()
        {
            try
            {
                var root = Path.GetPathRoot(Path.GetFullPath(logDirectory));
                // Integer division drops the partial kilobyte. With MinimumDriveSpaceKb 10240, at
                // least 10,485,760 bytes must be free.
                var freeKb = new DriveInfo(root).AvailableFreeSpace / 1024;
                return freeKb >= loggerConfig.MinimumDriveSpaceKb;
            }
            catch (Exception)
            {
                // the free space is unknown: log anyway
                return true;
            }
        }

        private string CurrentLogFilePath()
        {
            return Path.Combine(logDirectory, CurrentLogFileName);
        }

        private static string Timestamp()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }

        /// <summary>
        /// The file name of a caller's path, whichever system's separator it was compiled with.
        /// </summary>
        private static string SourceFileName(string sourceFilePath)
        {
            if (string.IsNullOrEmpty(sourceFilePath))
            {
                return string.Empty;
            }
            // LastIndexOfAny returns -1 when there is no separator, so +1 gives 0 and the whole
            // string is kept. Both "C:\src\App.cs" and "/src/App.cs" become "App.cs", while
            // "SDKManager" stays as is.
            return sourceFilePath.Substring(sourceFilePath.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }
    }
}

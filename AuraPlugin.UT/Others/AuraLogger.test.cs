/*
 * Exercises AuraLogger end to end against mocked runtime data and app settings, writing real files
 * into a relative "log-dir" folder. Setup builds one shared logger configured with a one-second
 * flush, a 5 KB file limit and two files held, and Cleanup deletes the folder afterwards.
 * PrivateInitCalled is the one test that drives the file checks. It calls the helper methods in a
 * fixed order, because each helper reads the current log file and counts on lines written by the
 * steps before it: header, typed lines, rollover, SDK messages, flush and zip. NoFirstMessage
 * passes only while no log call has yet reached the shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avaya.ClientServices;
using AuraPlugin.Types.Cls;
using AuraPlugin.Types.Interfaces;
using AuraPlugin.UT.Helper;
using Moq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO.Compression;

namespace AuraPlugin.UT.Others
{
    [TestClass]
    public class AuraLogger_Test
    {
        /// <summary>
        /// Relative to the test run's working directory. CurrentLog.log is the name the checks
        /// expect for the active log file.
        /// </summary>
        static string logDirName = "log-dir";
        static string logFileName = Path.Combine(logDirName, "CurrentLog.log");

        /// <summary>
        /// DebugInfoFirst walks these entries with ElementAt and expects them in the log header in
        /// the same order, one "\tkey:\tvalue" line each.
        /// </summary>
        static Dictionary<string, string> runtimeDataDic = new Dictionary<string, string>
        {
            { "key1", "Value 1" },
            { "key2", "Value 2" },
            { "Key3.Key1", "Value 3" },
            { "Key3.Key2", "Value 4" },
        };
        /// <summary>
        /// Four entries, so header offsets below work out to 3 + 4 = 7 for the closing star line.
        /// </summary>
        static int dicKeyCount = runtimeDataDic.Count;

        static Mock<IRuntimeData> runtimeDataMock;
        static Mock<IAppSettingReader> appSettingReaderMock;
        /// <summary>
        /// One logger for all tests, so lazy initialization and file state carry over from one test
        /// to the next.
        /// </summary>
        static IAuraLogger instance;

        [ClassInitialize]
        public static void Setup(TestContext context)
        {
            runtimeDataMock = AppMockFactory.GetRuntimeData(runtimeDataDic);
            appSettingReaderMock = AppMockFactory.GetAppSettingReader();
            appSettingReaderMock.Setup(c => c.GetLoggerDirectory()).Returns(logDirName);
            // Flush every second, keep two files, roll over at 5 KB and require 1024 KB of free
            // drive space. WaitForTimer(1000) below is timed against the one-second flush.
            appSettingReaderMock.Setup(c => c.GetLoggerConfig()).Returns(new AuraLoggerConfig()
            {
                LogFlushTimeInSec = 1,
                LogFilesToHold = 2,
                LogFileSizeLimitKb = 5,
                MinimumDriveSpaceKb = 1 * 1024,
            });
            // Dependencies are assigned as properties and nothing is logged yet, so NoFirstMessage
            // can confirm that the readers are not touched at construction.
            instance = new AuraLogger()
            {
                runtimeDataService = runtimeDataMock.Object,
                appSettingReader = appSettingReaderMock.Object,
            };
        }

        [ClassCleanup]
        public static void Cleanup()
        {
            // Recursive delete also removes the "extracted" subfolder made by
            // CreateAndVerifyZIPFile. Directory.Delete throws DirectoryNotFoundException if no log
            // was ever written.
            Directory.Delete(logDirName, true);
        }

        [TestMethod("Runtime & App Setting reader not called, until we log first messsage")]
        public void NoFirstMessage()
        {
            // Holds only when this test runs before PrivateInitCalled on the shared instance.
            runtimeDataMock.Verify(c => c.GetAllConfig(), Times.Never);
            appSettingReaderMock.Verify(c => c.GetLoggerDirectory(), Times.Never);
            appSettingReaderMock.Verify(c => c.GetLoggerConfig(), Times.Never);

        }

        /// <summary>
        /// Waits the given interval, pumps the Windows Forms message queue, then waits another 200
        /// ms. A call with 1000 therefore blocks for about 1.2 seconds.
        /// </summary>
        private void WaitForTimer(int timerInterval)
        {
            Task.Delay(timerInterval).Wait();
            Application.DoEvents();      // this is require even event is called from bg thread
            Task.Delay(200).Wait();         // It seems to allow busy lock drop
        }

        [TestMethod("Runtime & App Setting reader called, on first Log")]
        public void PrivateInitCalled()
        {
            // LogStarting alone must not trigger initialization, as the checks right below verify.
            instance.LogStarting();

            // Verify that, RunTimeData & AppSetting Config are not called yet
            runtimeDataMock.Verify(c => c.GetAllConfig(), Times.Never);
            appSettingReaderMock.Verify(c => c.GetLoggerDirectory(), Times.Never);
            appSettingReaderMock.Verify(c => c.GetLoggerConfig(), Times.Never);

            // First log should initialize the logger internally
            instance.LogInfo("logging log with type-info");
            instance.LogWarning("logging log with type-warning");
            instance.LogSuccess("logging log with type-success");
            instance.LogError("logging log with type-error");

            // Verify that, RunTimeData & AppSetting Config should be called one and only once
            runtimeDataMock.Verify(c => c.GetAllConfig(), Times.Once);
            appSettingReaderMock.Verify(c => c.GetLoggerDirectory(), Times.Once);
            appSettingReaderMock.Verify(c => c.GetLoggerConfig(), Times.Once);

            // we have delayed the file creation, also verify its behaviour
            // first verify that file still not exists
            Assert.IsFalse(File.Exists(logFileName));
            // Before this wait the lines are only buffered. One flush interval later, the file
            // must exist.
            WaitForTimer(1000);
            // by now, file should be created, with some content
            Assert.IsTrue(File.Exists(logFileName));

            // Order matters: each step depends on the lines and files left by the previous steps.
            DebugInfoFirst();
            VerifyLogTextAndType();
            WriteLogAndNewFileShouldBeCreated();
            IfSDKLogMessages();
            FlushWillWriteToFile();
            CreateAndVerifyZIPFile();
        }

        public void DebugInfoFirst()
        {
            // before first level, we should have printed runtimeconfig
            List<string> LogDetails = File.ReadLines(logFileName).ToList();
            Assert.IsTrue(LogDetails[0].StartsWith("***********"));
            Assert.IsTrue(LogDetails[1].Contains("OS Name"));
            Assert.IsTrue(LogDetails[2].Contains("Is 64bit OS"));
            for (int i = 0; i < dicKeyCount; i++)
            {
                var keyValue = runtimeDataDic.ElementAt(i);
                Assert.IsTrue(LogDetails[3 + i] == $"\t{keyValue.Key}:\t{keyValue.Value}");
            }
            Assert.IsTrue(LogDetails[3 + dicKeyCount].StartsWith("***********"));
        }

        public void VerifyLogTextAndType()
        {
            List<string> LogDetails = File.ReadLines(logFileName).ToList();
            int currentLine =
                1    // "*******" line before debug info
                + 2  // "OS Name" and "Is 64bit OS" lines
                + dicKeyCount // count of key value pairs or RuntimeData
                + 1; // one line more for "*******" after runtime debug info

            Assert.IsTrue(LogDetails[currentLine].StartsWith("***********"));
            Assert.IsTrue(LogDetails[currentLine + 1].Contains("START"));
            Assert.IsTrue(LogDetails[currentLine + 2].StartsWith("***********"));

            // Each line must carry the level tag, the calling file with a line number, and the
            // calling member. That member is PrivateInitCalled because the four Log calls were
            // made there.
            Assert.IsTrue(Regex.IsMatch(LogDetails[currentLine + 3], @":\[INFO\]:\[AuraLogger.test.cs:\d+\(PrivateInitCalled\)\]: logging log with type-info"));
            Assert.IsTrue(Regex.IsMatch(LogDetails[currentLine + 4], @":\[WARNING\]:\[AuraLogger.test.cs:\d+\(PrivateInitCalled\)\]: logging log with type-warning"));
            Assert.IsTrue(Regex.IsMatch(LogDetails[currentLine + 5], @":\[SUCCESS\]:\[AuraLogger.test.cs:\d+\(PrivateInitCalled\)\]: logging log with type-success"));
            Assert.IsTrue(Regex.IsMatch(LogDetails[currentLine + 6], @":\[ERROR\]:\[AuraLogger.test.cs:\d+\(PrivateInitCalled\)\]: logging log with type-error"));
        }

        public void WriteLogAndNewFileShouldBeCreated()
        {
            // Together with the earlier lines, the 25 + 10 long messages written across two flush
            // intervals are expected to pass the 5 KB limit, leaving exactly two files in the
            // folder.
            for (int i = 0; i < 25; i++)
            {
                instance.LogInfo("this is dummy warning log to increase the size of current log file, so new file can be created automatically");
            }

            WaitForTimer(1000);

            for (int i = 0; i < 10; i++)
            {
                instance.LogInfo("this is dummy warning log to increase the size of current log file, so new file can be created automatically");
            }

            WaitForTimer(1000);

            // 5kb is file size limit, so 2 files should be there
            Assert.AreEqual(2, Directory.GetFiles(logDirName).Length);
        }

        public void FlushWillWriteToFile()
        {
            // Flush is called right away, without WaitForTimer, so the file must already hold both
            // lines once Flush returns.
            instance.LogSuccess("last success message");
            instance.Flush();

            List<string> LogDetails = File.ReadLines(logFileName).ToList();
            // Flush logs its own "Log Flush Requested" INFO line, attributed to this caller, after
            // the pending success message, so the success line is second to last.
            Assert.IsTrue(Regex.IsMatch(LogDetails[LogDetails.Count - 2], @":\[SUCCESS\]:\[AuraLogger.test.cs:\d+\(FlushWillWriteToFile\)\]: last success message"));
            Assert.IsTrue(Regex.IsMatch(LogDetails.Last(), @":\[INFO\]:\[AuraLogger.test.cs:\d+\(FlushWillWriteToFile\)\]: Log Flush Requested"));
        }

        public void IfSDKLogMessages()
        {
            // SDK events are logged under the source "SDKManager:0(tag)". Error and Warning keep
            // their level, while Info and Debug are both written as INFO.
            instance.Log_AuraLogMessageEvents(new LogMessageEventArgs(LogLevel.Error, "[error-tag]", "error message"));
            instance.Log_AuraLogMessageEvents(new LogMessageEventArgs(LogLevel.Warning, "[warning-tag]", "warning message"));
            instance.Log_AuraLogMessageEvents(new LogMessageEventArgs(LogLevel.Info, "[info-tag]", "info message"));
            instance.Log_AuraLogMessageEvents(new LogMessageEventArgs(LogLevel.Debug, "[debug-tag]", "debug message"));

            // let wait for some time, so first Flush is executed
            WaitForTimer(1000);

            List<string> LogDetails = File.ReadLines(logFileName).ToList();
            int currentPosition = LogDetails.Count;
            // Read backwards from the end of the file, so the last line is the Debug event, which
            // was raised last.
            Assert.IsTrue(LogDetails[currentPosition - 1].Contains(@":[INFO]:[SDKManager:0([debug-tag])]: debug message"));
            Assert.IsTrue(LogDetails[currentPosition - 2].Contains(@":[INFO]:[SDKManager:0([info-tag])]: info message"));
            Assert.IsTrue(LogDetails[currentPosition - 3].Contains(@":[WARNING]:[SDKManager:0([warning-tag])]: warning message"));
            Assert.IsTrue(LogDetails[currentPosition - 4].Contains(@":[ERROR]:[SDKManager:0([error-tag])]: error message"));
        }

        public void CreateAndVerifyZIPFile()
        {
            // The logger must also implement IAuraLogOperation, or the cast yields null and the
            // next call throws.
            IAuraLogOperation logOperation = instance as IAuraLogOperation;

            // A bare file name resolves to an absolute path inside the configured log directory.
            Assert.AreEqual(
                Path.GetFullPath(logFileName),
                logOperation.GetLogFileFullPath($"CurrentLog.log"));

            // Returns the path of the created archive, which is extracted next for comparison.
            string zipFilePath = logOperation.CreateZip();

            // extract zip, so we can compare
            var extractedDirectory = Path.Combine(logDirName, "extracted");
            // Extracts into a subfolder of the log directory itself, which is why the listings
            // below are limited to the top directory.
            ZipFile.ExtractToDirectory(zipFilePath, extractedDirectory);

            // now we have actual files and extracted files
            var originalFileNames = Directory.GetFiles(logDirName, "*.log", SearchOption.TopDirectoryOnly).Select(Path.GetFileName).ToList();
            // The "*.log" filter and TopDirectoryOnly keep the archive and the extracted copies
            // out of the original list. CollectionAssert.AreEqual is order-sensitive, so both
            // listings must come back in the same order.
            var extractedFileNames = Directory.GetFiles(extractedDirectory, "*.log", SearchOption.TopDirectoryOnly).Select(Path.GetFileName).ToList();

            // verify file names are same
            CollectionAssert.AreEqual(originalFileNames, extractedFileNames);

            // verify line by line that files are created from original content
            foreach (var fileName in originalFileNames)
            {
                // Comparing each original file with its extracted copy line by line proves the
                // archive holds the current content of every log file.
                var originalFileContent = File.ReadAllLines(Path.Combine(logDirName, fileName));
                var extractedFileContent = File.ReadAllLines(Path.Combine(extractedDirectory, fileName));
                CollectionAssert.AreEqual(originalFileContent, extractedFileContent);
            }
        }
    }
}

/*
 * Tests two helpers. RuntimeData reads runtime.json from the current directory and follows a
 * dotted key down through nested objects. LogDirectoryUtility.CheckAccessOrDefault returns true
 * and creates the default folder when the requested folder cannot be made, and throws IOException
 * when the default cannot be made either.
 */
using AuraPlugin.Helper;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.IO;

namespace AuraPlugin.UT.Helper
{
    [TestClass]
    public class Helpers_Test
    {
        [TestMethod("Runtime data: a key of a nested object holds the whole dotted path")]
        public void RuntimeDataNestedKeys()
        {
            string previous = Environment.CurrentDirectory;
            // RuntimeData is given no path, so the test moves the process into a new empty temp
            // folder; the relative runtime.json written next is then the file it reads.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                // Both siblings hold an "id" key, so the result shows which branch the path chose:
                // "build.linux.id" must give "8", not the "7" under windows.
                File.WriteAllText("runtime.json", "{\"build\": {\"windows\": {\"id\": \"7\"}, \"linux\": {\"id\": \"8\"}}}");
                Assert.AreEqual("8", new RuntimeData().GetKey("build.linux.id"));
            }
            finally
            {
                // The current directory belongs to the whole process and other tests share it, so
                // it is restored even when the assertion fails.
                Environment.CurrentDirectory = previous;
            }
        }

        [TestMethod("Log folder: one that cannot be made falls back to the default; a default that cannot be made fails"), Timeout(10000)]
        public void LogFolderFallsBackOrFails()
        {
            // GetTempFileName creates an empty file, and no folder can be created beneath a file,
            // so both paths built under it below cannot be made.
            string file = Path.GetTempFileName();
            string defaultPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Assert.IsTrue(LogDirectoryUtility.CheckAccessOrDefault(Path.Combine(file, "logs"), defaultPath));
            Assert.IsTrue(Directory.Exists(defaultPath));
            // Here the default also lies under the file, so no folder can be made and the call
            // must throw.
            Assert.ThrowsException<IOException>(() => LogDirectoryUtility.CheckAccessOrDefault(Path.Combine(file, "logs"), Path.Combine(file, "default")));
        }
    }
}

/*
 * Writes through LogHelper, closes the log, then reads back every listed file to find the lines
 * this run wrote.
 */
using System;
using System.IO;
using System.Linq;
using RENVEBEX.Base;
using Xunit;

namespace RENVEBEX.Tests
{
    public class LogHelperTests
    {
        [Fact]
        public void WriteAndWriteExceptionAppendLinesToAListedFile()
        {
            // A new marker on each run picks out this run's lines from files that already hold
            // earlier output.
            string marker = Guid.NewGuid().ToString("N");

            LogHelper.Write("info " + marker);
            LogHelper.Write("area {0}*{1} " + marker, 1920, null);
            LogHelper.Write("title {0} " + marker, "{Recovery}");
            LogHelper.WriteException(new InvalidOperationException("error " + marker));
            // Closes the writer before the files are read.
            LogHelper.UnInit();

            string[] lines = LogHelper.GetAllLogPath().SelectMany(File.ReadAllLines).Where(line => line.Contains(marker)).ToArray();
            Assert.Contains(lines, line => line.Contains("[INFO]") && line.Contains("info " + marker));
            // The null format argument is expected to be written as the text Null.
            Assert.Contains(lines, line => line.Contains("[INFO]") && line.Contains("area 1920*Null " + marker));
            Assert.Contains(lines, line => line.Contains("[INFO]") && line.Contains("title {Recovery} " + marker));
            Assert.Contains(lines, line => line.Contains("[ERROR]") && line.Contains("error " + marker));
        }
    }
}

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
            string marker = Guid.NewGuid().ToString("N");

            LogHelper.Write("info " + marker);
            LogHelper.WriteException(new InvalidOperationException("error " + marker));
            LogHelper.UnInit();

            string[] lines = LogHelper.GetAllLogPath().SelectMany(File.ReadAllLines).Where(line => line.Contains(marker)).ToArray();
            Assert.Contains(lines, line => line.Contains("[INFO]") && line.Contains("info " + marker));
            Assert.Contains(lines, line => line.Contains("[ERROR]") && line.Contains("error " + marker));
        }
    }
}

using System;
using System.IO;
using Xunit;

namespace ObraRo.Tests
{
    public class KSLLoggingTests
    {
        [Fact]
        public void LogAppendsTheTextAndIgnoresNull()
        {
            // A unique text lets Contains find this call's entry among earlier ones.
            string text = "entry " + Guid.NewGuid();
            KSLLogging.Log(text);
            string log = File.ReadAllText(KSLLogging.GetLogFilename());
            Assert.Contains(text, log);

            // Null writes nothing, so the file stays exactly as it was.
            KSLLogging.Log(null);
            Assert.Equal(log, File.ReadAllText(KSLLogging.GetLogFilename()));
        }
    }
}

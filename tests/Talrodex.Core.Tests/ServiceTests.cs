using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void ServiceRunsUnderMonoServiceUntilTerminated()
        {
            using var dir = new TempDirectory();
            string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Talrodex.Core.exe");
            // The shell starts the service, waits for its lock file, checks a second later that it
            // still runs, ends it with SIGTERM and prints the service's exit code.
            string lockFile = dir.Combine("service.lock");
            string script = $"mono-service --no-daemon -l:'{lockFile}' '{program}' & pid=$!; for i in $(seq 30); do [ -s '{lockFile}' ] && break; sleep 1; done; sleep 1; " +
                "kill -0 $pid || exit 9; kill -TERM $pid; wait $pid; echo $?";
            var start = new ProcessStartInfo("sh", $"-c \"{script}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };

            using var shell = Process.Start(start);
            string output = shell.StandardOutput.ReadToEnd();
            shell.WaitForExit();

            Assert.Equal(0, shell.ExitCode);
            Assert.Equal("0", output.Trim());
        }
    }
}

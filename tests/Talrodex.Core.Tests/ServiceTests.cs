using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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
            var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:{dir.Combine("service.lock")} \"{program}\"") { UseShellExecute = false };

            using var service = Process.Start(start);
            Thread.Sleep(3000);
            Assert.False(service.HasExited);
            Assert.True(File.Exists(dir.Combine("service.lock")));

            Process.Start("kill", $"-TERM {service.Id}").WaitForExit();
            Assert.True(service.WaitForExit(10000));
            Assert.Equal(0, service.ExitCode);
        }
    }
}

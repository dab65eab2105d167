/*
 * Checks that the available memory ComputerInfo reports lies between 0.001 GB and the MemTotal in
 * /proc/meminfo, so the test needs Linux.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Talrodex.Core.Tests
{
    public class ComputerInfoTests
    {
        [Fact]
        public void AvailableMemoryIsPositiveAndWithinTheTotal()
        {
            string total = File.ReadLines("/proc/meminfo").First(line => line.StartsWith("MemTotal:"));
            // MemTotal is given in kB, so two divisions by 1024 give GB.
            double totalGb = double.Parse(total.Split(' ').Where(s => s.Length > 0).ElementAt(1)) / 1024 / 1024;

            double available = ComputerInfo.GetComputerAvailableMemoryGb();

            Assert.InRange(available, 0.001, totalGb);
        }
    }
}

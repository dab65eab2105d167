using System;
using System.IO;

namespace Talrodex.Core.Tests
{
    /// <summary>
    /// A new empty folder under the system's temporary folder, deleted on dispose.
    /// </summary>
    public sealed class TempDirectory : IDisposable
    {
        public TempDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talrodex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Combine(params string[] parts) => System.IO.Path.Combine(Path, System.IO.Path.Combine(parts));

        public void Dispose() => Directory.Delete(Path, true);
    }
}

using System;
using System.IO;

namespace CalsaTra.Common.Infra.Tests
{
    /// <summary>A fresh folder under the system temp path, removed on dispose.</summary>
    internal sealed class TempFolder : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calsatra-tests-" + Guid.NewGuid().ToString("N"));
        public void Dispose()
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
        }
    }
}

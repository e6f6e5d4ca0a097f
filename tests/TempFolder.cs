using System;
using System.IO;

namespace WSAScanWzd.Tests
{
    /// <summary>A new folder under the system temp folder, deleted on Dispose.</summary>
    public sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "WSAScanWzdTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        /// <summary>Creates the files (empty) and returns their paths.</summary>
        public string[] Create(params string[] names)
        {
            string[] paths = new string[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                paths[i] = System.IO.Path.Combine(Path, names[i]);
                File.WriteAllBytes(paths[i], new byte[0]);
            }
            return paths;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}

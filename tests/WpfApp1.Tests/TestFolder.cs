using System;
using System.IO;

namespace WpfApp1.Tests
{
    internal static class TestFolder
    {
        /// <summary>
        /// A new empty folder under the system's temporary folder.
        /// </summary>
        public static string Create()
        {
            string dir = Path.Combine(Path.GetTempPath(), "WpfApp1.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

using System.Collections.Generic;
using System.IO;
using Xunit;

namespace WpfApp1.Tests
{
    public class PackAnimTests
    {
        /// <summary>
        /// A pack itself needs PresentationFramework, which Mono lacks; this call stops before one.
        /// </summary>
        [Fact]
        public void FolderWithoutSettingsIsNotPackedWithAnEarlierFoldersSettings()
        {
            // The settings file an earlier call found.
            PackAnim.configName = Path.Combine(TestFolder.Create(), "config.ini");
            File.WriteAllText(PackAnim.configName, "[category]\ntype=monster\n");
            string output = TestFolder.Create();

            new PackAnim().RunPackAnim(TestFolder.Create(), output, 0, 1, out List<string> paths, out _, out _);

            Assert.Empty(paths);
            Assert.Empty(Directory.GetFileSystemEntries(output));
        }
    }
}

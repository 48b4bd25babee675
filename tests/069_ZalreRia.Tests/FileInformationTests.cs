using System.Collections.Generic;
using Xunit;
using ZalreRia.SharedComponents.Shortcuts.Utilities.File;

namespace ZalreRia.SharedComponents.ShortcutsTests
{
    public class FileInformationTests
    {
        [Fact]
        public void A_relative_and_an_absolute_path_to_one_file_are_one_entry_in_a_hash_set()
        {
            var files = new HashSet<FileInformation> { new FileInformation("app.exe"), new FileInformation(System.IO.Path.GetFullPath("app.exe")) };

            Assert.Single(files);
        }
    }
}

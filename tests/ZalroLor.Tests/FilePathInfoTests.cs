/*
 * Tests FilePathInfo.GetRange in a new temp folder holding one file and one subfolder. xUnit
 * builds a new instance for each test and calls Dispose after it, so each test gets its own
 * folder.
 */
using System;
using System.IO;
using Xunit;
using ZalroLor.Dialogs;

namespace ZalroLor.Tests
{
    public class FilePathInfoTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps concurrent or left-over runs from sharing a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ZalroLorTests_" + Guid.NewGuid().ToString("N"));

        public FilePathInfoTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "sub"));
            File.WriteAllText(Path.Combine(_root, "a.jpg"), "a");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void GetRange_PairsByPositionUpToTheShorterListAndMarksFolders()
        {
            string file = Path.Combine(_root, "a.jpg");
            string folder = Path.Combine(_root, "sub");

            // Two sources and three targets give two items; the third target is dropped.
            FilePathInfo[] items = FilePathInfo.GetRange(new[] { file, folder }, new[] { "t1", "t2", "t3" });

            Assert.Equal(2, items.Length);
            Assert.Equal(file, items[0].Source);
            Assert.Equal("t1", items[0].Target);
            // The folder's attributes equal Directory exactly, and the file's do not.
            Assert.Equal(FileAttributes.Directory, items[1].Attributes);
            Assert.NotEqual(FileAttributes.Directory, items[0].Attributes);
            // One target limits the result to one item.
            Assert.Single(FilePathInfo.GetRange(new[] { file, folder }, new[] { "t1" }));
        }

        [Fact]
        public void GetRange_NullOrEmptyInputGivesAnEmptyArray()
        {
            Assert.Empty(FilePathInfo.GetRange(null, new[] { "t" }));
            // A null source list or an empty target list each give zero items rather than
            // throwing.
            Assert.Empty(FilePathInfo.GetRange(new[] { Path.Combine(_root, "a.jpg") }, new string[0]));
        }
    }
}

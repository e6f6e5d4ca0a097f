/*
 * Tests AvJob's reading of a scan job folder. ParseFolder2 pairs image files named
 * prefix_side_code by prefix into front and back sides, with a charset taken from the code.
 * Prefixes it has already read stay skipped until ClearLastJobPrefix is called. The older
 * ParseFolder uses another name pattern, and DeleteAllFiles removes the files. Each test gets its
 * own temp folder.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace WSAScanWzd.Tests
{
    // One class: AvJob's lastJobPrefix is static, and xunit runs one class's tests one at a time.
    public class AvJobTests : IDisposable
    {
        private readonly TempFolder folder = new TempFolder();

        public AvJobTests()
        {
            // Clears the shared prefix record so that files from an earlier test's parse do not
            // hide this test's files.
            AvJob.ClearLastJobPrefix();
        }

        public void Dispose()
        {
            folder.Dispose();
            AvJob.ClearLastJobPrefix();
        }

        /// <summary>
        /// Makes a new AvJob on each call, so the only state one Parse passes to the next is the
        /// static prefix record.
        /// </summary>
        private AvJob Parse()
        {
            AvJob job = new AvJob();
            job.ParseFolder2(folder.Path);
            return job;
        }

        [Fact]
        public void FolderImportJoinsFrontAndBackByPrefix()
        {
            // 0002 has only a back side; it is expected to be kept with a null FrontFile and the
            // charset of its back code.
            string[] files = folder.Create("0001_F_EN.jpg", "0001_B_EN.jpg", "0002_B_B5.png");

            AvJob job = Parse();

            Assert.Equal(2, job.Files.Count);
            Assert.Equal(("0001", files[0], files[1], (ushort)0x09), (job.Files[0].Prefix, job.Files[0].FrontFile, job.Files[0].BackFile, job.Files[0].CharSet));
            Assert.Equal(("0002", null, files[2], (ushort)0x0404), (job.Files[1].Prefix, job.Files[1].FrontFile, job.Files[1].BackFile, job.Files[1].CharSet));
        }

        [Fact]
        public void CharsetComesFromTheCodeOrTheCultureName()
        {
            // The code may be a culture name followed by text after "&". An unknown code such as
            // XX gives charset 0, and its file is still kept.
            folder.Create("0001_F_zh-HK&scan.jpg", "0002_F_TH.jpg", "0003_F_XX.jpg");

            AvJob job = Parse();

            Assert.Equal(new ushort[] { 0x0C04, 0x041E, 0 }, job.Files.Select(p => p.CharSet));
        }

        [Fact]
        public void OlderParseKeepsFrontsAndBacksThatHaveNoPartner()
        {
            string[] files = folder.Create("0001_01_F.jpg", "0001_02_B.jpg", "0002_01_F.jpg", "0003_02_B.jpg");
            AvJob job = new AvJob();

#pragma warning disable CS0612
            job.ParseFolder(folder.Path);
#pragma warning restore CS0612

            Assert.Equal(new[] { (files[0], files[1]), (files[2], null), (null, files[3]) }, job.Files.Select(p => (p.FrontFile, p.BackFile)));
        }

        [Fact]
        public void NamesOffThePatternAndOtherFilesAreSkipped()
        {
            // Each name breaks one rule: a non-digit prefix, side X, a digit in the code, or a
            // .txt or .gif extension. Only 0005 remains.
            folder.Create("card_F_EN.jpg", "0001_X_EN.jpg", "0002_F_1N.jpg", "0003_F_EN.txt", "0004_F_EN.gif", "0005_F_EN.png");

            AvJob job = Parse();

            Assert.Equal(new[] { "0005" }, job.Files.Select(p => p.Prefix));
        }

        [Fact]
        public void PrefixesAlreadyReadAreSkippedUntilCleared()
        {
            folder.Create("0001_F_EN.jpg", "0002_F_EN.jpg");
            Parse();
            folder.Create("0003_F_EN.jpg");

            // The first Parse recorded 0001 and 0002, so only 0003 is new. After that, 0003 is
            // recorded too, and the next parse finds nothing.
            Assert.Equal(new[] { "0003" }, Parse().Files.Select(p => p.Prefix));
            Assert.Empty(Parse().Files);

            AvJob.ClearLastJobPrefix();
            Assert.Equal(new[] { "0001", "0002", "0003" }, Parse().Files.Select(p => p.Prefix));
        }

        [Fact]
        public void EmptyPathGivesNoFiles()
        {
            AvJob job = new AvJob();

            // An empty path is expected to give an empty list rather than throw.
            job.ParseFolder2("");

            Assert.Empty(job.Files);
        }

        [Fact]
        public void DeleteAllFilesRemovesBothSides()
        {
            folder.Create("0001_F_EN.jpg", "0001_B_EN.jpg", "0002_F_EN.jpg");
            AvJob job = Parse();

            // Both sides of the 0001 pair and the lone 0002 front must be deleted, which leaves
            // the folder empty.
            job.DeleteAllFiles();

            Assert.Empty(Directory.GetFiles(folder.Path));
        }
    }
}

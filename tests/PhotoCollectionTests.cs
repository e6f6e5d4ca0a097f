/*
 * Tests PhotoCollection. Built from a folder, it holds that folder's images sorted by path;
 * AddFiles adds the given paths but drops any that are not on disk.
 */
using System.IO;
using System.Linq;
using WSAScanWzd.PhotoViewer;
using Xunit;

namespace WSAScanWzd.Tests
{
    public class PhotoCollectionTests
    {
        [Fact]
        public void FolderGivesItsImagesSortedByPath()
        {
            using TempFolder folder = new TempFolder();
            string[] files = folder.Create("b.png", "c.bmp", "a.jpg", "d.txt", "e.JPG", "f.jpeg");

            PhotoCollection photos = new PhotoCollection(folder.Path);

            // Only a.jpg, b.png and c.bmp are expected; e.JPG and f.jpeg are left out along with
            // d.txt.
            Assert.Equal(new[] { files[2], files[0], files[1] }, photos.Select(p => p.Path));
        }

        [Fact]
        public void AddFilesSkipsMissingFiles()
        {
            using TempFolder folder = new TempFolder();
            string[] files = folder.Create("a.png");
            PhotoCollection photos = new PhotoCollection();

            // The missing path comes first and is dropped without an exception; the existing file
            // after it is still added.
            photos.AddFiles(new[] { Path.Combine(folder.Path, "missing.png"), files[0] });

            Assert.Equal(files, photos.Select(p => p.Path));
        }
    }
}

/*
 * Holds observable lists of image files for a gallery with two list boxes. PhotoCollection refills
 * itself from a folder whenever the folder is set through a constructor, Path or Directory, and
 * AddFiles appends single files on top. GalleryControl binds both collections on load and keeps at
 * most one item selected across the two lists.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace WSAScanWzd.PhotoViewer
{
    public class PhotoCollection : ObservableCollection<Photo>
    {
        /// <summary>
        /// Stays null after the parameterless constructor until Path or Directory is set.
        /// </summary>
        private DirectoryInfo _directory;

        public PhotoCollection() { }

        public PhotoCollection(string path) : this(new DirectoryInfo(path)) { }

        public PhotoCollection(DirectoryInfo directory)
        {
            _directory = directory;
            Update();
        }

        public string Path
        {
            get { return _directory.FullName; }
            set
            {
                _directory = new DirectoryInfo(value);
                Update();
            }
        }

        public DirectoryInfo Directory
        {
            get { return _directory; }
            set
            {
                _directory = value;
                Update();
            }
        }

        /// <summary>
        /// Appends without clearing and skips paths that do not exist; the extension is not
        /// checked, and the same file can be added twice.
        /// </summary>
        public void AddFiles(string[] files)
        {
            foreach (string file in files)
            {
                if (System.IO.File.Exists(file)) Add(new Photo(file));
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch, so files added earlier through AddFiles are dropped.
        /// </summary>
        private void Update()
        {
            Clear();
            try
            {
                // Extension matching is exact and case-sensitive: a.png is kept, but b.PNG and
                // c.jpeg are not; results are sorted by full path.
                var files = from f in _directory.GetFiles()
                            where (f.Extension == ".png") ||
                                  (f.Extension == ".jpg") ||
                                  (f.Extension == ".bmp")
                            orderby f.FullName
                            select f;
                foreach (var file in files)
                {
                    Add(new Photo(file.FullName));
                }
            }
            catch (Exception e)
            {
                // An error from listing the folder or from building a Photo is written to the
                // console, and the list keeps only what was added before it.
                Console.WriteLine(e);
            }            
        }
    }

    public partial class GalleryControl : UserControl
    {
        public PhotoCollection Photos
        {
            get;
            set;
        } = new PhotoCollection();

        public PhotoCollection BackPhotos
        {
            get;
            set;
        } = new PhotoCollection();

        public GalleryControl()
        {
            InitializeComponent();
        }

        private void GalleryControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The list boxes keep the collection objects present at load, so assigning a new
            // collection to Photos or BackPhotos afterwards does not reach them.
            PhotosListBox.ItemsSource = Photos;
            BackPhotosListBox.ItemsSource = BackPhotos;
        }

        private void PhotosListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the other box raises its SelectionChanged with a null item, which its null
            // check ignores, so the two handlers do not keep clearing each other.
            if (PhotosListBox.SelectedItem != null)
            {
                BackPhotosListBox.SelectedItem = null;
            }
        }

        private void BackPhotosListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BackPhotosListBox.SelectedItem != null)
            {
                PhotosListBox.SelectedItem = null;
            }
        }
    }
}

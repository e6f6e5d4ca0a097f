namespace WSAScanWzd.PhotoViewer
{
    /// <summary>
    /// One image file of the gallery, shown through its path.
    /// </summary>
    public class Photo
    {
        public Photo(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public override string ToString()
        {
            return Path;
        }
    }
}

namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// Directory operations, so that code using directories can be given another file system.
    /// </summary>
    public interface IDirectory
    {
        /// <summary>
        /// Full paths of the files directly in path.
        /// </summary>
        string[] GetFiles(string path);

        /// <summary>
        /// Creates the directory and any missing parents; an existing one is left as it is.
        /// </summary>
        void CreateDirectory(string path);
    }
}

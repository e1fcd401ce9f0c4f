using System.IO;

namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// File operations, so that code using files can be given another file system.
    /// </summary>
    public interface IFile
    {
        bool Exists(string path);

        Stream OpenRead(string path);

        /// <summary>
        /// Creates or overwrites the file and opens it for writing.
        /// </summary>
        Stream Create(string path);

        void Delete(string path);
    }
}

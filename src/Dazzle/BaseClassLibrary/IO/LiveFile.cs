using System.IO;

namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// The files of the running system.
    /// </summary>
    public class LiveFile : IFile
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public Stream OpenRead(string path)
        {
            return File.OpenRead(path);
        }

        public Stream Create(string path)
        {
            return File.Create(path);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }
    }
}

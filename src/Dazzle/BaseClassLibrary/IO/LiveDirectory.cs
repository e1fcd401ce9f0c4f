using System.IO;

namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// The directories of the running system.
    /// </summary>
    public class LiveDirectory : IDirectory
    {
        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
    }
}

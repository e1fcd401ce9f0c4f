using System.IO;

namespace Dazzle.BaseClassLibrary.IO
{
    public class FileSystem : IFileSystem
    {
        public FileSystem(IFile file, IDirectory directory)
        {
            File = file;
            Directory = directory;
        }

        public IFile File { get; }

        public IDirectory Directory { get; }

        /// <summary>
        /// Returns the bare file name when relativeToDirectory is set, for pages served from that
        /// directory, and otherwise the full path. Only the last part of name is used, so the file
        /// always lands in directory.
        /// </summary>
        public string SaveAjaxResponseAsFile(string name, string fileType, Stream content, string directory, bool relativeToDirectory)
        {
            string fileName = Path.GetFileName(name) + fileType;
            string fullPath = Path.Combine(directory, fileName);
            Directory.CreateDirectory(directory);
            using (var file = File.Create(fullPath))
            {
                content.CopyTo(file);
            }
            return relativeToDirectory ? fileName : fullPath;
        }
    }
}

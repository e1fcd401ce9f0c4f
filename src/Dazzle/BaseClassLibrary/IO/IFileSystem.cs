using System.IO;

namespace Dazzle.BaseClassLibrary.IO
{
    public interface IFileSystem
    {
        IFile File { get; }

        IDirectory Directory { get; }

        /// <summary>
        /// Saves content as the file name + fileType in directory, replacing any file of that
        /// name, and returns how a page of the web store refers to it.
        /// </summary>
        string SaveAjaxResponseAsFile(string name, string fileType, Stream content, string directory, bool relativeToDirectory);
    }
}

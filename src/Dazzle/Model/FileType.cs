using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// A file type a resource opens.
    /// </summary>
    public class FileType
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Extensions as the store sends them, e.g. ".txt".
        /// </summary>
        public IList<string> FileExtensions { get; set; }
    }
}

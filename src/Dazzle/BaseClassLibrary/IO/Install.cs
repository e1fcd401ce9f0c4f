namespace Dazzle.BaseClassLibrary.IO
{
    /// <summary>
    /// The environment the library is installed in.
    /// </summary>
    public static class Install
    {
        /// <summary>
        /// The file system of the running system.
        /// </summary>
        public static readonly IFileSystem Env = new FileSystem(new LiveFile(), new LiveDirectory());
    }
}

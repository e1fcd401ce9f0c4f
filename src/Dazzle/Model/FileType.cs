namespace Dazzle.Model
{
    /// <summary>
    /// A file type a resource opens. Its members come with the code that uses them.
    /// </summary>
    public class FileType
    {
    }
}

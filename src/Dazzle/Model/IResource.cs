namespace Dazzle.Model
{
    /// <summary>
    /// A resource (application, desktop or document) that a provider offers to the user.
    /// </summary>
    public interface IResource
    {
        /// <summary>
        /// Identifies the resource within its provider.
        /// </summary>
        string RID { get; }
    }
}

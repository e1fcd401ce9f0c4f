namespace Dazzle.Model
{
    /// <summary>
    /// Marks a resource that the host's views can show.
    /// </summary>
    public interface IResourceViewModel
    {
    }
}

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The registry as a whole, so that code reading it can be given another one.
    /// </summary>
    public interface IRegistry
    {
    }
}

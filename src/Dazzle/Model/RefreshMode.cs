namespace Dazzle.Model
{
    /// <summary>
    /// How a refresh of resources may use the network. Its values come with the code that uses
    /// them.
    /// </summary>
    public enum RefreshMode
    {
    }
}

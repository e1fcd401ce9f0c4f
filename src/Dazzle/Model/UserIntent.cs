namespace Dazzle.Model
{
    /// <summary>
    /// Why a refresh of resources was started. Its values come with the code that uses them.
    /// </summary>
    public enum UserIntent
    {
    }
}

namespace Dazzle.Model
{
    /// <summary>
    /// Whether to prompt the user before running a resource online. Nothing sets a value yet; the
    /// names are added with the code that sets them.
    /// </summary>
    public enum ObrotroOnlinePromptMode
    {
    }
}

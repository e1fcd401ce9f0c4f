namespace Dazzle.Model
{
    /// <summary>
    /// How the store recommends running a RADE resource. Its values come with the code that uses
    /// them.
    /// </summary>
    public enum RecommendedMode
    {
    }
}

/*
 * Lists resource kinds; zero, the default, means none.
 */
namespace Dazzle.DeliveryServicesClient
{
    public enum ResourceType
    {
        None = 0,
        /// <summary>
        /// Implicitly 1, then Desktop 2, Document 3.
        /// </summary>
        Application,
        Desktop,
        Document
    }
}

namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// XML namespaces of the documents these DTOs read and write. Resources is the version-2 namespace
    /// DeliveryServicesV1Handler's stylesheet writes; the version-1 ones end in their root element's name,
    /// as the launch parameters' namespace does.
    /// </summary>
    internal static class ResourcesNamespaces
    {
        public const string Resources = "http://obrotro.com/delivery-services/2-0/resources";

        public const string Launch = "http://obrotro.com/delivery-services/1-0/launch";

        public const string MachinePowerOff = "http://obrotro.com/delivery-services/1-0/machinepoweroff";

        public const string SessionState = "http://obrotro.com/delivery-services/1-0/sessionstate";

        public const string SessionParameters = "http://obrotro.com/delivery-services/1-0/sessionparams";
    }
}

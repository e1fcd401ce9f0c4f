namespace Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects
{
    /// <summary>
    /// How complete a resource enumeration was, from the enumeration attribute of the resources
    /// document.
    /// </summary>
    public enum EnumerationResultTypeDto
    {
        Success,
        Partial,
        Failure
    }
}

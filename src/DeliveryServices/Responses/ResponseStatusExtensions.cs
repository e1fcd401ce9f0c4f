/*
 * Reports whether a ResponseStatus is Success; every other value, errors included, gives false.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public static class ResponseStatusExtensions
    {
        public static bool IsSuccess(this ResponseStatus responseStatus)
        {
            return responseStatus == ResponseStatus.Success;
        }
    }
}

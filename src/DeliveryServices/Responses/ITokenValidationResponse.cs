namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Default implementation of the ITokenValidationResponse interface. This is a wrapper around JWT 
    /// validation, but adds the web response status codes.
    /// </summary>
    public interface ITokenValidationResponse : IProcessedResponse
    {
        /// <summary>
        /// Claims taken from the validated token. Each one may be null when the token does not
        /// carry it.
        /// </summary>
        string DisplayName { get; }
        string EmailAddress { get; }
        string UserName { get; }
        string UserOid { get; }
        string UserGuid { get; }
        string UserUPN { get; }
        string UserSID { get; }
        string DeviceId { get; }
    }
}

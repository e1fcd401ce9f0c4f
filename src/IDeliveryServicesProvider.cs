using System;
using System.ComponentModel;
using Dazzle.Model;


namespace Dazzle.DeliveryServicesClient
{

    #region IProvider

    /// <summary>
    /// Interface to a Delivery Services provider.
    /// This interface is used to retrieve various
    /// Workspace data from Delivery Services endpoints.
    /// </summary>
    public interface IDeliveryServicesProvider : IProvider, INotifyPropertyChanged, IDisposable, IDbDump, IICAProvider, IRADProvider
    {
        #region Get Data

        /// <summary>
        /// Retrieves the image.
        /// </summary>
        /// <param name="resource">resource.</param>
        /// <param name="pixelSize">The dimension in pixels.</param>
        /// <returns>The requested image.</returns>
        byte[] GetImage(IDeliveryServicesResource resource, int pixelSize);

        /// <summary>
        /// Retrieves the icon.
        /// </summary>
        /// <param name="resource">resource.</param>
        /// <param name="allowCredUi">Indicates whether CredUI is to be used if authentication is required.</param>
        /// <returns>The requested icon.</returns>
        byte[] GetIcon(IDeliveryServicesResource resource, bool allowCredUi);

        #endregion

        #region Subscription

        /// <summary>
        /// Subscribe to the resource.
        /// </summary>
        /// <param name="resource">Resource to subscribe to.</param>
        /// <param name="workflowData">Workflow data regarding the subscription.</param>
        /// <param name="allowCredUi"></param>
        /// <returns>Subscription details (possibly null).</returns>
        ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData workflowData, bool allowCredUi);

        /// <summary>
        /// Unsubscribe from the resource.
        /// </summary>
        /// <param name="resource">Resource to unsubscribe from.</param>
        /// <param name="allowCredUi"></param>
        void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi);

        /// <summary>
        /// Refreshes the provided resource with new values returned from the Store.
        /// </summary>
        /// <param name="resource">Resource to request from the store.</param>
        /// <param name="allowCredUi">Allows for authentication</param>
        void RefreshResource(IDeliveryServicesResource resource, bool allowCredUi);

        /// <summary>
        /// Performs Set Server Icon Display Order on the given Resource, if required
        /// </summary>
        /// <param name="resource">Resource to update display order on the store.</param>
        /// <param name="allowCredUi">Allows for authentication</param>
        void SetServerDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi);

        #endregion
        #region Get service instances

        /// <summary>
        /// Retrieves a service by type.
        /// </summary>
        /// <typeparam name="T">Service type.</typeparam>
        /// <returns>Service instance.</returns>
        T GetServices<T>();

        #endregion

        #region Properties
        /// <summary>
        /// Gets the value of a specified property.
        /// </summary>
        /// <param name="propertyName">Name of the property to look for.</param>
        /// <returns>Property value (or null if the property does not exist).</returns>
        string GetProperty(string propertyName);

        /// <summary>
        /// Updates roaming account subscriptions, desktops info and other details
        /// </summary>
        /// <param name="prop"></param>
        /// <param name="value"></param>
        void UpdateRoamingAccountEndpoints(string prop, string value);

        /// <summary>
        /// Action which needs to be invoked when log off is initiated due to inactivity
        /// </summary>
        Action<InactivityLogOffArgs> InactivityLogOffInitiated { get; set; }

        #endregion

        #region InactivityTimeout

        /// <summary>
        /// This method handles log off commands
        /// </summary>
        /// <param name="isExplicitLogoff"></param>
        void LogOffHandler(bool isExplicitLogoff);

        /// <summary>
        /// This method resets the inactivity timer
        /// </summary>
        void ResetInactivityTimer();

        /// <summary>
        /// This method initiates the inactivity timer
        /// </summary>
        void InitiateInactivityTimerLogOff();

        /// <summary>
        /// This method checks whether a log off is due at start up
        /// </summary>
        bool CheckIfItsTimetoLogOffOnStart();

        /// <summary>
        /// This method disposes the inactivity timer
        /// </summary>
        void DisposeInactivityTimer();

        /// <summary>
        /// Should be called after complete initialization of DSProvider, this method will do 
        /// inactivity timeout related checks and actions and will also act as hook for any 
        /// apps to perform any initializations in future after successful initialization of DSProvider
        /// </summary>
        /// <param name="OnInitiated"></param>
        void OnProviderInitialized(Action<InactivityLogOffArgs> OnInitiated, IDispatcher dispatcher, Components.LaunchError.ILaunchErrorHandler errorHandler);
        #endregion
    }

    /// <summary>
    /// Provides interface to access Delivery Services endpoints.
    /// </summary>
    public interface ILeaseApiWrapper
    {
        /// <summary>
        /// Read lease properties for a store; the frequency gives the minimum number of hours
        /// between refreshes.
        /// </summary>
        LeasePropertiesResponseModel GetLeasePropertiesResponse(bool allowCredUi, string friendlyName, string storeGuid, string userId, int minimumLeasePropertiesFrequencyInHours);
        /// <summary>
        /// Send a call-home payload as JSON; the minimum frequency is in minutes, unlike the lease
        /// properties, which use hours.
        /// </summary>
        CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string friendlyName, string storeGuid, string userId, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false);
    }
    #endregion
}

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The numeric values are explicit, so keep them if any are stored or sent.
    /// </summary>
    public enum RadeLicenseType
    {
        None = 0,
        Online = 1,
        Offline = 2,
        OnlineStreaming = 3,
        OfflineStreaming = 4
    }

    /// <summary>
    /// Controls when offline mode begins for a resource.
    /// </summary>
    public enum RadeOfflineMode
    {
        None = 0, //offline is not enabled.
        Immediate = 1, //offline mode is triggered when the app is enumerated.
        Launch = 2, //offline mode is triggered when launching the app.
    }
}

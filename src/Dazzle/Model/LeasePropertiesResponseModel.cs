namespace Dazzle.Model
{
    /// <summary>
    /// The JSON body of a lease properties reply; the lowercase names match its keys.
    /// </summary>
    public class LeasePropertiesResponseModel
    {
        public LeasePropertiesModel properties { get; set; }
    }

    /// <summary>
    /// The store's connection leasing settings.
    /// </summary>
    public class LeasePropertiesModel
    {
        public bool alwaysBypassAuthForCachedResources { get; set; }
        public bool bypassAuthForCachedResources { get; set; }
        public bool resourceLeasingEnabled { get; set; }
        public bool deleteResourceLeasesOnLogOff { get; set; }
        public int resourceLeaseValidityPeriodInDays { get; set; }
        public bool telemetryHeadlessLaunchEnabled { get; set; }
        public int telemetryLaunchShadowDelayMins { get; set; }
        public int telemetryLaunchMinTimeIntervalMins { get; set; }
    }
}

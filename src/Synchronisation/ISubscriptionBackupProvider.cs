/*
 * Declares the two backup modes and the contract to load, create, save and delete a stored
 * subscription backup.
 */
namespace Dazzle.DeliveryServicesClient.Synchronisation
{
    public enum BackupMode
    {
        ClearMissingResources,
        PreserveMissingResources
    }

    public interface ISubscriptionBackupProvider
    {
        SubscriptionBackup LoadBackup();

        SubscriptionBackup NewBackup();

        void SaveBackup(SubscriptionBackup backup);

        void DeleteBackup();
    }
}

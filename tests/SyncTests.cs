/*
 * Tests ServerSideSubscriptionSyncer, which keeps a per-provider backup file of the last in-sync
 * subscriptions. SyncServer sends the store only what changed locally since that backup. Each test
 * owns its store server and backup directory, so store state never carries over between tests. The
 * collection attribute runs these tests serially with others that change process-wide settings
 * such as Config.AnthemStoreDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dazzle.DeliveryServicesClient.Synchronisation;
using Dazzle.Model;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// ServerSideSubscriptionSyncer with a Provider that ProviderFactory builds, against a store
    /// stand-in of each test's own; backups go to a temporary directory of the test's own.
    /// </summary>
    [Collection("Process-wide settings")]
    public sealed class SyncTests : IDisposable
    {
        /// <summary>
        /// A fixture per instance rather than a class fixture, so subscriptions changed by one test
        /// never reach another; Dispose stops it.
        /// </summary>
        private readonly StoreFixture store = new StoreFixture();
        private readonly string directory = Path.Combine(Path.GetTempPath(), "DazzleSyncTests" + Guid.NewGuid().ToString("N"));
        private readonly Provider provider;
        private readonly Dictionary<string, Resource> resources;

        public SyncTests()
        {
            // Set before the provider is created; the backup file is written under this directory.
            Config.AnthemStoreDirectory = directory;
            provider = store.NewProvider();
            resources = StoreFixture.Refresh(provider);
        }

        private string BackupFile
        {
            // For a provider whose ID is "abc", this gives directory/Backup-abc.xml.
            get { return Path.Combine(directory, "Backup-" + provider.ID + ".xml"); }
        }

        [Fact]
        public void SyncServerUnsubscribesOnTheStoreWhatWasUnsubscribedLocallySinceTheBackup()
        {
            // Records the current state as in sync. A separate syncer instance then does the sync,
            // which shows that the backup is persisted to the file, not held in memory.
            new ServerSideSubscriptionSyncer(provider, provider.ID).NoteAllResourcesAreInSync(BackupMode.ClearMissingResources, resources.Values);
            resources["Farm1.Word"].State = SubscriptionState.NotSubscribed;

            new ServerSideSubscriptionSyncer(provider, provider.ID).SyncServer(false, resources.Values);

            Assert.Equal(ServerSubscriptionState.Unsubscribed, StoreFixture.Refresh(provider)["Farm1.Word"].ServerState);
        }

        [Fact]
        public void AResourceTheSyncUnsubscribedLeavesNoBackupSoALaterStoreSubscriptionSurvives()
        {
            // Sets a playlist on the store's copy of Word before the in-sync state is recorded.
            provider.SetPlaylists(StoreFixture.Refresh(provider)["Farm1.Word"], new[] { "Analysis" }, false);
            var synced = StoreFixture.Refresh(provider);
            var word = synced["Farm1.Word"];
            var syncer = new ServerSideSubscriptionSyncer(provider, provider.ID);
            syncer.NoteAllResourcesAreInSync(BackupMode.ClearMissingResources, synced.Values);
            word.State = SubscriptionState.NotSubscribed;
            word.Playlists = new List<string>();

            syncer.SyncServer(false, synced.Values);

            // After the sync unsubscribes Word, the backup must hold no entry for it.
            Assert.False(new SubscriptionBackupProvider(provider.ID).LoadBackup().ContainsBackupFor(word));
            // The store subscribes Word again and the local copy merges that server version. The
            // next sync must not undo this, because no backup entry marks Word as previously in
            // sync.
            provider.SetPlaylists(StoreFixture.Refresh(provider)["Farm1.Word"], new[] { "Analysis" }, false);
            word.MergeFromServerVersion(StoreFixture.Refresh(provider)["Farm1.Word"]);
            syncer.SyncServer(false, synced.Values);
            Assert.Equal(ServerSubscriptionState.Subscribed, StoreFixture.Refresh(provider)["Farm1.Word"].ServerState);
        }

        [Fact]
        public void SyncServerWritesPlaylistsChangedLocallyAndKeepsThoseChangedOnTheStore()
        {
            var syncer = new ServerSideSubscriptionSyncer(provider, provider.ID);
            syncer.NoteAllResourcesAreInSync(BackupMode.ClearMissingResources, resources.Values);
            // Notepad is changed on the store and merged into the local copy, while Word's
            // playlists change only locally. The sync must write Word's playlists and keep
            // Notepad's store-side value.
            provider.SetPlaylists(StoreFixture.Refresh(provider)["Farm1.Notepad"], new[] { "Store" }, false);
            resources["Farm1.Notepad"].MergeFromServerVersion(StoreFixture.Refresh(provider)["Farm1.Notepad"]);
            resources["Farm1.Word"].Playlists = new List<string> { "Office" };

            syncer.SyncServer(false, resources.Values);

            var stored = StoreFixture.Refresh(provider);
            Assert.Equal(new[] { "Office" }, stored["Farm1.Word"].ServerPlaylists);
            Assert.Equal(new[] { "Store" }, stored["Farm1.Notepad"].ServerPlaylists);
        }

        [Fact]
        public void ACorruptBackupIsReplacedByAnEmptyOneAndWithNothingOutOfSyncNothingIsSent()
        {
            // The corrupt file is written before the syncer is built, and constructing the syncer
            // removes it.
            Directory.CreateDirectory(directory);
            File.WriteAllText(BackupFile, "not a backup");
            var syncer = new ServerSideSubscriptionSyncer(provider, provider.ID);
            Assert.False(File.Exists(BackupFile));

            // With nothing out of sync, the sync writes no backup file.
            syncer.SyncServer(false, resources.Values);
            Assert.False(File.Exists(BackupFile));

            // With no backup to compare against, a local unsubscribe is not sent, so the store
            // keeps Word subscribed. This sync does write a backup file.
            resources["Farm1.Word"].State = SubscriptionState.NotSubscribed;
            syncer.SyncServer(false, resources.Values);
            Assert.Equal(ServerSubscriptionState.Subscribed, StoreFixture.Refresh(provider)["Farm1.Word"].ServerState);
            Assert.True(File.Exists(BackupFile));
        }

        public void Dispose()
        {
            store.Dispose();
            if (Directory.Exists(directory))
            {
                Directory.Delete(directory, true);
            }
        }
    }
}

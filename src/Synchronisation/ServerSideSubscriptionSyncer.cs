/*
 * Pushes local subscription changes to the server, using a stored backup of the last agreed state
 * to decide what changed on which side. The constructor loads that backup once into a field. Every
 * sync reads and updates that field, and each update is saved through the provider. `SyncServer`
 * returns early when nothing is out of sync. Otherwise it first unsubscribes on the server, then
 * pushes resolved playlists, and last records the result in the backup.
 * `RememberToCopyServerStateAtNextSync` and `DeleteBackup` both drop the file and reload. That
 * leaves an empty backup, so the next sync has no last-known state for any resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.IO;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.DeliveryServicesClient.Synchronisation
{
    public class ServerSideSubscriptionSyncer
    {
        readonly ISubscriptionProvider _subscriptionProvider;
        readonly ISubscriptionBackupProvider _backupProvider;
        /// <summary>
        /// Last agreed state, shared by every sync call and replaced when the file is deleted.
        /// </summary>
        SubscriptionBackup backup;

        public ServerSideSubscriptionSyncer(ISubscriptionProvider subscriptionProvider, string uniqueId)
            : this(subscriptionProvider, uniqueId, new LiveFile())
        {
        }

        public ServerSideSubscriptionSyncer(ISubscriptionProvider subscriptionProvider, string uniqueId, IFile fileSystem)
        {
            _subscriptionProvider = subscriptionProvider;
            _backupProvider = new SubscriptionBackupProvider(fileSystem, uniqueId);

            // A backup that cannot be read is deleted and replaced with an empty one, so the next
            // load does not fail the same way.
            try { backup = _backupProvider.LoadBackup(); }
            catch (Exception)
            {
                _backupProvider.DeleteBackup();
                backup = _backupProvider.NewBackup();
            }
        }

        public void SyncServer(bool allowCredUi, IEnumerable<Resource> ResourcesToKeepInSync)
        {
            if (Tracer.Sync.IsEnabled(TraceKind.Info))
            {
                using (Tracer.Sync.Block("SyncServer pre sync dump"))
                {
                    foreach (Resource r in ResourcesToKeepInSync)
                    {
                        if (r.State.IsLogicallySubscribed() || r.ServerState.IsSubscribed())
                        {
                            Tracer.Sync.Trace("id {0} state: c={1} s={2} OUS ={3} playlists: cp = {4} sp={5} OUS = {6} sync: support:{7}", r,
                            r.State, r.ServerState, r.IsStateOutOfSync(), Utils.DumpList(r.Playlists), Utils.DumpList(r.ServerPlaylists), r.ArePlaylistsOutOfSync(), r.SupportsServerSideSubscription);
                        }
                    }
                }
            }

            // Nothing is sent and the backup is not rewritten when every resource already matches.
            if (AllResourcesAlreadyInSync(ResourcesToKeepInSync))
            {
                Tracer.Sync.Trace("already in sync - exit");
                return;
            }

            // Removals are sent before playlist changes.
            SyncSubscriptions(backup, allowCredUi, ResourcesToKeepInSync);
            SyncPlaylists(backup, allowCredUi, ResourcesToKeepInSync);

            // Entries for resources missing from this call are kept, so a partial list does not
            // erase their history.
            NoteAllResourcesAreInSync(BackupMode.PreserveMissingResources, ResourcesToKeepInSync);
        }

        /// <summary>
        /// Records the given resources as agreed and saves the file at once. ClearMissingResources
        /// also drops entries for resources not in the list.
        /// </summary>
        public void NoteAllResourcesAreInSync(BackupMode backupMode, IEnumerable<Resource> ResourcesToKeepInSync)
        {
            backup.Update(ResourcesToKeepInSync, backupMode);
            _backupProvider.SaveBackup(backup);
        }

        public void RememberToCopyServerStateAtNextSync()
        {
            _backupProvider.DeleteBackup();
            // With the file gone, LoadBackup returns a new empty backup rather than failing.
            backup = _backupProvider.LoadBackup();
        }

        public void DeleteBackup()
        {
            _backupProvider.DeleteBackup();
            backup = _backupProvider.LoadBackup();
        }

        bool AllResourcesAlreadyInSync(IEnumerable<Resource> ResourcesToKeepInSync)
        {
            // An empty list counts as fully in sync.
            return !ResourcesToKeepInSync.Any(r => r.IsStateOutOfSync() || r.ArePlaylistsOutOfSync());
        }

        void SyncSubscriptions(SubscriptionBackup backup, bool allowCredUi, IEnumerable<Resource> ResourcesToKeepInSync)
        {
            // Only resources with a backup entry take part, because the three-way resolution needs
            // the last agreed state. The query is lazy and runs during the loop below.
            var toBeRemoved = ResourcesToKeepInSync
                .Where(resource => backup.ContainsBackupFor(resource))
                .Select(resource => new { resource, action = SyncLogic.ResolveRequiredSync(resource.State, resource.ServerState, backup[resource].SubscriptionState) })
                .Where(e => e.action == SyncAction.RemoveFromServer)
                .Select(e => new { e.action, e.resource });

            // Only RemoveFromServer can reach the switch, because of the filter above.
            foreach (var op in toBeRemoved)
                switch (op.action)
                {
                    case SyncAction.RemoveFromServer:
                        Tracer.Sync.Trace("RemoveFromServer {0}", op.resource);
                        _subscriptionProvider.Unsubscribe(op.resource, allowCredUi);
                        break;
                }
        }

        void SyncPlaylists(SubscriptionBackup backup, bool allowCredUi, IEnumerable<Resource> ResourcesToKeepInSync)
        {
            IEnumerable<string> newPlaylists;
            IEnumerable<string> lastKnownPlaylists;

            // Playlists are only pushed for resources that the server lists as subscribed and that
            // are also logically subscribed locally.
            foreach (var resource in ResourcesToKeepInSync.Where(r => r.ServerState.IsSubscribed()))
            {
                if (resource.State.IsLogicallySubscribed())
                {
                    Playlist.AssertOnlyOnePlaylist(resource.ServerPlaylists);
                    Playlist.AssertOnlyOnePlaylist(resource.Playlists);

                    if (backup.ContainsBackupFor(resource))
                    {
                        lastKnownPlaylists = backup.GetLastKnownPlaylistsFor(resource);
                        Playlist.AssertOnlyOnePlaylist(lastKnownPlaylists);
                        // With a backup entry, the last-known playlists let the resolution tell
                        // which side changed. Without one, only the local and server lists are
                        // used.
                        newPlaylists = SyncLogic.ResolvePlaylists(resource.Playlists, resource.ServerPlaylists, lastKnownPlaylists);
                        Playlist.AssertOnlyOnePlaylist(newPlaylists);
                    }
                    else
                    {
                        newPlaylists = SyncLogic.ResolvePlaylists(resource.Playlists, resource.ServerPlaylists);
                        Playlist.AssertOnlyOnePlaylist(newPlaylists);
                    }

                    // Order is ignored, so a server list holding the same names is not sent again.
                    if (!Playlist.EqualsUnordered(resource.ServerPlaylists, newPlaylists))
                    {
                        Tracer.Sync.Trace("Sync Playlists {0}", resource);
                        _subscriptionProvider.SetPlaylists(resource, newPlaylists, allowCredUi);
                    }
                }
            }
        }
    }
}

/*
 * Keeps the last agreed state of each resource in memory, keyed by its id within the farm. It can
 * be built from deserialized entries or from the resources that currently need a backup. `Update`
 * adjusts the map in a fixed order: an optional prune of entries for unlisted resources, then
 * removal of resources now back in the default state, then adding or merging entries for resources
 * that need one. Lookups for unknown resources fall back to NotSubscribed and an empty playlist
 * list. Two backups are equal when their values compare equal in enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.Synchronisation
{
    public class SubscriptionBackup
    {
        #region Constructors
        /// <summary>
        /// Reported for any resource without an entry.
        /// </summary>
        const SubscriptionState DefaultState = SubscriptionState.NotSubscribed;

        /// <summary>
        /// Rebuilt as a whole by InitDictionary. ToDictionary throws ArgumentException if two
        /// entries share an id.
        /// </summary>
        Dictionary<string, ResourceStateBackup> dictionary;

        public SubscriptionBackup()
            : this(Enumerable.Empty<ResourceStateBackup>())
        {
        }

        /// <summary>
        /// Used by SubscriptionBackupProvider.LoadBackup
        /// </summary>
        public SubscriptionBackup(IEnumerable<ResourceStateBackup> resourcesBackup)
        {
            InitDictionary(resourcesBackup);
        }

        public SubscriptionBackup(IEnumerable<Resource> resourcesToKeepInSync)
        {
            // Only resources that pass NeedsBackup get an entry, so the strict constructor of
            // ResourceStateBackup never throws here.
            var resources = resourcesToKeepInSync.Where(r => 
                        ResourceStateBackup.NeedsBackup(r)
                ).Select(resource => new ResourceStateBackup(resource)).ToList();

            InitDictionary(resources);
        }
        #endregion

        #region Properties
        public bool IsEmpty { get { return dictionary.Count == 0; } }
        /// <summary>
        /// Throws KeyNotFoundException for an unknown resource; callers check ContainsBackupFor
        /// first.
        /// </summary>
        public ResourceStateBackup this[Resource resource] { get { return dictionary[resource.IdWithinFarm]; } }
        public List<ResourceStateBackup> BackupValues
        {
            get
            {
                if (dictionary == null) 
                {
                    return new List<ResourceStateBackup>();
                }
                return dictionary.Values.ToList();
            }
        }

        #endregion

        #region Public methods

        public bool ContainsBackupFor(Resource resource)
        {
            return dictionary.ContainsKey(resource.IdWithinFarm);
        }

        public SubscriptionState GetLastKnownStateFor(Resource resource)
        {
            if (dictionary.ContainsKey(resource.IdWithinFarm))
                return dictionary[resource.IdWithinFarm].SubscriptionState;
            return DefaultState;
        }

        public IEnumerable<string> GetLastKnownPlaylistsFor(Resource resource)
        {
            if (dictionary.ContainsKey(resource.IdWithinFarm))
                return dictionary[resource.IdWithinFarm].Playlists;
            return Enumerable.Empty<string>();
        }

        public void Update(IEnumerable<Resource> resourcesToKeepInSync, BackupMode backupMode)
        {
            // Pruning runs first, so resources missing from the list lose their entries before the
            // rest of the update.
            if (backupMode == BackupMode.ClearMissingResources)
                RemoveAllExcept(resourcesToKeepInSync);
            // Removal runs before adding. A resource that has returned to default loses its old
            // entry, and NeedsBackup keeps it from being added back.
            RemoveResourcesInDefaultState(resourcesToKeepInSync);
            AddOrReplaceResourcesNeedingBackup(resourcesToKeepInSync);
        }

        #endregion

        #region Private methods
        void InitDictionary(IEnumerable<ResourceStateBackup> resources)
        {
            dictionary = resources.ToDictionary(r => r.IdWithinFarm, r => r);
        }

        void AddOrReplace(IEnumerable<Resource> newResources)
        {
            foreach (var newResource in newResources)
                AddOrReplace(newResource);
        }

        void AddOrReplace(Resource newResource)
        {
            ResourceStateBackup mergedBackup;
            if (dictionary.ContainsKey(newResource.IdWithinFarm))
            {
                var oldBackup = dictionary[newResource.IdWithinFarm];
                // Merging keeps playlists from the old entry that are still out of sync.
                mergedBackup = new ResourceStateBackup(oldBackup, newResource);
                dictionary[newResource.IdWithinFarm] = mergedBackup;
            }
            else
            {
                dictionary[newResource.IdWithinFarm] = new ResourceStateBackup(newResource);
            }
        }

        void RemoveAllExcept(IEnumerable<Resource> resourcesToKeep)
        {
            // This is a cross join on id. A resource listed twice yields its entry twice, which
            // makes ToDictionary throw.
            var resources = dictionary.Values
                .SelectMany(have => resourcesToKeep, (have, want) => new {have, want})
                .Where(e => e.have.IdWithinFarm == e.want.IdWithinFarm)
                .Select(e => e.have);
            InitDictionary(resources);
        }

        void RemoveAll(IEnumerable<Resource> resourcesToRemove)
        {
            var entriesToRemove = dictionary.Values
                .SelectMany(have => resourcesToRemove, (have, wantGone) => new { have, wantGone})
                .Where(e => e.have.IdWithinFarm == e.wantGone.IdWithinFarm)
                .Select(e => e.have);
            // Except relies on the value Equals and GetHashCode of ResourceStateBackup.
            var resources = dictionary.Values.Except(entriesToRemove);
            InitDictionary(resources);
        }

        void RemoveResourcesInDefaultState(IEnumerable<Resource> resourcesToKeepInSync)
        {
            // Only resources that fully agree on both sides and hold nothing beyond the default
            // are removed.
            var resources = resourcesToKeepInSync
                .Where(r => !r.IsStateOutOfSync())
                .Where(r => !r.ArePlaylistsOutOfSync())
                .Where(r => ResourceStateBackup.SyncableDataIsInDefaultState(r));
            RemoveAll(resources);
        }

        void AddOrReplaceResourcesNeedingBackup(IEnumerable<Resource> resourcesToKeepInSync)
        {
            // A resource whose state is still disputed is skipped, so its earlier entry stays as
            // it is.
            var resources = resourcesToKeepInSync.Where(ResourceStateBackup.NeedsBackup);
            AddOrReplace(resources);
        }
        #endregion

        #region Equality

        public override bool Equals(object obj)
        {
            return Equals(obj as SubscriptionBackup);
        }

        public bool Equals(SubscriptionBackup other)
        {
            if (other == null) return false;
            // The order of the values matters as well as their content.
            return BackupValues.SequenceEqual(other.BackupValues);
        }

        public override int GetHashCode()
        {
            // The entry count, not the dictionary reference, so equal backups hash alike.
            if (dictionary == null) return 0;
            return dictionary.Count;
        }
        #endregion
    }
}

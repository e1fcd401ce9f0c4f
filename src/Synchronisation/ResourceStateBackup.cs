/*
 * Records, for one resource, the subscription state and the playlists that the local machine and
 * the server last agreed on, in a form the data contract serializer can write and read. A fresh
 * entry can only be built when the local and server states agree and the data is not in its
 * default state; `NeedsBackup` checks the same two conditions. The merge constructor combines a
 * current resource with its earlier entry. It keeps playlists that are still unresolved from the
 * old entry and falls back to the old state while the two sides disagree. Equality and hashing are
 * by value, so collections of entries can compare and deduplicate them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Dazzle.Logger;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.Synchronisation
{
    [DataContract(Name = "Resource")]
    public class ResourceStateBackup
    {
        [DataMember]
        public string IdWithinFarm;
        [DataMember]
        public SubscriptionState SubscriptionState;
        [DataMember]
        public List<string> Playlists;

        /// <summary>
        /// Parameterless constructor for deserialization; it starts with an empty id and an empty,
        /// non-null playlist list.
        /// </summary>
        public ResourceStateBackup()
        {
            IdWithinFarm = "";
            Playlists = new List<string>();
        }

        public ResourceStateBackup(Resource resource)
        {
            // Throws ArgumentException before any field is set, so an invalid resource never
            // yields a half-filled entry.
            ValidateResourceNeedsBackup(resource);
            IdWithinFarm = resource.IdWithinFarm;
            SubscriptionState = resource.State;
            Playlists = GetPlaylistsInSync(resource).ToList();
        }

        public ResourceStateBackup(ResourceStateBackup oldBackup, Resource resource)
        {
            IdWithinFarm = resource.IdWithinFarm;
            // While local and server disagree, the last agreed state from the old entry is kept
            // rather than the disputed current one.
            SubscriptionState = IsStateValidForBackup(resource) ? resource.State : oldBackup.SubscriptionState;
            // In-sync playlists come first, then the old ones still unresolved. For example, old
            // [A], local [A, B], server [B] gives [B] + [A] = [B, A].
            Playlists = GetPlaylistsInSync(resource).Concat(GetUnResolvedOutOfSyncPlaylists(oldBackup, resource)).ToList();
            // The single-playlist rule is asserted only for subscribed entries.
            if (SubscriptionState.IsLogicallySubscribed())
                Playlist.AssertOnlyOnePlaylist(Playlists);
        }

        static IEnumerable<string> GetUnResolvedOutOfSyncPlaylists(ResourceStateBackup oldBackup, Resource resource)
        {
            // An old playlist survives only when exactly one side holds it. If both sides or
            // neither side hold it, the difference is settled and it is dropped.
            return oldBackup.Playlists.Where(playlist => resource.Playlists.Contains(playlist) != resource.ServerPlaylists.Contains(playlist)).ToList();
        }

        public static bool NeedsBackup(Resource r)
        {
            if (Tracer.Sync.IsEnabled(TraceKind.Verbose))
            {
                Tracer.Sync.Trace("Resource.NeedsBackup id={0} isvalid={1} indefaultstate={2}", 
                    new object[] { r, 
            			IsStateValidForBackup(r), 
            			SyncableDataIsInDefaultState(r)});
            }
            // True only when the states agree and there is something beyond the default to
            // remember.
            return IsStateValidForBackup(r) && !SyncableDataIsInDefaultState(r);
        }
        static void ValidateResourceNeedsBackup(Resource resource)
        {
            if (!IsStateValidForBackup(resource))
                throw new ArgumentException(
                    "The state of a Resource may only be backed up if the local state and server state match.",
                    "resource");
            if (SyncableDataIsInDefaultState(resource))
                throw new ArgumentException(
                    "A resource may only be backed up if the data is not in the default state (State is NotSubscribed and has no playilsts matching on the local machine and server).",
                    "resource");
        }

        public static bool IsStateValidForBackup(Resource resource)
        {
            // Compares the local logical subscription with the server's subscription flag; a
            // mismatch means the sync is still pending.
            return resource.State.IsLogicallySubscribed() == resource.ServerState.IsSubscribed();
        }

        public static bool SyncableDataIsInDefaultState(Resource resource)
        {
            // Default means not logically subscribed and no playlist present on both sides.
            return !resource.State.IsLogicallySubscribed() && !GetPlaylistsInSync(resource).Any();
        }

        static IEnumerable<string> GetPlaylistsInSync(Resource resource)
        {
            // Intersect returns distinct names in the order of the local list.
            return resource.Playlists.Intersect(resource.ServerPlaylists);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ResourceStateBackup);
        }

        public bool Equals(ResourceStateBackup other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // Playlists are compared in order, so the same names in another order are not equal.
            return Equals(other.IdWithinFarm, IdWithinFarm) && Equals(other.SubscriptionState, SubscriptionState) &&
                   ((Playlists == null && other.Playlists == null) ||
                    (Playlists != null && other.Playlists != null && Playlists.SequenceEqual(other.Playlists)));
        }

        public override int GetHashCode()
        {
            int result = IdWithinFarm != null ? IdWithinFarm.GetHashCode() : 0;
            result = (result*397) ^ SubscriptionState.GetHashCode();
            // The playlist count, not the list reference, so equal entries hash alike.
            result = (result*397) ^ (Playlists != null ? Playlists.Count : 0);
            return result;
        }
    }
}

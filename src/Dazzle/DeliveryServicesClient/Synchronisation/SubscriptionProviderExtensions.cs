using System.Collections.Generic;
using System.Linq;
using Dazzle.Model;
using Dazzle.ResourceProvider;

namespace Dazzle.DeliveryServicesClient.Synchronisation
{
    public static class SubscriptionProviderExtensions
    {
        /// <summary>
        /// Sends the playlists as the subscription's playlist property of a subscribed resource,
        /// and notes them as the store's playlists once the store has taken them.
        /// </summary>
        public static void SetPlaylists(this ISubscriptionProvider subscriptionProvider, Resource resource, IEnumerable<string> playlists, bool allowCredUi)
        {
            var data = new SubscriptionData();
            data.SetList(ResourceDtoConverter.PlaylistKey, playlists);
            subscriptionProvider.Subscribe(resource, data, allowCredUi);
            resource.ServerPlaylists = playlists.ToList();
        }
    }
}

using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.Model;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Utility class for converting between DTO objects and ISubscriptionData for the Dazzle client.
    /// </summary>
    public static class DSSubscriptionData
    {
        /// <summary>
        /// Converts a collection of SubscriptionPropertyDto objects to an ISubscriptionData instance.
        /// </summary>
        /// <param name="subscriptionPropertiesDto">The collection of DTOs to convert</param>
        /// <returns>An ISubscriptionData instance</returns>
        public static ISubscriptionData FromDto(IEnumerable<SubscriptionPropertyDto> subscriptionPropertiesDto)
        {
            var data = new SubscriptionData();
            // A null collection yields empty data, and null entries are skipped.
            if (subscriptionPropertiesDto != null)
            {
                foreach (var dto in subscriptionPropertiesDto)
                {
                    if (dto != null)
                    {
                        // If a key repeats, SetList runs once for each entry in order, so the last
                        // entry for a key is the one applied last.
                        data.SetList(dto.PropertyKey, dto.Values);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Converts an ISubscriptionData instance to a SubscriptionPropertiesDto.
        /// </summary>
        /// <param name="data">The ISubscriptionData to convert</param>
        /// <returns>A SubscriptionPropertiesDto instance</returns>
        public static SubscriptionPropertiesDto ToDto(ISubscriptionData data)
        {
            var dto = new SubscriptionPropertiesDto();
            dto.Properties = new List<SubscriptionPropertyDto>();

            if (data != null)
            {
                foreach (var item in data.Items)
                {
                    // A null value list becomes an empty list, so every property in the DTO has a
                    // non-null Values list.
                    dto.Properties.Add(new SubscriptionPropertyDto(item.Key, item.Value != null ? item.Value.ToList() : new List<string>()));
                }
            }

            return dto;
        }
    }
}

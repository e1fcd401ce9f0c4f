using System.Runtime.CompilerServices;
using Shared;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Integer hash code computation class that can compute a single integer hash code from
    /// multiple inputs. It can efficiently hash resource lists by hashing key
    /// values from each resource.
    /// </summary>
    class HashBuilder
    {
        private int hashCode;

        /// <summary>
        /// Update the hash with another integer.
        /// </summary>
        /// <remarks>
        /// Internal implementation is a combination of shift and XOR operations
        /// modified so that the computed value will be modulo a 8 digit number.
        /// </remarks>
        /// <param name="c">Value to add to the hash.</param>
        public void Update(int c)
        {
            // The hash is order-sensitive. Starting from 0, Update(5) gives 5, then Update(3)
            // gives 5*128+3 = 643. Overflow wraps, and % keeps the dividend's sign, so results lie
            // between -99999988 and 99999988.
            hashCode = ((hashCode << 7) + c) % 99999989;
        }

        /// <summary>
        /// Update the hash with another object. Uses 32 bit hash code of the string
        /// version of that object.
        /// </summary>
        /// <param name="o">Object to add to the hash.</param>
        public void Update(object o)
        {
            // Null adds nothing, so a null value and an omitted call hash alike.
            if (o != null)
            {
                var s = o.ToString();
                Update(s.GetPersistentHashCode());
            }
        }

        public void Update(Resource r)
        {
            if (r != null)
            {
                // Reordering these calls changes the hash produced for the same resource.
                Update(r.IdWithinFarm);
                Update(r.BaseImageUrl);
                Update(r.ServerSideDisplayOrder);
                Update((int)r.ServerState);
                Update((int)r.State);
                Update(r.Keywords);
            }
        }

        /// <summary>
        /// Return a hash that represents the current state of the hash builder based
        /// on what values have been added.
        /// </summary>
        /// <returns>String hash.</returns>
        public string ToHashString()
        {
            return hashCode.ToString();
        }
    }
}

/*
 * Wraps a comma-separated Accept header string built from ContentType values, with value equality,
 * so two instances built from the same list compare and hash alike.
 */
using Shared;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AcceptHeaderValue
    {
        public static AcceptHeaderValue Anything = new AcceptHeaderValue("*/*");
        private readonly string value;

        public AcceptHeaderValue(params ContentType[] types)
        {
            value = ConvertTypesToString(types);
        }

        /// <summary>
        /// Materialises the sequence once before delegating. A null sequence makes ToArray throw
        /// ArgumentNullException here, so it never reaches the null check in ConvertTypesToString.
        /// </summary>
        public AcceptHeaderValue(IEnumerable<ContentType> types) : this(types.ToArray())
        {
        }

        private AcceptHeaderValue(string value)
        {
            this.value = value;
        }

        public AcceptHeaderValue(AcceptHeaderValue copy) : this(copy.value)
        {
        }

        public override string ToString()
        {
            return value;
        }

        public static implicit operator AcceptHeaderValue(ContentType contentType)
        {
            return new AcceptHeaderValue(contentType);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AcceptHeaderValue);
        }

        public bool Equals(AcceptHeaderValue other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Compares the stored header text with string equality. Instances built separately
            // from the same types in the same order are equal; the same types in a different order
            // are not.
            return Equals(other.value, value);
        }

        public override int GetHashCode()
        {
            if (value == null)
            {
                return 0;
            }
            return value.GetPersistentHashCode();
        }

        /// <summary>
        /// Drops null, None and Unknown entries and joins the rest with ", ". For example, A, None,
        /// B gives "A, B", where A and B are their ToString texts. A null, empty or fully filtered
        /// list gives an empty string.
        /// </summary>
        private static string ConvertTypesToString(IEnumerable<ContentType> types)
        {
            if (types != null)
            {
                IEnumerable<string> source = from t in types
                                             where t != null
                                             where t != ContentType.None
                                             where t != ContentType.Unknown
                                             select t.ToString();
                return string.Join(", ", source.ToArray<string>());
            }
            return "";
        }
    }
}

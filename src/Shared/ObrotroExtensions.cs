namespace Shared
{
    public static class ObrotroExtensions
    {
        /// <summary>
        /// A string hash that is the same in every process and run, unlike string.GetHashCode.
        /// </summary>
        public static int GetPersistentHashCode(this string value)
        {
            unchecked
            {
                int hash1 = 5381;
                int hash2 = hash1;
                for (int i = 0; i < value.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ value[i];
                    if (i + 1 < value.Length)
                    {
                        hash2 = ((hash2 << 5) + hash2) ^ value[i + 1];
                    }
                }
                return hash1 + (hash2 * 1566083941);
            }
        }
    }
}

using System;

namespace Dazzle.Model
{
    /// <summary>
    /// A provider of resources: one store account of the user.
    /// </summary>
    public interface IProvider
    {
        /// <summary>
        /// The name the user knows the account by.
        /// </summary>
        string FriendlyName { get; }

        /// <summary>
        /// True for an account of a cloud store; null when that is not known.
        /// </summary>
        bool? IsCloudAccount();

        /// <summary>
        /// The URL the account was configured with.
        /// </summary>
        Uri GetStoreURL();

        /// <summary>
        /// When the user was last active with this account, kept across runs; DateTime.MaxValue
        /// when no time has been recorded.
        /// </summary>
        DateTime LastActiveTime { get; set; }

        /// <summary>
        /// One of the account's values by name (see Config's property names); null when it has
        /// no such value.
        /// </summary>
        string GetProperty(string propertyName);
    }
}

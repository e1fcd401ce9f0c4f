using System;

namespace Dazzle.Model
{
    /// <summary>
    /// The kinds of client that can deliver a resource, from the store's clienttype names.
    /// </summary>
    [Flags]
    public enum ClientTypes
    {
        None = 0x00,
        /// <summary>
        /// "ica30": launched through an ICA file.
        /// </summary>
        Ica30 = 0x01
    }
}

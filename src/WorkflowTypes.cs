using System;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// A flags enum with zero named NoneOrImmediate, so a HasFlag check against it is always true.
    /// </summary>
    [Flags]
    public enum WorkflowTypes
    {
        NoneOrImmediate = 0x00,   // Enumerated
        Interactive = 0x01        // Collected keywords directly from fed
    }
}

// Stand-in for the auth manager client's AuthenticationFlags: the flags the library sets on its
// requests. The stand-in signs nobody in, so it carries them without acting on them.
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    [Flags]
    public enum AuthenticationFlags
    {
        AllowCredentialUI = 0x1,
        SuppressUserInteraction = 0x2,
        AuthmanConnManaged = 0x4,
        Inquire = 0x8,
        Interactive = 0x10,
        AllowCredUiAuthentication = 0x20,
        OnlyUseSSOCredentialIfExactMatch = 0x40
    }
}

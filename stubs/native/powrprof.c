/* Stands in for powrprof.dll, the power notifications: a registration keeps the subscriber's
   callback and context until it is unregistered, and RaisePowerEvent (the stand-in's own) passes
   a power event (a PBT_ value) to every callback registered, as the system does on suspend and
   resume. */
#include <stdint.h>
#include <stdlib.h>

typedef uint32_t (*DeviceNotifyCallbackRoutine)(void *context, uint32_t type, void *setting);

typedef struct Registration
{
    DeviceNotifyCallbackRoutine callback;
    void *context;
    struct Registration *next;
} Registration;

static Registration *registrations;

/* recipient points to the subscriber's DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS (callback, context). */
uint32_t PowerRegisterSuspendResumeNotification(uint32_t flags, void **recipient, void **registrationHandle)
{
    Registration *registration = malloc(sizeof(Registration));
    registration->callback = (DeviceNotifyCallbackRoutine)recipient[0];
    registration->context = recipient[1];
    registration->next = registrations;
    registrations = registration;
    *registrationHandle = registration;
    return 0;
}

uint32_t PowerUnregisterSuspendResumeNotification(void *registrationHandle)
{
    for (Registration **link = &registrations; *link != NULL; link = &(*link)->next)
    {
        if (*link == registrationHandle)
        {
            *link = (*link)->next;
            free(registrationHandle);
            return 0;
        }
    }
    return 6; /* ERROR_INVALID_HANDLE */
}

void RaisePowerEvent(uint32_t type)
{
    /* The next one is taken first, since a callback may unregister its own. */
    for (Registration *registration = registrations, *next; registration != NULL; registration = next)
    {
        next = registration->next;
        registration->callback(registration->context, type, NULL);
    }
}

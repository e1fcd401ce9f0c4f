/* Stands in for ReceiverShim.dll, the receiver's native shim: GetPrimaryStore answers the
   primary store's service record id from the setting RECEIVER_PRIMARY_STORE (empty when unset). */
#include <stdint.h>
#include <stdlib.h>

void GetPrimaryStore(uint16_t *primaryStoreID, int size)
{
    const char *id = getenv("RECEIVER_PRIMARY_STORE");
    int i = 0;
    for (; id != NULL && id[i] != 0 && i < size - 1; i++)
    {
        primaryStoreID[i] = (unsigned char)id[i];
    }
    if (size > 0)
    {
        primaryStoreID[i] = 0;
    }
}

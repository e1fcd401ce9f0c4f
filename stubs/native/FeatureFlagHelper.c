/* Stands in for FeatureFlagHelper.dll, the native feature-flag library: its one export that the
   library calls answers from the flags file named by the setting FEATURE_FLAGS_FILE, read at each
   call. Its lines are name=value; the query reads the flag named after itself, true when the value
   is "true" or "1". */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The value of the flag called name copied into value; 0 when the flag is found, else 1. */
static int ReadFlag(const char *name, char *value, size_t size)
{
    char line[1024];
    size_t length = strlen(name);
    const char *path = getenv("FEATURE_FLAGS_FILE");
    FILE *file = path == NULL ? NULL : fopen(path, "r");
    int status = 1;
    while (file != NULL && status != 0 && fgets(line, sizeof(line), file) != NULL)
    {
        if (strncmp(line, name, length) == 0 && line[length] == '=')
        {
            line[strcspn(line, "\r\n")] = 0;
            snprintf(value, size, "%s", line + length + 1);
            status = 0;
        }
    }
    if (file != NULL)
    {
        fclose(file);
    }
    return status;
}

int isAuthenticatedGACSSupportEnabled(void)
{
    char value[256];
    return ReadFlag("isAuthenticatedGACSSupportEnabled", value, sizeof(value)) == 0
        && (strcmp(value, "true") == 0 || strcmp(value, "1") == 0);
}

/* Stands in for FeatureFlagHelper.dll, the native feature-flag library: every export answers from
   the flags file named by the setting FEATURE_FLAGS_FILE, read at each call. Its lines are
   name=value; a parameterless query reads the flag named after itself, true when the value is
   "true" or "1". Status: 0 found, 1 not found. */
#include <stdint.h>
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

/* A UTF-16 flag key as the 8-bit name the flags file uses. */
static void Narrow(const uint16_t *key, char *name, size_t size)
{
    size_t i = 0;
    for (; key[i] != 0 && i < size - 1; i++)
    {
        name[i] = (char)key[i];
    }
    name[i] = 0;
}

int isAuthenticatedGACSSupportEnabled(void)
{
    char value[256];
    return ReadFlag("isAuthenticatedGACSSupportEnabled", value, sizeof(value)) == 0
        && (strcmp(value, "true") == 0 || strcmp(value, "1") == 0);
}

int getFeatureFlagStringValue(const uint16_t *strFlagKey, uint16_t *strFlagVal, int flagValSize)
{
    char name[256];
    char value[1024] = "";
    Narrow(strFlagKey, name, sizeof(name));
    int status = ReadFlag(name, value, sizeof(value));
    int i = 0;
    for (; value[i] != 0 && i < flagValSize - 1; i++)
    {
        strFlagVal[i] = (unsigned char)value[i];
    }
    if (flagValSize > 0)
    {
        strFlagVal[i] = 0;
    }
    return status;
}

int getFeatureFlagDwordValue(const uint16_t *strFlagKey, int *featureFlagStatus, int isProcessImpersonationNeeded, void *hSessionToken)
{
    char name[256];
    char value[256];
    Narrow(strFlagKey, name, sizeof(name));
    *featureFlagStatus = ReadFlag(name, value, sizeof(value));
    return *featureFlagStatus == 0 ? (int)strtol(value, NULL, 0) : 0;
}

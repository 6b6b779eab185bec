/* Stand-in for the Btrieve engine's BTRCALLID (w3btrv7.dll), which is not on these machines.
 * It is not Btrieve: a "file" is a text file whose lines are its records. Open takes the file
 * name from the key buffer (backslashes read as '/'), get-first and get-next return the lines
 * in order (status 9 at the end), close and reset release the file; any other operation
 * answers status 1 (invalid operation). Build: gcc -shared -fPIC -o libw3btrv7.so w3btrv7.c */
#include <stdio.h>
#include <string.h>

#define B_OPEN 0
#define B_CLOSE 1
#define B_GET_NEXT 6
#define B_GET_FIRST 12
#define B_RESET 28

static int readRecord(FILE *f, void *data, unsigned int *len)
{
    char line[4096];
    size_t n;
    if (fgets(line, sizeof line, f) == NULL)
        return 9;
    n = strcspn(line, "\r\n");
    if (n > *len)
        n = *len;
    memcpy(data, line, n);
    *len = (unsigned int)n;
    return 0;
}

short BTRCALLID(unsigned short op, unsigned char *posBlk, void *data, unsigned int *dataLen,
                unsigned char *keyBuf, unsigned char keyLen, char keyNum, void *clientId)
{
    FILE *f;
    memcpy(&f, posBlk, sizeof f);
    switch (op)
    {
    case B_OPEN:
    {
        char name[256];
        int i;
        for (i = 0; i < keyLen && i < 255 && keyBuf[i] != 0; i++)
            name[i] = keyBuf[i] == '\\' ? '/' : keyBuf[i];
        name[i] = 0;
        f = fopen(name, "r");
        if (f == NULL)
            return 12;
        memcpy(posBlk, &f, sizeof f);
        return 0;
    }
    case B_GET_FIRST:
        if (f == NULL)
            return 3;
        rewind(f);
        return readRecord(f, data, dataLen);
    case B_GET_NEXT:
        if (f == NULL)
            return 3;
        return readRecord(f, data, dataLen);
    case B_CLOSE:
    case B_RESET:
        if (f != NULL && op == B_CLOSE)
            fclose(f);
        memset(posBlk, 0, sizeof f);
        return 0;
    default:
        return 1;
    }
}

/*
 * Stand-in for the one function of the .NET Framework's mscoree.dll that the tree calls,
 * StrongNameSignatureVerificationEx, when it runs under Mono on Linux (Mono finds it as
 * libmscoree.so beside the calling assembly). Mono has no such library; the check is handed
 * on to Mono's strong-name tool, `sn -q -v <file>`, which verifies the file's signature
 * against the public key it carries. Skip lists do not exist here, so the check always runs.
 */
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/wait.h>

extern char **environ;

/* The path comes as UTF-16 (CharSet.Unicode); sn takes UTF-8. */
static char *to_utf8(const uint16_t *text)
{
    size_t length = 0;
    while (text[length]) length++;
    char *result = malloc(length * 3 + 1), *out = result;
    for (size_t i = 0; i < length; i++) {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length)
            c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) *out++ = (char)c;
        else if (c < 0x800) { *out++ = (char)(0xC0 | c >> 6); *out++ = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { *out++ = (char)(0xE0 | c >> 12); *out++ = (char)(0x80 | (c >> 6 & 0x3F)); *out++ = (char)(0x80 | (c & 0x3F)); }
        else { *out++ = (char)(0xF0 | c >> 18); *out++ = (char)(0x80 | (c >> 12 & 0x3F)); *out++ = (char)(0x80 | (c >> 6 & 0x3F)); *out++ = (char)(0x80 | (c & 0x3F)); }
    }
    *out = 0;
    return result;
}

unsigned char StrongNameSignatureVerificationEx(const uint16_t *file_path, unsigned char force_verification, unsigned char *was_verified)
{
    (void)force_verification;
    char *path = to_utf8(file_path);
    char *arguments[] = { "sn", "-q", "-v", path, NULL };
    pid_t child;
    int status = -1;
    if (posix_spawnp(&child, "sn", NULL, NULL, arguments, environ) == 0)
        waitpid(child, &status, 0);
    free(path);
    *was_verified = status == 0;
    return status == 0;
}

/*
 * Stand-in for netapi32.dll (Windows): NetWkstaUserEnum (level 1, WKSTA_USER_INFO_1) and
 * NetApiBufferFree. Built into bin/libnetapi32.so; reached from the agent's
 * DllImport("netapi32.dll") through the dllmap line of jalsavel.exe.config. It plays the Windows
 * PCs that the agent asks for their logged-on users.
 *
 * Users file: the file named by the environment variable NETAPI32_USERS_FILE, otherwise
 * netapi32-users.txt in the folder of this library (the programs' output folder). One line per
 * logged-on user, fields separated by blanks, '#' starts a comment line:
 *     <address> <user> <logon domain>
 *     e.g.  127.0.0.2  alice  EXAMPLE
 * The server name asked ("127.0.0.2", "\\127.0.0.2", or a host name) is matched against <address>
 * without regard to case. A server with lines answers those users; any other server is not
 * reachable: ERROR_BAD_NETPATH (53), as Windows answers.
 * Strings go out as UTF-16 (CharSet.Unicode under Mono); each answer is one malloc'ed block that
 * NetApiBufferFree frees.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NERR_Success 0
#define ERROR_BAD_NETPATH 53
#define ERROR_INVALID_LEVEL 124
#define MAX_USERS 64

typedef uint16_t WCHAR;
typedef struct { WCHAR *username, *logon_domain, *oth_domains, *logon_server; } WKSTA_USER_INFO_1;
typedef struct { char user[256], domain[256]; } entry_t;

/* UTF-16 -> UTF-8 (for the server name asked). */
static void from_utf16(const WCHAR *in, char *out, size_t outsz)
{
    size_t o = 0;
    out[0] = '\0';
    if (!in) return;
    for (; *in && o + 4 < outsz; in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (in[1] - 0xDC00); in++; }
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = '\0';
}

/* UTF-8 -> UTF-16 into out (room for strlen(in)+1 units); returns the next free unit. */
static WCHAR *to_utf16(const char *in, WCHAR *out)
{
    const unsigned char *s = (const unsigned char *)in;
    while (*s) {
        uint32_t c = *s++;
        if (c >= 0xF0 && s[0] && s[1] && s[2]) { c = ((c & 0x07) << 18) | ((s[0] & 0x3F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F); s += 3; }
        else if (c >= 0xE0 && s[0] && s[1]) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0 && s[0]) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s += 1; }
        if (c >= 0x10000) { c -= 0x10000; *out++ = (WCHAR)(0xD800 + (c >> 10)); *out++ = (WCHAR)(0xDC00 + (c & 0x3FF)); }
        else *out++ = (WCHAR)c;
    }
    *out++ = 0;
    return out;
}

static void users_file(char *path, size_t sz)
{
    Dl_info info;
    const char *env = getenv("NETAPI32_USERS_FILE");
    if (env && *env) { snprintf(path, sz, "%s", env); return; }
    if (dladdr((void *)users_file, &info) && info.dli_fname && strrchr(info.dli_fname, '/')) {
        snprintf(path, sz, "%.*s/netapi32-users.txt", (int)(strrchr(info.dli_fname, '/') - info.dli_fname), info.dli_fname);
        return;
    }
    snprintf(path, sz, "netapi32-users.txt");
}

/* Fills e with the users logged on to the server asked; returns their count, -1 when unreachable. */
static int logged_on_users(const WCHAR *servername, entry_t *e)
{
    char server[512], path[4096], line[1024], addr[512];
    const char *s = server;
    FILE *f;
    int n = 0;

    from_utf16(servername, server, sizeof server);
    while (*s == '\\') s++;
    users_file(path, sizeof path);
    if ((f = fopen(path, "r")) != NULL) {
        while (n < MAX_USERS && fgets(line, sizeof line, f)) {
            if (sscanf(line, " %511s %255s %255s", addr, e[n].user, e[n].domain) != 3 || addr[0] == '#') continue;
            if (strcasecmp(addr, s) == 0) n++;
        }
        fclose(f);
    }
    return n > 0 ? n : -1;
}

unsigned int NetWkstaUserEnum(const WCHAR *servername, unsigned int level, void **bufptr, unsigned int prefmaxlen,
                              unsigned int *entriesread, unsigned int *totalentries, unsigned int *resumehandle)
{
    entry_t e[MAX_USERS];
    WKSTA_USER_INFO_1 *info;
    WCHAR *str;
    size_t chars = 0;
    int n, i;
    (void)prefmaxlen; (void)resumehandle;

    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (level != 1) return ERROR_INVALID_LEVEL;
    if ((n = logged_on_users(servername, e)) < 0) return ERROR_BAD_NETPATH;
    for (i = 0; i < n; i++) chars += strlen(e[i].user) + strlen(e[i].domain) + 4;
    info = malloc(n * sizeof *info + chars * sizeof(WCHAR));
    str = (WCHAR *)(info + n);
    for (i = 0; i < n; i++) {
        info[i].username = str;     str = to_utf16(e[i].user, str);
        info[i].logon_domain = str; str = to_utf16(e[i].domain, str);
        info[i].oth_domains = str;  *str++ = 0;
        info[i].logon_server = str; *str++ = 0;
    }
    *bufptr = info;
    *entriesread = *totalentries = (unsigned int)n;
    return NERR_Success;
}

int NetApiBufferFree(void *buffer)
{
    free(buffer);
    return NERR_Success;
}

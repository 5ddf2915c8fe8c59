/*
 * Stand-in for kernel32.dll (Windows): GetPrivateProfileInt and GetPrivateProfileString only.
 * Built into bin/libkernel32.so; reached from the programs' DllImport("kernel32") /
 * DllImport("kernel32.dll") through the dllmap lines of UI.exe.config and jalsavel.exe.config.
 * It really reads the INI file: "[section]" lines, "key=value" lines, ';' comment lines; section and
 * key names match without regard to case; values lose surrounding blanks and one pair of surrounding
 * quotes, as on Windows. Strings are plain bytes (ANSI/UTF-8, as Mono passes them).
 * The callers pass Windows paths ("dir\\file.ini"): '\\' is read as '/' when opening the file.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = '\0';
    return s;
}

/* Looks up section/key in the file; copies the value into out (size outsz); 1 when found. */
static int ini_lookup(const char *section, const char *key, const char *fileName, char *out, size_t outsz)
{
    char path[4096], line[4096];
    char *p;
    FILE *f;
    int inSection = 0, found = 0;

    if (!section || !key || !fileName) return 0;
    snprintf(path, sizeof path, "%s", fileName);
    for (p = path; *p; p++) if (*p == '\\') *p = '/';
    f = fopen(path, "r");
    if (!f) return 0;
    while (!found && fgets(line, sizeof line, f)) {
        char *s = trim(line), *eq, *v;
        size_t n;
        if (*s == ';' || *s == '\0') continue;
        if (*s == '[') {
            char *end = strchr(s, ']');
            if (end) *end = '\0';
            inSection = strcasecmp(trim(s + 1), section) == 0;
            continue;
        }
        if (!inSection || !(eq = strchr(s, '='))) continue;
        *eq = '\0';
        if (strcasecmp(trim(s), key) != 0) continue;
        v = trim(eq + 1);
        n = strlen(v);
        if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = '\0'; v++; }
        snprintf(out, outsz, "%s", v);
        found = 1;
    }
    fclose(f);
    return found;
}

int GetPrivateProfileInt(const char *section, const char *key, int defaultValue, const char *fileName)
{
    char value[4096];
    if (!ini_lookup(section, key, fileName, value, sizeof value) || value[0] == '\0') return defaultValue;
    return (int)strtol(value, NULL, 10);
}

/* Returns the number of bytes copied without the closing NUL (size - 1 when cut short). */
int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *retVal, int size, const char *fileName)
{
    char value[4096];
    size_t n;
    if (!retVal || size <= 0) return 0;
    if (!ini_lookup(section, key, fileName, value, sizeof value)) {
        snprintf(value, sizeof value, "%s", def ? def : "");
        n = strlen(value);
        while (n > 0 && isspace((unsigned char)value[n - 1])) value[--n] = '\0';
    }
    n = strlen(value);
    if (n > (size_t)size - 1) n = (size_t)size - 1;
    memcpy(retVal, value, n);
    retVal[n] = '\0';
    return (int)n;
}

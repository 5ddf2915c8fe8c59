/*
 * Active Directory stand-in, part 2: the bind names of Active Directory in front of slapd.
 * A domain controller accepts simple binds with a user principal name ("alice@example.com") or a
 * down-level logon name ("EXAMPLE\alice") as well as a DN; slapd accepts DNs only. The configuration
 * tool binds with those names (Utils.getUserUPNWithLdapCredentials), so this small relay listens on
 * 127.0.0.1:<listen port>, passes every LDAP message on to slapd at 127.0.0.1:<slapd port> unchanged,
 * except the name of a BindRequest that has no '=' in it: that name is looked up in the directory
 * (userPrincipalName=<name> or sAMAccountName=<user part>) and replaced by the DN found (by a DN
 * that names nobody when none is found, so that slapd answers invalidCredentials, as AD does).
 * Built and started by start-slapd.sh:  bindname-proxy <listen port> <slapd port> <pid file>
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

static int slapdPort;

static int connect_slapd(void)
{
    struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons(slapdPort) };
    int s = socket(AF_INET, SOCK_STREAM, 0);
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    if (s >= 0 && connect(s, (struct sockaddr *)&a, sizeof a) == 0) return s;
    if (s >= 0) close(s);
    return -1;
}

/* Reads a BER header at p (n bytes there); sets *len to the content length; returns the header
   size, 0 when more bytes are needed, -1 when the data is not BER. */
static long ber_header(const unsigned char *p, size_t n, size_t *len)
{
    size_t i, k;
    if (n < 2) return 0;
    if (p[1] < 0x80) { *len = p[1]; return 2; }
    k = p[1] & 0x7f;
    if (k == 0 || k > 4) return -1;
    if (n < 2 + k) return 0;
    for (*len = 0, i = 0; i < k; i++) *len = (*len << 8) | p[2 + i];
    return (long)(2 + k);
}

/* Appends tag, length and content to out; returns the new end. */
static unsigned char *ber_put(unsigned char *out, int tag, const void *content, size_t len)
{
    *out++ = (unsigned char)tag;
    if (len < 0x80) *out++ = (unsigned char)len;
    else if (len < 0x100) { *out++ = 0x81; *out++ = (unsigned char)len; }
    else if (len < 0x10000) { *out++ = 0x82; *out++ = (unsigned char)(len >> 8); *out++ = (unsigned char)len; }
    else { *out++ = 0x84; *out++ = (unsigned char)(len >> 24); *out++ = (unsigned char)(len >> 16); *out++ = (unsigned char)(len >> 8); *out++ = (unsigned char)len; }
    memcpy(out, content, len);
    return out + len;
}

static unsigned char *eq_filter(unsigned char *out, const char *attr, const char *value, size_t vlen)
{
    unsigned char tmp[1024], *t = ber_put(tmp, 0x04, attr, strlen(attr));
    t = ber_put(t, 0x04, value, vlen);
    return ber_put(out, 0xa3, tmp, (size_t)(t - tmp));
}

/* Finds the DN of the user with bind name `name` (len bytes); 1 when exactly one entry matches. */
static int find_dn(const char *name, size_t len, char *dn, size_t dnsz)
{
    unsigned char filter[2048], req[4096], msg[4096], whole[4096], *f = filter, *r = req, *p;
    static unsigned char buf[65536];
    const char *at = memchr(name, '@', len), *bs = memchr(name, '\\', len);
    size_t have = 0, hl, cl, l;
    long h;
    int s, found = 0;
    struct timeval tv = { 5, 0 };
    static const unsigned char scope[] = { 0x0a, 1, 2, 0x0a, 1, 0, 0x02, 1, 2, 0x02, 1, 5, 0x01, 1, 0 };
    static const unsigned char attrs[] = { 0x30, 5, 0x04, 3, '1', '.', '1' };

    if (len > 400) return 0;
    if (bs) f = eq_filter(f, "sAMAccountName", bs + 1, len - (size_t)(bs + 1 - name));
    else {
        unsigned char alts[1024], *a = eq_filter(alts, "userPrincipalName", name, len);
        if (at) a = eq_filter(a, "sAMAccountName", name, (size_t)(at - name));
        f = ber_put(f, 0xa1, alts, (size_t)(a - alts));
    }
    r = ber_put(r, 0x04, "", 0);              /* base "": slapd's defaultsearchbase, the domain */
    memcpy(r, scope, sizeof scope); r += sizeof scope;   /* subtree, no deref, 2 entries, 5 s */
    memcpy(r, filter, (size_t)(f - filter)); r += f - filter;
    memcpy(r, attrs, sizeof attrs); r += sizeof attrs;   /* attributes: "1.1" (none) */
    p = msg;
    *p++ = 0x02; *p++ = 1; *p++ = 1;          /* messageID 1 */
    p = ber_put(p, 0x63, req, (size_t)(r - req));
    p = ber_put(whole, 0x30, msg, (size_t)(p - msg));
    if ((s = connect_slapd()) < 0) return 0;
    setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    if (write(s, whole, (size_t)(p - whole)) != p - whole) { close(s); return 0; }
    for (;;) {
        ssize_t n = read(s, buf + have, sizeof buf - have);
        if (n <= 0) break;
        have += (size_t)n;
        while ((h = ber_header(buf, have, &cl)) > 0 && have >= (size_t)h + cl) {
            unsigned char *m = buf + h, *op;
            size_t idl, opl;
            long ih = ber_header(m, cl, &idl), oh;
            op = m + ih + idl;
            oh = ih > 0 ? ber_header(op, cl - (size_t)ih - idl, &opl) : -1;
            if (oh <= 0) { h = -1; break; }
            if (op[0] == 0x64) {    /* SearchResultEntry: objectName first */
                long dh = ber_header(op + oh, opl, &l);
                found++;
                if (dh > 0 && l < dnsz) { memcpy(dn, op + oh + dh, l); dn[l] = '\0'; }
            } else if (op[0] == 0x65) {      /* SearchResultDone */
                close(s);
                return found == 1;
            }
            hl = (size_t)h + cl;
            memmove(buf, buf + hl, have - hl);
            have -= hl;
        }
        if (h < 0) break;
    }
    close(s);
    return 0;
}

/* Rewrites a complete BindRequest message in place when its name is no DN; returns the new size. */
static size_t rewrite_bind(unsigned char *m, size_t n, size_t room)
{
    size_t cl, idl, opl, vl, nl;
    long h = ber_header(m, n, &cl), ih, oh, vh, nh;
    unsigned char *id, *op, *v, *name, *rest, body[8192], opc[8192], *b, *o;
    char dn[1024];
    if (h <= 0 || n > 4096) return n;
    id = m + h;
    if ((ih = ber_header(id, n - h, &idl)) <= 0) return n;
    op = id + ih + idl;
    if (op[0] != 0x60 || (oh = ber_header(op, n - (op - m), &opl)) <= 0) return n;
    v = op + oh;
    if ((vh = ber_header(v, opl, &vl)) <= 0) return n;
    name = v + vh + vl;
    if (name[0] != 0x04 || (nh = ber_header(name, opl, &nl)) <= 0) return n;
    if (nl == 0 || memchr(name + nh, '=', nl)) return n;
    if (!find_dn((char *)name + nh, nl, dn, sizeof dn)) strcpy(dn, "cn=unknown");   /* AD: invalid credentials */
    rest = name + nh + nl;
    o = opc;
    memcpy(o, v, (size_t)vh + vl); o += vh + vl;                          /* version */
    o = ber_put(o, 0x04, dn, strlen(dn));                                  /* the DN found */
    memcpy(o, rest, (size_t)(op + oh + opl - rest)); o += op + oh + opl - rest;   /* credentials */
    b = body;
    memcpy(b, id, (size_t)ih + idl); b += ih + idl;                       /* messageID */
    b = ber_put(b, 0x60, opc, (size_t)(o - opc));
    memcpy(b, op + oh + opl, (size_t)(m + n - (op + oh + opl))); b += m + n - (op + oh + opl); /* controls */
    if ((size_t)(b - body) + 6 > room) return n;
    return (size_t)(ber_put(m, 0x30, body, (size_t)(b - body)) - m);
}

static void relay(int client)
{
    static unsigned char in[70000];
    size_t have = 0, cl;
    long h;
    int server = connect_slapd();
    struct pollfd fds[2] = { { client, POLLIN, 0 }, { server, POLLIN, 0 } };
    if (server < 0) return;
    while (poll(fds, 2, -1) > 0) {
        if (fds[1].revents) {
            unsigned char out[16384];
            ssize_t n = read(server, out, sizeof out);
            if (n <= 0 || write(client, out, (size_t)n) != n) return;
        }
        if (fds[0].revents) {
            ssize_t n = read(client, in + have, sizeof in - 8192 - have);
            if (n <= 0) return;
            have += (size_t)n;
            while ((h = ber_header(in, have, &cl)) > 0 && have >= (size_t)h + cl) {
                size_t len = (size_t)h + cl, rest = have - len, out;
                unsigned char tail[70000];
                memcpy(tail, in + len, rest);
                out = rewrite_bind(in, len, sizeof in - rest);
                if (write(server, in, out) != (ssize_t)out) return;
                memcpy(in, tail, rest);
                have = rest;
            }
            if (h < 0 || have >= sizeof in - 8192) return;
        }
    }
}

int main(int argc, char **argv)
{
    struct sockaddr_in a = { .sin_family = AF_INET };
    int one = 1, s;
    FILE *pf;
    if (argc != 4) { fprintf(stderr, "usage: %s <listen port> <slapd port> <pid file>\n", argv[0]); return 2; }
    slapdPort = atoi(argv[2]);
    a.sin_port = htons(atoi(argv[1]));
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    s = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(s, (struct sockaddr *)&a, sizeof a) != 0 || listen(s, 16) != 0) { perror("bindname-proxy"); return 1; }
    if (daemon(0, 0) != 0) return 1;
    if ((pf = fopen(argv[3], "w")) != NULL) { fprintf(pf, "%d\n", (int)getpid()); fclose(pf); }
    signal(SIGCHLD, SIG_IGN);
    for (;;) {
        int c = accept(s, NULL, NULL);
        if (c < 0) continue;
        if (fork() == 0) { close(s); relay(c); _exit(0); }
        close(c);
    }
}

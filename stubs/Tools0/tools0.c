/* Stand-in for the native Tools0.dll that 004_Shell's HttpToolClient calls (P/Invoke, cdecl,
 * UTF-16 strings, BSTR out): HttpAuthenticatedGet and HttpAuthenticatedPost do the real HTTP
 * exchange over a TCP socket (plain http; direct, or through an HTTP proxy when proxyMode is 3 as
 * in the settings applet's ProxyKind) and hand back the status code and the body. Built as a shared
 * library named Tools0.dll (see Tools0.csproj), which the .NET runtime loads on Linux under that name. */
#include <netdb.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef uint16_t wchar16;

static char *to_utf8(const wchar16 *s)
{
    size_t n = 0, o = 0;
    if (!s) s = (const wchar16 *)u"";
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xF0 | (c >> 18); out[o++] = 0x80 | ((c >> 12) & 0x3F); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
    return out;
}

/* A BSTR as the .NET runtime frees it on Unix: 8 bytes before the text, the byte length in the
 * last 4 of them, and a terminating 0. */
static wchar16 *to_bstr(const char *s, size_t n)
{
    wchar16 *tmp = malloc((n + 1) * sizeof(wchar16));
    size_t o = 0;
    for (size_t i = 0; i < n;) {
        uint32_t c = (unsigned char)s[i];
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c = extra == 3 ? c & 0x07 : extra == 2 ? c & 0x0F : extra == 1 ? c & 0x1F : c;
        for (i++; extra-- > 0 && i < n; i++) c = (c << 6) | ((unsigned char)s[i] & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; tmp[o++] = 0xD800 + (c >> 10); tmp[o++] = 0xDC00 + (c & 0x3FF); }
        else tmp[o++] = (wchar16)c;
    }
    char *block = malloc(8 + (o + 1) * sizeof(wchar16));
    wchar16 *text = (wchar16 *)(block + 8);
    *(uint32_t *)(block + 4) = (uint32_t)(o * sizeof(wchar16));
    memcpy(text, tmp, o * sizeof(wchar16));
    text[o] = 0;
    free(tmp);
    return text;
}

static int connect_to(const char *host, int port)
{
    char service[16];
    struct addrinfo hints = {0}, *res, *ai;
    int fd = -1;
    snprintf(service, sizeof service, "%d", port);
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, service, &hints, &res) != 0) return -1;
    for (ai = res; ai; ai = ai->ai_next) {
        fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
        if (fd >= 0 && connect(fd, ai->ai_addr, ai->ai_addrlen) == 0) break;
        if (fd >= 0) close(fd);
        fd = -1;
    }
    freeaddrinfo(res);
    return fd;
}

static int exchange(const char *method, int proxyMode, const wchar16 *proxyHost, int proxyPort,
                    const wchar16 *host, int port, const wchar16 *path, const wchar16 *authorization,
                    const wchar16 *body, int *statusCode, wchar16 **content)
{
    char *h = to_utf8(host), *p = to_utf8(path), *a = to_utf8(authorization), *b = body ? to_utf8(body) : NULL;
    char *ph = to_utf8(proxyHost);
    int viaProxy = proxyMode == 3 && *ph;
    int ok = 0, fd = viaProxy ? connect_to(ph, proxyPort) : connect_to(h, port);
    *statusCode = 0;
    *content = to_bstr("", 0);
    if (fd >= 0) {
        size_t blen = b ? strlen(b) : 0, cap = 4096 + blen + strlen(p) + strlen(a) + strlen(h), len = 0;
        char *req = malloc(cap);
        int n = viaProxy ? snprintf(req, cap, "%s http://%s:%d/%s HTTP/1.0\r\n", method, h, port, p + (*p == '/'))
                         : snprintf(req, cap, "%s /%s HTTP/1.0\r\n", method, p + (*p == '/'));
        n += snprintf(req + n, cap - n, "Host: %s:%d\r\nAccept: application/json\r\n", h, port);
        if (*a) n += snprintf(req + n, cap - n, "Authorization: %s\r\n", a);
        if (b) n += snprintf(req + n, cap - n, "Content-Type: application/json\r\nContent-Length: %zu\r\n", blen);
        n += snprintf(req + n, cap - n, "\r\n");
        if (b) { memcpy(req + n, b, blen); n += (int)blen; }
        for (int sent = 0, r; sent < n; sent += r)
            if ((r = (int)send(fd, req + sent, n - sent, 0)) <= 0) break;
        free(req);
        cap = 65536;
        char *resp = malloc(cap);
        for (ssize_t r; (r = recv(fd, resp + len, cap - len - 1, 0)) > 0;) {
            len += (size_t)r;
            if (cap - len < 4096) resp = realloc(resp, cap *= 2);
        }
        resp[len] = 0;
        char *end = strstr(resp, "\r\n\r\n");
        if (end && sscanf(resp, "HTTP/%*s %d", statusCode) == 1) {
            free((char *)*content - 8);
            *content = to_bstr(end + 4, len - (size_t)(end + 4 - resp));
            ok = 1;
        }
        free(resp);
        close(fd);
    }
    free(h); free(p); free(a); free(b); free(ph);
    return ok;
}

int HttpAuthenticatedGet(int proxyMode, const wchar16 *proxyHost, int proxyPort, const wchar16 *proxyUser,
                         const wchar16 *proxyPassword, const wchar16 *host, int port, const wchar16 *path,
                         const wchar16 *authorization, const wchar16 *options, int *statusCode, wchar16 **content)
{
    return exchange("GET", proxyMode, proxyHost, proxyPort, host, port, path, authorization, NULL, statusCode, content);
}

int HttpAuthenticatedPost(int proxyMode, const wchar16 *proxyHost, int proxyPort, const wchar16 *proxyUser,
                          const wchar16 *proxyPassword, const wchar16 *host, int port, const wchar16 *path,
                          const wchar16 *authorization, const wchar16 *body, const wchar16 *options,
                          int *statusCode, wchar16 **content)
{
    return exchange("POST", proxyMode, proxyHost, proxyPort, host, port, path, authorization, body ? body : (const wchar16 *)u"", statusCode, content);
}

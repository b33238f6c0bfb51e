/* Stand-in for the native checksum library rspchecksum.dll: the entry points src/util.cs declares.
   RSP32, the library's own sum, has no known algorithm: here it adds the bytes into 32 bits.
   .NET marshals util's one-byte-per-char strings as UTF-8, so each char is unpacked to its byte. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>
#include <openssl/evp.h>

enum { ADLER32, CRC32, RSP32, MD5, MD5_32, SHA1, SHA256, SHA512 };
typedef struct { int kind; uLong z; EVP_MD_CTX *md; } sum_t;

static void sum_init(sum_t *s, int kind) {
    const EVP_MD *mds[] = {0, 0, 0, EVP_md5(), EVP_md5(), EVP_sha1(), EVP_sha256(), EVP_sha512()};
    s->kind = kind;
    s->z = kind == ADLER32 ? adler32(0, 0, 0) : 0;
    s->md = mds[kind] ? EVP_MD_CTX_new() : 0;
    if (s->md) EVP_DigestInit_ex(s->md, mds[kind], 0);
}

static void sum_update(sum_t *s, const unsigned char *p, size_t n) {
    if (s->md) EVP_DigestUpdate(s->md, p, n);
    else if (s->kind == ADLER32) s->z = adler32(s->z, p, n);
    else if (s->kind == CRC32) s->z = crc32(s->z, p, n);
    else while (n--) s->z = (s->z + *p++) & 0xFFFFFFFF;
}

/* Writes the sum in lower-case hex and returns its length. */
static int sum_final(sum_t *s, char *out) {
    unsigned char d[EVP_MAX_MD_SIZE];
    unsigned n = 0, i;
    if (!s->md) return sprintf(out, "%08lx", s->z);
    EVP_DigestFinal_ex(s->md, d, &n);
    EVP_MD_CTX_free(s->md);
    for (i = 0; i < n; i++) sprintf(out + 2 * i, "%02x", d[i]);
    return 2 * n;
}

/* Unpacks up to len chars of s into dest and returns the byte count. */
static int unpack(const char *s, int len, unsigned char *dest) {
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    for (; n < len && *p; p++) {
        unsigned c = *p;
        if (c >= 0xC0) c = (c & 0x1F) << 6 | (*++p & 0x3F);
        dest[n++] = c;
    }
    return n;
}

int stringtobyte(unsigned char *dest, const char *src, int len) {
    return unpack(src, len, dest);
}

int bytetostring(char *dest, const unsigned char *src, int len) {
    int i;
    for (i = 0; i < len; i++) {
        if (src[i] < 0x80) *dest++ = src[i];
        else { *dest++ = 0xC0 | src[i] >> 6; *dest++ = 0x80 | (src[i] & 0x3F); }
    }
    *dest = 0;
    return len;
}

static int textsum(int kind, const char *s, int len, char *out) {
    unsigned char *b = malloc(len > 0 ? len : 1);
    sum_t sum;
    sum_init(&sum, kind);
    sum_update(&sum, b, unpack(s, len, b));
    free(b);
    return sum_final(&sum, out);
}

#define TEXTSUM(name, kind) \
    int name(const char *s, int len, char *out) { return textsum(kind, s, len, out); }
TEXTSUM(Adler32String, ADLER32) TEXTSUM(CRC32String, CRC32) TEXTSUM(RSP32String, RSP32)
TEXTSUM(MD5String, MD5) TEXTSUM(MD5_32String, MD5_32) TEXTSUM(SHA1String, SHA1)
TEXTSUM(SHA256String, SHA256) TEXTSUM(SHA512String_k, SHA512)

int ControlName(char *data) {
    return sprintf(data, "rspchecksum");
}

/* Stands in for the about box. */
int About(void) {
    printf("rspchecksum: checksums of text and files (stand-in built from stubs/rspchecksum.c)\n");
    fflush(stdout);
    return 0;
}

/* Stand-in for rspchecksum.dll, with the entry points src/util.cs declares. RSP32's algorithm is
   not known: here it adds the bytes into 32 bits. .NET marshals util's strings of one byte per
   char as UTF-8, so each char is unpacked to its byte. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>
#include <openssl/evp.h>
#include <pthread.h>

enum { Adler32, CRC32, RSP32, MD5, MD5_32, SHA1, SHA256, SHA512 };
static const char *names[] = {"Adler32", "CRC32", "RSP32", "MD5", "MD5_32", "SHA1", "SHA256", "SHA512"};

/* Unpacks up to len chars of src, a byte each. */
int stringtobyte(unsigned char *dest, const char *src, int len) {
    const unsigned char *p = (const unsigned char *)src;
    int n = 0;
    for (; n < len && *p; p++) {
        unsigned c = *p;
        if (c >= 0xC0) c = (c & 0x1F) << 6 | (*++p & 0x3F);
        dest[n++] = c;
    }
    return n;
}

int bytetostring(char *dest, const unsigned char *src, int len) {
    int i;
    for (i = 0; i < len; i++)
        if (src[i] < 0x80) *dest++ = src[i];
        else *dest++ = 0xC0 | src[i] >> 6, *dest++ = 0x80 | (src[i] & 0x3F);
    *dest = 0;
    return len;
}

static int step(size_t n);

/* Sums len chars of s, or all of file f in chunks, into out in lower-case hex. */
static int sum(int kind, FILE *f, const char *s, int len, char *out) {
    const EVP_MD *type = EVP_get_digestbyname(names[kind == MD5_32 ? MD5 : kind]);
    EVP_MD_CTX *md = type ? EVP_MD_CTX_new() : 0;
    unsigned char buf[65536], *p = f ? buf : malloc(len + 1), d[EVP_MAX_MD_SIZE];
    uLong z = kind == Adler32; /* Adler-32 starts at 1, the others at 0 */
    size_t i, n = f ? 0 : stringtobyte(p, s, len);
    unsigned bytes;
    if (md) EVP_DigestInit_ex(md, type, 0);
    do {
        if (f) n = fread(p, 1, sizeof buf, f);
        if (md) EVP_DigestUpdate(md, p, n);
        else if (kind == Adler32) z = adler32(z, p, n);
        else if (kind == CRC32) z = crc32(z, p, n);
        else for (i = 0; i < n; i++) z = (z + p[i]) & 0xFFFFFFFF;
    } while (f && step(n));
    if (!f) free(p);
    if (!md) return sprintf(out, "%08lx", z);
    EVP_DigestFinal_ex(md, d, &bytes);
    EVP_MD_CTX_free(md);
    for (i = 0; i < bytes; i++) sprintf(out + 2 * i, "%02x", d[i]);
    return 2 * bytes;
}

#define TEXTSUM(kind, suffix) \
    int kind##String##suffix(const char *s, int len, char *out) { return sum(kind, 0, s, len, out); }
TEXTSUM(Adler32,) TEXTSUM(CRC32,) TEXTSUM(RSP32,) TEXTSUM(MD5,) TEXTSUM(MD5_32,) TEXTSUM(SHA1,)
TEXTSUM(SHA256,) TEXTSUM(SHA512, _k)

int ControlName(char *data) { return sprintf(data, "rspchecksum"); }

int About(void) {
    printf("rspchecksum stand-in: sums of text and files\n");
    return fflush(stdout);
}

/* One file sum at a time, in a thread; its state is changed under mu. */
static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t cv = PTHREAD_COND_INITIALIZER;
enum { IDLE, RUNNING, PAUSED, FINISHED };
static _Atomic int status, progress, retval, cancel;
static char result[129];
static FILE *file;
static long size, done;
static int job;

/* Between chunks: a pause holds here; returns whether to read on. */
static int step(size_t n) {
    pthread_mutex_lock(&mu);
    while (status == PAUSED && !cancel) pthread_cond_wait(&cv, &mu);
    done += n;
    progress = size ? done * 100 / size : 0;
    pthread_mutex_unlock(&mu);
    return n && !cancel;
}

static void *run(void *arg) {
    char hex[129];
    sum(job, file, 0, 0, hex);
    pthread_mutex_lock(&mu);
    retval = cancel || ferror(file);
    if (!retval) strcpy(result, hex), progress = 100;
    fclose(file);
    status = FINISHED;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    return arg;
}

int NewCheckSumFile(const char *selection, const char *path) {
    unsigned char name[strlen(path) + 1];
    pthread_t t;
    int kind = 0, rc = 0;
    name[stringtobyte(name, path, strlen(path))] = 0;
    while (kind < 8 && strcmp(selection, names[kind])) kind++;
    pthread_mutex_lock(&mu);
    if (status == RUNNING || status == PAUSED) rc = 1;
    else if (kind == 8) rc = 2;
    else if (!(file = fopen((char *)name, "rb"))) rc = 3;
    else {
        fseek(file, 0, SEEK_END);
        size = ftell(file);
        rewind(file);
        done = progress = retval = cancel = result[0] = 0;
        job = kind;
        status = RUNNING;
        pthread_create(&t, 0, run, 0);
        pthread_detach(t);
    }
    pthread_mutex_unlock(&mu);
    return rc;
}

int GetStatus(void) { return status; }
int GetProgress(void) { return progress; }
int GetReturnValue(void) { return retval; }
int GetSum(char *data) { return sprintf(data, "%s", status == FINISHED ? result : ""); }

/* Pause, resume and cancel: 0 when they acted, 1 when there was nothing to do. */
static int change(int from, int to) {
    pthread_mutex_lock(&mu);
    int rc = status != from;
    if (!rc) status = to;
    pthread_cond_broadcast(&cv);
    pthread_mutex_unlock(&mu);
    return rc;
}

int PauseExecution(void) { return change(RUNNING, PAUSED); }
int ResumeExecution(void) { return change(PAUSED, RUNNING); }

int CancelExecution(void) {
    pthread_mutex_lock(&mu);
    int rc = status != RUNNING && status != PAUSED;
    if (!rc) cancel = 1;
    pthread_cond_broadcast(&cv);
    /* Waits for the thread, so the sum has ended when this returns. */
    while (!rc && status != FINISHED) pthread_cond_wait(&cv, &mu);
    pthread_mutex_unlock(&mu);
    return rc;
}

// Stand-in for the PrineVan native engine: files holding the EICAR test string are malware; no driver, no cloud, no web traffic.
//
// File protection watches <writablePath>/Downloads (files closed after writing or moved in) and scans each one.
// Quarantine moves a file to <quarantine>/<uuid> beside <uuid>.meta ("timestamp_ns\noriginal path").
// Web protection keeps its settings, categories and user filters in memory; with no traffic its statistics stay empty.
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <poll.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/inotify.h>
#include <sys/stat.h>
#include <sys/xattr.h>
#include <time.h>
#include <unistd.h>

enum {
    R_SUCCESS = 0, R_FAIL = 1, R_ALREADY_EXISTS = 2, R_NOT_INITIALIZED = 3, R_FP_DISABLED = 4, R_FP_STOPPED = 6,
    R_BAD_PARAMETERS = 7, R_FILE_EXISTS = 8, R_FILE_MISSING = 9, R_FOLDER_MISSING = 11, R_FP_ALREADY_ENABLED = 12,
    R_FP_ALREADY_STARTED = 13, R_FP_CONFIG_ERROR = 14, R_FORBIDDEN_IN_CALLBACK = 50, R_DRIVER_NOT_RUNNING = 203,
    R_DRIVER_NOT_INSTALLED = 204, R_QUARANTINE_FOLDER = 304, R_QUARANTINE_LIST = 305, R_UNQUARANTINE_FAILED = 306,
    R_UNQUARANTINE_CORRUPTED = 307, R_CANNOT_DELETE = 311, R_QUARANTINE_FAILED = 314
};
enum { ST_ANY = -2, ST_CANCELLED = -1, ST_CLEAN = 0, ST_UNKNOWN = 1, ST_ERROR = 2, ST_MALWARE = 3 };
enum { ACT_NOTHING = 0, ACT_DELETE = 1, ACT_QUARANTINE = 2 };
enum { LOG_INFO = 1, LOG_WARNING = 2 };
#define CATEGORIES 17
#define ALL_CATEGORIES (((1u << CATEGORIES) - 1) << 1)

typedef struct { const char *uuid; uint64_t uuid_size; const char *name; uint64_t name_size;
                 const char *from; uint64_t from_size; uint64_t time_ns; } file_info;
typedef struct { const char *name; uint64_t name_len; const char *value; uint64_t value_len; } log_field;
typedef struct { uint64_t ts; uint32_t count; } hourly_row;
typedef void (*scan_start_cb)(const file_info *, uint8_t *);
typedef void (*detected_cb)(const file_info *, const char *, uint64_t, uint8_t *);
typedef void (*deleted_cb)(const file_info *, int);
typedef void (*scan_end_cb)(const file_info *, const char *, uint64_t);
typedef void (*token_cb)(uint64_t);
typedef void (*log_cb)(uint64_t, int, const char *, uint64_t, const char *, uint64_t, const log_field *, uint64_t);
typedef void (*stats_cb)(const void *, uint64_t, void *);

/* ---- JSON text ---- */
typedef struct { char *p; size_t n, cap; } buf;

static void put(buf *b, const char *s, size_t len) {
    if (b->n + len + 1 > b->cap) { b->cap = (b->n + len + 1) * 2; b->p = realloc(b->p, b->cap); }
    memcpy(b->p + b->n, s, len);
    b->n += len;
    b->p[b->n] = 0;
}
static void putf(buf *b, const char *fmt, ...) {
    char tmp[256];
    va_list a;
    va_start(a, fmt);
    int len = vsnprintf(tmp, sizeof tmp, fmt, a);
    va_end(a);
    put(b, tmp, len);
}
static void putstr(buf *b, const char *s) {
    put(b, "\"", 1);
    for (; *s; s++) {
        unsigned char c = *s;
        if (c == '"' || c == '\\') { put(b, "\\", 1); put(b, s, 1); }
        else if (c < 0x20) putf(b, "\\u%04x", c);
        else put(b, s, 1);
    }
    put(b, "\"", 1);
}

/* ---- engine state ---- */
struct entry { char uuid[37]; char *path, *from; int status; uint64_t ts; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread int in_callback;
static struct {
    int created, enabled, driver_installed, started, upload_allowed, cancel;
    char *writable, *token, *api_url, *quarantine, *driver_name, *driver_altitude, *watch_dir;
    int scanner_on[3], scanner_trust[3];
    token_cb on_token; log_cb on_log;
    scan_start_cb on_scan_start; detected_cb on_detected; deleted_cb on_deleted; scan_end_cb on_scan_end;
    pthread_t thread; int inotify_fd; volatile int running;
    char scanning[37], skip[PATH_MAX];
    struct entry *history; size_t history_n;
} ng;

static void set_str(char **dst, const char *s) { free(*dst); *dst = s ? strdup(s) : NULL; }

static uint64_t now_ns(void) {
    struct timespec t;
    clock_gettime(CLOCK_REALTIME, &t);
    return (uint64_t)t.tv_sec * 1000000000ull + t.tv_nsec;
}

static void new_uuid(char out[37]) {
    unsigned char r[16];
    int fd = open("/dev/urandom", O_RDONLY);
    if (fd < 0 || read(fd, r, sizeof r) != sizeof r) for (int i = 0; i < 16; i++) r[i] = rand();
    if (fd >= 0) close(fd);
    r[6] = (r[6] & 0x0f) | 0x40;
    r[8] = (r[8] & 0x3f) | 0x80;
    sprintf(out, "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
            r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
}

static int mkdirs(const char *path) {
    char p[PATH_MAX];
    snprintf(p, sizeof p, "%s", path);
    for (char *s = p + 1; *s; s++)
        if (*s == '/') { *s = 0; mkdir(p, 0755); *s = '/'; }
    return mkdir(p, 0700) && errno != EEXIST ? -1 : 0;
}

static void log_line(log_cb cb, int level, const char *message, const char *file, const char *detail) {
    if (!cb) return;
    log_field f[2] = { { "file", 4, file, strlen(file) }, { "detail", 6, detail, strlen(detail) } };
    cb(now_ns(), level, "file_protection", 15, message, strlen(message), f, 2);
}

/* ---- engine ---- */
int NgCreate(const char *writable_path) {
    if (!writable_path) return R_BAD_PARAMETERS;
    pthread_mutex_lock(&lock);
    int r = ng.created ? R_ALREADY_EXISTS : R_SUCCESS;
    if (r == R_SUCCESS) {
        ng.created = 1;
        set_str(&ng.writable, writable_path);
        ng.scanner_on[0] = ng.scanner_on[1] = ng.scanner_on[2] = 1;
    }
    pthread_mutex_unlock(&lock);
    return r;
}

int NgDisableFileProtection(void);

int NgDestroy(void) {
    if (in_callback) return R_FORBIDDEN_IN_CALLBACK;
    if (!ng.created) return R_NOT_INITIALIZED;
    NgDisableFileProtection();
    pthread_mutex_lock(&lock);
    ng.created = 0;
    ng.on_token = NULL;
    ng.on_log = NULL;
    set_str(&ng.token, NULL);
    set_str(&ng.api_url, NULL);
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

static int set_created_str(char **dst, const char *s) {
    pthread_mutex_lock(&lock);
    int r = ng.created ? R_SUCCESS : R_NOT_INITIALIZED;
    if (r == R_SUCCESS) set_str(dst, s);
    pthread_mutex_unlock(&lock);
    return r;
}
int NgSetApiToken(const char *token) { return set_created_str(&ng.token, token); }
int NgSetApiUrl(const char *url) { return set_created_str(&ng.api_url, url); }

#define SETTER(name, field, type) \
    int name(type cb) { pthread_mutex_lock(&lock); ng.field = cb; pthread_mutex_unlock(&lock); return R_SUCCESS; }
SETTER(NgSetOnTokenErrorEvent, on_token, token_cb)
SETTER(NgSetOnLogEvent, on_log, log_cb)
SETTER(NgSetOnScanStartEvent, on_scan_start, scan_start_cb)
SETTER(NgSetOnMalwareDetectedEvent, on_detected, detected_cb)
SETTER(NgSetOnMalwareDeletedEvent, on_deleted, deleted_cb)
SETTER(NgSetOnScanEndEvent, on_scan_end, scan_end_cb)

/* ---- file protection ---- */
int NgEnableFileProtection(const char *quarantine, const char *driver_name, const char *driver_altitude) {
    if (!quarantine) return R_BAD_PARAMETERS;
    pthread_mutex_lock(&lock);
    int r = !ng.created ? R_NOT_INITIALIZED : ng.enabled ? R_FP_ALREADY_ENABLED
          : mkdirs(quarantine) ? R_QUARANTINE_FOLDER : R_SUCCESS;
    if (r == R_SUCCESS) {
        ng.enabled = 1;
        set_str(&ng.quarantine, quarantine);
        set_str(&ng.driver_name, driver_name);
        set_str(&ng.driver_altitude, driver_altitude);
    }
    pthread_mutex_unlock(&lock);
    return r;
}

static int set_driver(int installed) {
    pthread_mutex_lock(&lock);
    int r = !ng.enabled ? R_FP_DISABLED : !installed && !ng.driver_installed ? R_DRIVER_NOT_INSTALLED : R_SUCCESS;
    if (r == R_SUCCESS) ng.driver_installed = installed;
    pthread_mutex_unlock(&lock);
    return r;
}
int NgInstallFilesystemDriver(void) { return set_driver(1); }
int NgUninstallFilesystemDriver(void) { return set_driver(0); }

int NgEnableScanner(int scanner, int enable) {
    if (scanner < 0 || scanner > 2) return R_BAD_PARAMETERS;
    pthread_mutex_lock(&lock);
    ng.scanner_on[scanner] = enable;
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

int NgSetScannerTrust(int scanner, int trust) {
    if (scanner < 0 || scanner > 2 || trust < 0 || trust > 3) return R_BAD_PARAMETERS;
    pthread_mutex_lock(&lock);
    ng.scanner_trust[scanner] = trust;
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

int NgAllowFileUpload(int allow) {
    pthread_mutex_lock(&lock);
    ng.upload_allowed = allow;
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

int NgCancelFileScan(const char *uuid, uint64_t len) {
    pthread_mutex_lock(&lock);
    int r = len == 36 && ng.scanning[0] && !memcmp(ng.scanning, uuid, 36) ? R_SUCCESS : R_FILE_MISSING;
    if (r == R_SUCCESS) ng.cancel = 1;
    pthread_mutex_unlock(&lock);
    return r;
}

static const char *test_signature(void) {
    static char s[80];
    if (!s[0]) {
        strcat(s, "X5O!P%@AP[4\\PZX54(P^)7CC)7}$");
        strcat(s, "EICAR-STANDARD-ANTIVIRUS-");
        strcat(s, "TEST-FILE!$H+H*");
    }
    return s;
}

static int scan_stream(FILE *f) {
    const char *sig = test_signature();
    size_t sl = strlen(sig), keep = 0, n;
    static char data[65536 + 128];
    while ((n = fread(data + keep, 1, 65536, f)) > 0) {
        if (memmem(data, keep + n, sig, sl)) return ST_MALWARE;
        if (ng.cancel) return ST_CANCELLED;
        size_t total = keep + n;
        keep = total < sl - 1 ? total : sl - 1;
        memmove(data, data + total - keep, keep);
    }
    return ferror(f) ? ST_ERROR : ST_CLEAN;
}

static int move_file(const char *from, const char *to) {
    if (!rename(from, to)) return 0;
    if (errno != EXDEV) return -1;
    int in = open(from, O_RDONLY), out = in < 0 ? -1 : open(to, O_WRONLY | O_CREAT | O_TRUNC, 0600);
    char chunk[65536];
    ssize_t n = 0;
    while (out >= 0 && (n = read(in, chunk, sizeof chunk)) > 0)
        if (write(out, chunk, n) != n) { n = -1; break; }
    if (in >= 0) close(in);
    if (out >= 0) close(out);
    if (out < 0 || n < 0) { if (out >= 0) unlink(to); return -1; }
    return unlink(from);
}

static int quarantine_file(const char *qdir, const char *path, const char *uuid, uint64_t ts) {
    char q[PATH_MAX], meta[PATH_MAX];
    snprintf(q, sizeof q, "%s/%s", qdir, uuid);
    snprintf(meta, sizeof meta, "%s/%s.meta", qdir, uuid);
    FILE *m = fopen(meta, "w");
    if (!m) return R_QUARANTINE_FAILED;
    fprintf(m, "%llu\n%s", (unsigned long long)ts, path);
    fclose(m);
    if (move_file(path, q)) { unlink(meta); return R_QUARANTINE_FAILED; }
    return R_SUCCESS;
}

static void scan_file(const char *path) {
    static const char *names[] = { "cancelled", "clean", "unknown", "error", "malware" };
    pthread_mutex_lock(&lock);
    if (!strcmp(ng.skip, path)) { ng.skip[0] = 0; pthread_mutex_unlock(&lock); return; }
    scan_start_cb on_start = ng.on_scan_start; detected_cb on_detected = ng.on_detected;
    deleted_cb on_deleted = ng.on_deleted; scan_end_cb on_end = ng.on_scan_end;
    token_cb on_token = ng.on_token; log_cb on_log = ng.on_log;
    int any_scanner = ng.scanner_on[0] || ng.scanner_on[1] || ng.scanner_on[2];
    int token_missing = ng.upload_allowed && (!ng.token || !ng.token[0]);
    char qdir[PATH_MAX], uuid[37];
    snprintf(qdir, sizeof qdir, "%s", ng.quarantine);
    new_uuid(uuid);
    memcpy(ng.scanning, uuid, sizeof uuid);
    ng.cancel = 0;
    pthread_mutex_unlock(&lock);

    char from[2048];
    ssize_t fl = getxattr(path, "user.xdg.origin.url", from, sizeof from - 1);
    from[fl > 0 ? fl : 0] = 0;
    file_info fi = { uuid, 36, path, strlen(path), from, strlen(from), now_ns() };
    in_callback = 1;
    uint8_t start = 1;
    if (on_start) on_start(&fi, &start);
    if (start) {
        uint64_t t0 = now_ns(), size = 0;
        int status = ST_UNKNOWN, err = 0;
        FILE *f = any_scanner ? fopen(path, "rb") : NULL;
        struct stat st;
        if (any_scanner && !f) { status = ST_ERROR; err = errno; }
        if (f) { status = scan_stream(f); size = fstat(fileno(f), &st) ? 0 : st.st_size; fclose(f); }

        buf json = { 0 };
        putf(&json, "[{\"status\":%d,\"file_name\":", status);
        putstr(&json, path);
        putf(&json, ",\"file_size\":%llu,\"scan_duration\":%u,\"details\":{\"user_message_id\":%d,\"user_message\":",
             (unsigned long long)size, (unsigned)((now_ns() - t0) / 1000000), err);
        putstr(&json, status == ST_MALWARE ? "EICAR-Test-File" : "");
        put(&json, "}}]", 3);

        if (status == ST_MALWARE) {
            uint8_t action = ACT_QUARANTINE;
            if (on_detected) on_detected(&fi, json.p, json.n, &action);
            if (action == ACT_QUARANTINE && quarantine_file(qdir, path, uuid, fi.time_ns))
                log_line(on_log, LOG_WARNING, "Could not quarantine file", path, strerror(errno));
            if (action == ACT_DELETE) {
                int r = unlink(path) ? R_CANNOT_DELETE : R_SUCCESS;
                if (on_deleted) on_deleted(&fi, r);
            }
        }
        if (on_end) on_end(&fi, json.p, json.n);
        if (token_missing && on_token) on_token(1);
        log_line(on_log, LOG_INFO, "File scanned", path, names[status + 1]);
        free(json.p);

        pthread_mutex_lock(&lock);
        ng.history = realloc(ng.history, (ng.history_n + 1) * sizeof *ng.history);
        struct entry *e = &ng.history[ng.history_n++];
        memcpy(e->uuid, uuid, sizeof uuid);
        e->path = strdup(path);
        e->from = strdup(from);
        e->status = status;
        e->ts = fi.time_ns;
        pthread_mutex_unlock(&lock);
    }
    in_callback = 0;
    pthread_mutex_lock(&lock);
    ng.scanning[0] = 0;
    pthread_mutex_unlock(&lock);
}

static void *watch_main(void *arg) {
    char events[4096] __attribute__((aligned(__alignof__(struct inotify_event))));
    char path[PATH_MAX];
    while (ng.running) {
        struct pollfd p = { ng.inotify_fd, POLLIN, 0 };
        if (poll(&p, 1, 100) <= 0) continue;
        ssize_t len = read(ng.inotify_fd, events, sizeof events);
        for (char *at = events; len > 0 && at < events + len; ) {
            struct inotify_event *ev = (struct inotify_event *)at;
            if (ev->len && !(ev->mask & IN_ISDIR)) {
                snprintf(path, sizeof path, "%s/%s", ng.watch_dir, ev->name);
                scan_file(path);
            }
            at += sizeof *ev + ev->len;
        }
    }
    return NULL;
}

int NgStartFileProtection(void) {
    pthread_mutex_lock(&lock);
    int r = !ng.enabled ? R_FP_DISABLED : !ng.driver_installed ? R_DRIVER_NOT_INSTALLED
          : ng.started ? R_FP_ALREADY_STARTED : R_SUCCESS;
    if (r == R_SUCCESS) {
        char dir[PATH_MAX], real[PATH_MAX];
        snprintf(dir, sizeof dir, "%s/Downloads", ng.writable);
        ng.inotify_fd = inotify_init1(IN_CLOEXEC);
        if (mkdirs(dir) || !realpath(dir, real) || ng.inotify_fd < 0
            || inotify_add_watch(ng.inotify_fd, real, IN_CLOSE_WRITE | IN_MOVED_TO) < 0) {
            if (ng.inotify_fd >= 0) close(ng.inotify_fd);
            r = R_FP_CONFIG_ERROR;
        } else {
            set_str(&ng.watch_dir, real);
            ng.running = ng.started = 1;
            pthread_create(&ng.thread, NULL, watch_main, NULL);
        }
    }
    pthread_mutex_unlock(&lock);
    return r;
}

int NgStopFileProtection(void) {
    if (in_callback) return R_FORBIDDEN_IN_CALLBACK;
    pthread_mutex_lock(&lock);
    int was_started = ng.started;
    ng.running = ng.started = 0;
    pthread_mutex_unlock(&lock);
    if (!was_started) return R_FP_STOPPED;
    pthread_join(ng.thread, NULL);
    close(ng.inotify_fd);
    return R_SUCCESS;
}

int NgDisableFileProtection(void) {
    if (in_callback) return R_FORBIDDEN_IN_CALLBACK;
    NgStopFileProtection();
    pthread_mutex_lock(&lock);
    int r = ng.enabled ? R_SUCCESS : R_FP_DISABLED;
    ng.enabled = 0;
    ng.on_scan_start = NULL;
    ng.on_detected = NULL;
    ng.on_deleted = NULL;
    ng.on_scan_end = NULL;
    pthread_mutex_unlock(&lock);
    return r;
}

/* ---- history and statistics ---- */
static int filter_status(const char *filter) {
    const char *p = filter ? strstr(filter, "\"status\"") : NULL;
    p = p ? strchr(p, ':') : NULL;
    return p ? (int)strtol(p + 1, NULL, 10) : ST_ANY;
}
static int matches(int status, int filter) { return filter == ST_ANY || status == filter; }

char *NgFileProtectionHistoryQuery(const char *filter, uint64_t filter_len, int per_page, int page) {
    buf b = { 0 };
    if (per_page <= 0 || page < 0) { putf(&b, "{\"result\":%d,\"data\":[]}", R_BAD_PARAMETERS); return b.p; }
    int f = filter_status(filter);
    size_t total = 0, written = 0, first = (size_t)page * per_page;
    put(&b, "{\"result\":0,\"data\":[", 20);
    pthread_mutex_lock(&lock);
    for (size_t i = ng.history_n; i-- > 0; ) {
        struct entry *e = &ng.history[i];
        if (!matches(e->status, f) || total++ < first || written >= (size_t)per_page) continue;
        if (written++) put(&b, ",", 1);
        putf(&b, "{\"uuid\":\"%s\",\"file_path\":", e->uuid);
        putstr(&b, e->path);
        put(&b, ",\"where_from\":", 14);
        putstr(&b, e->from);
        putf(&b, ",\"status\":%d,\"timestamp_ns\":%llu}", e->status, (unsigned long long)e->ts);
    }
    pthread_mutex_unlock(&lock);
    putf(&b, "],\"records_count\":%zu,\"pages_count\":%zu}", total, (total + per_page - 1) / per_page);
    return b.p;
}

int NgFileProtectionHistoryDelete(const char *filter, uint64_t filter_len) {
    int f = filter_status(filter);
    pthread_mutex_lock(&lock);
    size_t kept = 0;
    for (size_t i = 0; i < ng.history_n; i++) {
        if (matches(ng.history[i].status, f)) { free(ng.history[i].path); free(ng.history[i].from); }
        else ng.history[kept++] = ng.history[i];
    }
    ng.history_n = kept;
    pthread_mutex_unlock(&lock);
    return R_SUCCESS;
}

int NgFileProtectionStatsGetHourlyDetectedCount(uint64_t from_ns, uint64_t to_ns, int status, stats_cb cb, void *user) {
    if (!cb || from_ns > to_ns) return R_BAD_PARAMETERS;
    const uint64_t hour = 3600ull * 1000000000ull;
    pthread_mutex_lock(&lock);
    hourly_row *rows = malloc((ng.history_n + 1) * sizeof *rows);
    size_t n = 0;
    for (size_t i = 0; i < ng.history_n; i++) {
        struct entry *e = &ng.history[i];
        if (!matches(e->status, status) || e->ts < from_ns || e->ts > to_ns) continue;
        uint64_t h = e->ts - e->ts % hour;
        if (n && rows[n - 1].ts == h) rows[n - 1].count++;
        else rows[n++] = (hourly_row){ h, 1 };
    }
    pthread_mutex_unlock(&lock);
    cb(rows, n, user);
    free(rows);
    return R_SUCCESS;
}

/* ---- quarantine ---- */
static int quarantine_dir(char out[PATH_MAX]) {
    pthread_mutex_lock(&lock);
    int enabled = ng.enabled;
    if (enabled) snprintf(out, PATH_MAX, "%s", ng.quarantine);
    pthread_mutex_unlock(&lock);
    return enabled;
}

static int read_meta(const char *qdir, const char *uuid, unsigned long long *ts, char original[PATH_MAX]) {
    char meta[PATH_MAX];
    snprintf(meta, sizeof meta, "%s/%s.meta", qdir, uuid);
    FILE *m = fopen(meta, "r");
    if (!m) return -1;
    int ok = fscanf(m, "%llu\n", ts) == 1;
    size_t n = fread(original, 1, PATH_MAX - 1, m);
    original[n] = 0;
    fclose(m);
    return ok && n ? 0 : -1;
}

char *NgListQuarantinedFiles(void) {
    buf b = { 0 };
    char qdir[PATH_MAX], q[PATH_MAX], original[PATH_MAX], uuid[37];
    unsigned long long ts;
    DIR *d = quarantine_dir(qdir) ? opendir(qdir) : NULL;
    if (!d) { putf(&b, "{\"result\":%d,\"data\":[]}", ng.enabled ? R_QUARANTINE_LIST : R_FP_DISABLED); return b.p; }
    put(&b, "{\"result\":0,\"data\":[", 20);
    int count = 0;
    for (struct dirent *e; (e = readdir(d)); ) {
        if (strlen(e->d_name) != 41 || strcmp(e->d_name + 36, ".meta")) continue;
        memcpy(uuid, e->d_name, 36);
        uuid[36] = 0;
        if (read_meta(qdir, uuid, &ts, original)) continue;
        snprintf(q, sizeof q, "%s/%s", qdir, uuid);
        if (count++) put(&b, ",", 1);
        putf(&b, "{\"uuid\":\"%s\",\"quarantined\":", uuid);
        putstr(&b, q);
        put(&b, ",\"original\":", 12);
        putstr(&b, original);
        putf(&b, ",\"state\":%d,\"timestamp_ns\":%llu}", access(q, F_OK) ? 1 : 0, ts);
    }
    closedir(d);
    put(&b, "]}", 2);
    return b.p;
}

int NgUnquarantineFile(const char *uuid_ascii, const char *folder, uint64_t folder_len, int overwrite) {
    char qdir[PATH_MAX], uuid[37], original[PATH_MAX], real[PATH_MAX], dest[PATH_MAX + 256], q[PATH_MAX], meta[PATH_MAX];
    unsigned long long ts;
    if (!quarantine_dir(qdir)) return R_FP_DISABLED;
    memcpy(uuid, uuid_ascii, 36);
    uuid[36] = 0;
    if (read_meta(qdir, uuid, &ts, original)) return R_FILE_MISSING;
    struct stat st;
    if (!folder || stat(folder, &st) || !S_ISDIR(st.st_mode) || !realpath(folder, real)) return R_FOLDER_MISSING;
    const char *base = strrchr(original, '/');
    snprintf(dest, sizeof dest, "%s/%s", real, base ? base + 1 : original);
    if (!overwrite && !access(dest, F_OK)) return R_FILE_EXISTS;
    snprintf(q, sizeof q, "%s/%s", qdir, uuid);
    snprintf(meta, sizeof meta, "%s/%s.meta", qdir, uuid);
    pthread_mutex_lock(&lock);
    snprintf(ng.skip, sizeof ng.skip, "%s", dest);
    pthread_mutex_unlock(&lock);
    if (move_file(q, dest)) {
        pthread_mutex_lock(&lock);
        ng.skip[0] = 0;
        pthread_mutex_unlock(&lock);
        return access(q, F_OK) ? R_UNQUARANTINE_CORRUPTED : R_UNQUARANTINE_FAILED;
    }
    unlink(meta);
    return R_SUCCESS;
}

static int delete_quarantined(const char *qdir, const char *uuid) {
    char q[PATH_MAX], meta[PATH_MAX];
    snprintf(q, sizeof q, "%s/%s", qdir, uuid);
    snprintf(meta, sizeof meta, "%s/%s.meta", qdir, uuid);
    if (access(meta, F_OK)) return R_FILE_MISSING;
    if (unlink(q) && errno != ENOENT) return R_CANNOT_DELETE;
    return unlink(meta) ? R_CANNOT_DELETE : R_SUCCESS;
}

int NgDeleteQuarantinedFile(const char *uuid_ascii) {
    char qdir[PATH_MAX], uuid[37];
    if (!quarantine_dir(qdir)) return R_FP_DISABLED;
    memcpy(uuid, uuid_ascii, 36);
    uuid[36] = 0;
    return delete_quarantined(qdir, uuid);
}

int NgDeleteAllQuarantinedFiles(void) {
    char qdir[PATH_MAX], uuid[37];
    DIR *d = quarantine_dir(qdir) ? opendir(qdir) : NULL;
    if (!d) return ng.enabled ? R_QUARANTINE_LIST : R_FP_DISABLED;
    int r = R_SUCCESS;
    for (struct dirent *e; (e = readdir(d)); ) {
        if (strlen(e->d_name) != 41 || strcmp(e->d_name + 36, ".meta")) continue;
        memcpy(uuid, e->d_name, 36);
        uuid[36] = 0;
        if (delete_quarantined(qdir, uuid)) r = R_CANNOT_DELETE;
    }
    closedir(d);
    return r;
}

int NgFreeString(char *s) { free(s); return R_SUCCESS; }

/* ---- web protection ---- */
#define MAX_REFERERS 64
#define MAX_URLS 16
static const char *category_names[CATEGORIES + 1] = { NULL,
    "Malware", "Adblock", "Tracking", "URLStripping", "Cookies", "CookieLeakDetection", "JanglerTLSAlert",
    "JanglerPreemptiveScan", "JanglerScamDetection", "JanglerCryptoAddressScamDetection", "JanglerEmailScanner",
    "QoSEvents", "ContentServer", "UserNarrowAllow", "UserWideAllow", "JanglerLoader", "ChainedWhitelistTracking" };
struct url_filter { uint32_t id, disabled; };
struct referer { uint32_t id, disabled; int urls_n; struct url_filter urls[MAX_URLS]; };
static struct {
    int driver_installed, driver_running, running, error_logging, extended_logging, analytics;
    char *features, *lang;
    uint32_t enabled;
    struct referer referers[MAX_REFERERS];
    int referers_n;
} web = { .enabled = ALL_CATEGORIES };

static int reply(char **out, const char *data) {
    buf b = { 0 };
    put(&b, "{\"data\":", 8);
    put(&b, data, strlen(data));
    put(&b, ",\"error\":null}", 14);
    *out = b.p;
    return R_SUCCESS;
}
static int reply_error(char **out, int code, const char *message) {
    buf b = { 0 };
    putf(&b, "{\"data\":null,\"error\":{\"code\":%d,\"message\":", code);
    putstr(&b, message);
    put(&b, "}}", 2);
    *out = b.p;
    return R_SUCCESS;
}
static int unknown(char **out, const char *what, const char *value) {
    char message[256];
    snprintf(message, sizeof message, "unknown %s %.200s", what, value);
    return reply_error(out, 1, message);
}
static int unknown_id(char **out, const char *what, uint32_t id) {
    char value[16];
    snprintf(value, sizeof value, "%u", id);
    return unknown(out, what, value);
}

/* Reads a JSON array of category ids into a bit mask (bit n for id n); BAD_IDS when an id is no category. */
#define BAD_IDS 1u
static uint32_t parse_ids(const char *json) {
    uint32_t mask = 0;
    for (const char *p = json; p && *p; ) {
        if (*p < '0' || *p > '9') { p++; continue; }
        char *end;
        unsigned long id = strtoul(p, &end, 10);
        if (id < 1 || id > CATEGORIES) return BAD_IDS;
        mask |= 1u << id;
        p = end;
    }
    return mask;
}
static void put_ids(buf *b, uint32_t mask) {
    int count = 0;
    put(b, "[", 1);
    for (int id = 1; id <= CATEGORIES; id++)
        if (mask & (1u << id)) putf(b, count++ ? ",%d" : "%d", id);
    put(b, "]", 1);
}

static struct referer *find_referer(uint32_t id, int add) {
    for (int i = 0; i < web.referers_n; i++)
        if (web.referers[i].id == id) return &web.referers[i];
    if (!add || web.referers_n == MAX_REFERERS) return NULL;
    struct referer *r = &web.referers[web.referers_n++];
    memset(r, 0, sizeof *r);
    r->id = id;
    return r;
}
static struct url_filter *find_url(struct referer *r, uint32_t id) {
    for (int i = 0; i < r->urls_n; i++)
        if (r->urls[i].id == id) return &r->urls[i];
    if (r->urls_n == MAX_URLS) return NULL;
    r->urls[r->urls_n] = (struct url_filter){ id, 0 };
    return &r->urls[r->urls_n++];
}
static void set_bits(uint32_t *disabled, uint32_t mask, int enable) { *disabled = enable ? *disabled & ~mask : *disabled | mask; }

int NgDisableWebProtection(void) { web.running = 0; return R_SUCCESS; }
int NgWebProtectionDriverInstall(void) { web.driver_installed = 1; return R_SUCCESS; }
int NgWebProtectionDriverUninstall(void) {
    if (!web.driver_installed) return R_DRIVER_NOT_INSTALLED;
    web.driver_installed = web.driver_running = web.running = 0;
    return R_SUCCESS;
}
int NgWebProtectionDriverStart(void) {
    if (!web.driver_installed) return R_DRIVER_NOT_INSTALLED;
    web.driver_running = 1;
    return R_SUCCESS;
}
int NgWebProtectionDriverStop(void) {
    if (!web.driver_running) return R_DRIVER_NOT_RUNNING;
    web.driver_running = web.running = 0;
    return R_SUCCESS;
}
int NgWebProtectionStart(void) {
    if (!web.driver_running) return R_DRIVER_NOT_RUNNING;
    web.running = 1;
    return R_SUCCESS;
}
int NgWebProtectionStop(void) { web.running = 0; return R_SUCCESS; }
int NgManglerFree(char *p) { free(p); return R_SUCCESS; }

int NgWebProtectionSetFeatureConfig(const char *features, char **out) { set_str(&web.features, features); return reply(out, "null"); }
int NgWebProtectionSetLang(const char *lang, char **out) { set_str(&web.lang, lang); return reply(out, "null"); }
int NgWebProtectionEnableErrorLogging(char **out) { web.error_logging = 1; return reply(out, "null"); }
int NgWebProtectionDisableErrorLogging(char **out) { web.error_logging = 0; return reply(out, "null"); }
int NgWebProtectionEnableExtendedErrorLogging(char **out) { web.extended_logging = 1; return reply(out, "null"); }
int NgWebProtectionDisableExtendedErrorLogging(char **out) { web.extended_logging = 0; return reply(out, "null"); }

int NgWebProtectionCategoriesGet(char **out) {
    buf b = { 0 };
    put(&b, "[", 1);
    for (int id = 1; id <= CATEGORIES; id++)
        putf(&b, "%s{\"id\":%d,\"category\":\"%s\",\"enabled\":%s}", id > 1 ? "," : "", id, category_names[id],
             web.enabled & (1u << id) ? "true" : "false");
    put(&b, "]", 1);
    reply(out, b.p);
    free(b.p);
    return R_SUCCESS;
}

int NgWebProtectionCategoriesSetEnable(char **out, uint32_t id, int enabled) {
    int ok = id >= 1 && id <= CATEGORIES;
    if (!ok) return unknown_id(out, "category", id);
    set_bits(&web.enabled, 1u << id, !enabled);
    return reply(out, "null");
}

int NgWebProtectionCategoriesSetEnableMultiple(char **out, const uint32_t *ids, int count, int enable) {
    uint32_t mask = 0;
    for (int i = 0; i < count; i++) {
        if (ids[i] < 1 || ids[i] > CATEGORIES) return unknown_id(out, "category", ids[i]);
        mask |= 1u << ids[i];
    }
    set_bits(&web.enabled, mask, !enable);
    return reply(out, "null");
}

int NgWebProtectionUserFilterClear(char **out) { web.referers_n = 0; return reply(out, "null"); }

int NgWebProtectionUserFilterClearOne(char **out, uint32_t referer) {
    struct referer *r = find_referer(referer, 0);
    if (r) *r = web.referers[--web.referers_n];
    return reply(out, "null");
}

int NgWebProtectionUserFilterClearCategoriesForOne(char **out, uint32_t referer, const char *ids) {
    uint32_t mask = parse_ids(ids);
    struct referer *r = find_referer(referer, 0);
    if (mask == BAD_IDS) return unknown(out, "categories", ids);
    if (r) {
        set_bits(&r->disabled, mask, 1);
        for (int i = 0; i < r->urls_n; i++) set_bits(&r->urls[i].disabled, mask, 1);
    }
    return reply(out, "null");
}

int NgWebProtectionUserFilterSetMultipleCategoriesForReferrer(char **out, uint32_t referer, const char *ids, int enable) {
    uint32_t mask = parse_ids(ids);
    if (mask == BAD_IDS) return unknown(out, "categories", ids);
    struct referer *r = find_referer(referer, 1);
    if (!r) return reply_error(out, 2, "user filter is full");
    set_bits(&r->disabled, mask, enable);
    return reply(out, "null");
}

int NgWebProtectionUserFilterSetMultipleCategoriesForUrl(char **out, uint32_t referer, uint32_t url, const char *ids, int enable) {
    uint32_t mask = parse_ids(ids);
    if (mask == BAD_IDS) return unknown(out, "categories", ids);
    struct referer *r = find_referer(referer, 1);
    struct url_filter *u = r ? find_url(r, url) : NULL;
    if (!u) return reply_error(out, 2, "user filter is full");
    set_bits(&u->disabled, mask, enable);
    return reply(out, "null");
}

/* No traffic passes the stand-in, so there is nothing to count or clear. */
int NgWebProtectionStatsClear(char **out) { return reply(out, "null"); }
int NgWebProtectionStatsClearBlockedAttemptsByCategories(char **out, const char *ids) {
    return parse_ids(ids) == BAD_IDS ? unknown(out, "categories", ids) : reply(out, "null");
}
int NgWebProtectionStatsClearCategoriesForOne(char **out, uint32_t referer, const char *ids) {
    return parse_ids(ids) == BAD_IDS ? unknown(out, "categories", ids) : reply(out, "null");
}
int NgWebProtectionStatsClearTtl(char **out, uint32_t days) { return reply(out, "null"); }
int NgWebProtectionStatsEnableAnalytics(char **out) { web.analytics = 1; return reply(out, "null"); }
int NgWebProtectionStatsDisableAnalytics(char **out) { web.analytics = 0; return reply(out, "null"); }
int NgWebProtectionStatsGetCounters(char **out, const char *ids) { return reply(out, "{\"detected\":0,\"allowed\":0}"); }
int NgWebProtectionStatsGetDetectedCount(char **out, const char *ids, uint32_t days) { return reply(out, "0"); }
int NgWebProtectionStatsGetReferersList(char **out, const char *ids) { return reply(out, "[]"); }
int NgWebProtectionStatsHaveChanges(char **out, const char *ids) { return reply(out, "false"); }

int NgWebProtectionStatsGetReferer(char **out, uint32_t referer) {
    struct referer *r = find_referer(referer, 0);
    if (!r) return unknown_id(out, "referer", referer);
    buf b = { 0 };
    put(&b, "{\"urls\":{", 9);
    for (int i = 0; i < r->urls_n; i++) {
        putf(&b, "%s\"%u\":{\"url_id\":%u,\"detected_categories\":[],\"disabled_categories\":", i ? "," : "", r->urls[i].id, r->urls[i].id);
        put_ids(&b, r->urls[i].disabled);
        put(&b, ",\"filter_state\":0,\"timestamp\":0}", 32);
    }
    put(&b, "},\"referer\":{\"referer\":\"\",\"detected_categories\":[],\"disabled_categories\":", 73);
    put_ids(&b, r->disabled);
    put(&b, ",\"filter_state\":0,\"timestamp\":0}}", 33);
    reply(out, b.p);
    free(b.p);
    return R_SUCCESS;
}

int NgWebProtectionStatsGetHourlyDetectedCount(int64_t from, int64_t to, stats_cb cb, void *user, uint32_t *error_code) {
    *error_code = from > to ? 1 : 0;
    return R_SUCCESS;
}

int NgGetBrowserList(char **out) {
    static const char *names[] = { "x-www-browser", "www-browser", "sensible-browser", NULL };
    const char *env = getenv("PATH");
    char full[PATH_MAX];
    buf b = { 0 };
    int count = 0;
    put(&b, "[", 1);
    for (int i = 0; names[i]; i++) {
        char *path = strdup(env ? env : "/usr/bin"), *save = NULL;
        for (char *dir = strtok_r(path, ":", &save); dir; dir = strtok_r(NULL, ":", &save)) {
            snprintf(full, sizeof full, "%s/%s", dir, names[i]);
            if (access(full, X_OK)) continue;
            if (count++) put(&b, ",", 1);
            put(&b, "{\"name\":", 8);
            putstr(&b, names[i]);
            put(&b, ",\"path\":", 8);
            putstr(&b, full);
            put(&b, "}", 1);
            break;
        }
        free(path);
    }
    put(&b, "]", 1);
    *out = b.p;
    return R_SUCCESS;
}

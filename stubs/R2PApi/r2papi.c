/* Stand-in for the payroll program's native library (R2PApi10.dll): only the entry points the
 * service calls, over SQLite. Strings are UTF-16, dates OLE Automation doubles (0.0 = empty,
 * stored as NULL; stored dates are ISO text). ConnectBin reads an ini (paths relative to it):
 *   [Baza]
 *   Program=program.db      ; program database: FIRMY, UZYTK, SKLADNIK, DEFLIST, Kraje
 *   [Firmy]
 *   1=dane1.db              ; FIRMY.X_I = that company's database (ConnectDaneX)
 */
#include <sqlite3.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdarg.h>
#include <math.h>
#include <ctype.h>
#include <sys/stat.h>

typedef uint16_t u16;
typedef unsigned char u8;
typedef struct { int t; int64_t i; double d; char *s; } V;
/* Logical table: name, physical table, database (0 program, 1 company), link to the current
 * employee (M master, E by employee id, H by employee's HISTORIA row, K by work card and day). */
typedef struct { const char *n, *p; int db; char lk; const char *lc, *al; } T;
typedef struct {
    const T *d; int q, qdb, mdoff, n, pos, eof, st, dirty, np, nc;
    int64_t *r, lv[2]; char *flt, *pn[64], **cn; V pv[64], *qv;
} H;
enum { BR, ED, IN };

static const char UMAL[] = "OkresOd\0Data_rozpoczecia_pracy\0OkresDo\0Data_zakonczenia_pracy\0";
static const T defs[] = {
    {"FIRMY", "FIRMY", 0, 0, 0, 0}, {"PRACOWNICY", "PRACOWN", 1, 'M', 0, 0},
    {"DZIAŁY", "DZIAL", 1, 0, 0, 0}, {"ODDZIAŁY", "DZIAL", 1, 0, 0, 0},
    {"ZESPOŁY", "DZIAL", 1, 0, 0, 0}, {"JEDNOSTKI", "DZIAL", 1, 0, 0, 0},
    {"DANE PERSONALNE", "DANEOS", 1, 'E', "X_IPracownik", 0},
    {"AKTUALNE ZATRUDNIENIE", "HISTORIA", 1, 'E', "X_IPracownik", 0},
    {"URZĘDY SKARBOWE PRACOWNIKÓW", "URZPRAC", 1, 'E', "X_IPracownik", 0},
    {"ADRESY", "ADRESY", 1, 'E', "X_IPracownik", 0},
    {"RACHUNKI BANKOWE PRACOWNIKÓW", "RACHUNKI", 1, 'E', "X_IPracownik", 0},
    {"UMOWY O PRACĘ", "UMPRACA", 1, 'E', "X_IPracownik", 0},
    {"UMOWY ZLECENIA", "UMZLEC", 1, 'E', "X_IPracownik", UMAL},
    {"UMOWY o DZIEŁO", "UMDZIELO", 1, 'E', "X_IPracownik", UMAL},
    {"KARTA URLOPOWA", "KART_URL", 1, 'H', "X_I_HISTORII", 0},
    {"NIEOBECNOŚCI", "OKRESHIS", 1, 'H', "X_IHistoria", 0},
    {"KARTA PRACY", "KARTAPR", 1, 'E', "X_IPracownik", 0},
    {"HARMONOGRAM CZASU PRACY", "HARMON", 1, 'K', "X_I_KARTY", 0},
};

/* Session state is per thread: each request runs its calls on its own thread. */
static __thread sqlite3 *bin, *dx;
static __thread char ini[4096], err[2048];
static __thread ino_t binino, dxino;
static __thread int firm, user, errp, nh, kp[32][2], kpday, kpfill;
static __thread int64_t cur, kpcard;
static __thread H **hs;

/* ---- errors, text ---- */
static int fail(const char *f, ...) {
    va_list a; va_start(a, f); vsnprintf(err, sizeof err, f, a); va_end(a); errp = 1; return 0;
}
static void clr(void) { errp = 0; err[0] = 0; }

static char *u8s(const u16 *w) {
    size_t n = 0; while (w && w[n]) n++;
    char *s = malloc(n * 3 + 1), *p = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 63); *p++ = 0x80 | (c >> 6 & 63); *p++ = 0x80 | (c & 63); }
    }
    *p = 0; return s;
}
#define CB (*p ? (*p++ & 63) : 0)
static void wput(u16 *b, const char *s) {
    const u8 *p = (const u8 *)(s ? s : ""); int n = 0;
    if (!b) return;
    while (*p && n < 16382) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= CB << 12; c |= CB << 6; c |= CB; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= CB << 6; c |= CB; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= CB; }
        if (c >= 0x10000) { c -= 0x10000; b[n++] = 0xD800 | c >> 10; b[n++] = 0xDC00 | (c & 1023); }
        else b[n++] = c;
    }
    b[n] = 0;
}

/* ---- dates: OA double <-> ISO text ---- */
static int64_t dfc(int y, int m, int d) {
    y -= m <= 2; int64_t e = (y >= 0 ? y : y - 399) / 400; unsigned ye = y - e * 400;
    unsigned dy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    return e * 146097 + ye * 365 + ye / 4 - ye / 100 + dy - 719468;
}
static void cfd(int64_t z, int *y, int *m, int *d) {
    z += 719468; int64_t e = (z >= 0 ? z : z - 146096) / 146097; unsigned de = z - e * 146097;
    unsigned ye = (de - de / 1460 + de / 36524 - de / 146096) / 365, dy = de - (365 * ye + ye / 4 - ye / 100);
    unsigned mp = (5 * dy + 2) / 153;
    *d = dy - (153 * mp + 2) / 5 + 1; *m = mp < 10 ? mp + 3 : mp - 9; *y = (int)(ye + e * 400) + (*m <= 2);
}
static char *oatxt(double v, char *b) {
    int64_t day = (int64_t)v; int s = (int)llround(fabs(v - day) * 86400), y, m, d;
    if (s >= 86400) { s -= 86400; day += v < 0 ? -1 : 1; }
    cfd(day - 25569, &y, &m, &d);
    if (s) sprintf(b, "%04d-%02d-%02d %02d:%02d:%02d", y, m, d, s / 3600, s / 60 % 60, s % 60);
    else sprintf(b, "%04d-%02d-%02d", y, m, d);
    return b;
}
static double txtoa(const char *s) {
    int y, m, d, H = 0, M = 0, S = 0;
    if (sscanf(s, "%d-%d-%d%*[ T]%d:%d:%d", &y, &m, &d, &H, &M, &S) < 3) return 0;
    double r = dfc(y, m, d) + 25569, t = (H * 3600 + M * 60 + S) / 86400.0;
    return r < 0 ? r - t : r + t;
}

/* ---- values ---- */
static void vfree(V *v) { free(v->s); memset(v, 0, sizeof *v); }
static V vdup(V *v) { V r = *v; if (v->s) r.s = strdup(v->s); return r; }
static V vcol(sqlite3_stmt *st, int c) {
    V v = {sqlite3_column_type(st, c), 0, 0, 0};
    if (v.t == SQLITE_INTEGER) v.i = sqlite3_column_int64(st, c);
    else if (v.t == SQLITE_FLOAT) v.d = sqlite3_column_double(st, c);
    else if (v.t != SQLITE_NULL) { v.t = SQLITE_TEXT; v.s = strdup((const char *)sqlite3_column_text(st, c)); }
    return v;
}
static void vbind(sqlite3_stmt *st, int k, V *v) {
    if (v->t == SQLITE_INTEGER) sqlite3_bind_int64(st, k, v->i);
    else if (v->t == SQLITE_FLOAT) sqlite3_bind_double(st, k, v->d);
    else if (v->t == SQLITE_TEXT) sqlite3_bind_text(st, k, v->s, -1, SQLITE_TRANSIENT);
    else sqlite3_bind_null(st, k);
}
static double vdbl(V *v) {
    return v->t == SQLITE_INTEGER ? v->i : v->t == SQLITE_FLOAT ? v->d : v->t == SQLITE_TEXT ? strtod(v->s, 0) : 0;
}
static int64_t vint(V *v) {
    if (v->t == SQLITE_TEXT) return !strcasecmp(v->s, "true") ? 1 : strtoll(v->s, 0, 10);
    return v->t == SQLITE_INTEGER ? v->i : (int64_t)vdbl(v);
}
static V vtext(const char *s) { V v = {SQLITE_TEXT, 0, 0, strdup(s)}; return v; }
/* Text to the narrowest value: integer, real or text (for keys and filters). */
static V vparse(const char *s) {
    char *e; V v = {SQLITE_INTEGER, strtoll(s, &e, 10), 0, 0};
    if (*s && !*e) return v;
    v.t = SQLITE_FLOAT; v.d = strtod(s, &e);
    return *s && !*e ? v : vtext(s);
}

/* ---- sql helpers ---- */
static sqlite3_stmt *prep(sqlite3 *db, const char *sql) {
    sqlite3_stmt *st = 0;
    if (!db) fail("Brak połączenia z bazą danych");
    else if (sqlite3_prepare_v2(db, sql, -1, &st, 0) != SQLITE_OK) { fail("%s", sqlite3_errmsg(db)); st = 0; }
    return st;
}
/* Prepares and frees an sqlite3_mprintf'd text ("%w" quotes identifiers). */
static sqlite3_stmt *prepf(sqlite3 *db, char *sql) { sqlite3_stmt *st = prep(db, sql); sqlite3_free(sql); return st; }
/* First column of the first row as an integer (0 when none); ints bound to ?1, ?2, ?3. */
static int64_t scalar(sqlite3 *db, const char *sql, int n, int64_t a, int64_t b, int64_t c, const char *s) {
    sqlite3_stmt *st = prep(db, sql); int64_t r = 0;
    if (!st) return 0;
    if (s) sqlite3_bind_text(st, 1, s, -1, SQLITE_TRANSIENT);
    else { if (n > 0) sqlite3_bind_int64(st, 1, a); if (n > 1) sqlite3_bind_int64(st, 2, b); if (n > 2) sqlite3_bind_int64(st, 3, c); }
    if (sqlite3_step(st) == SQLITE_ROW) r = sqlite3_column_int64(st, 0);
    sqlite3_finalize(st); return r;
}

/* ---- ini ---- */
static int iniget(const char *path, const char *sec, const char *key, char *out) {
    FILE *f = fopen(path, "r"); char l[1024], cs[256] = "", *k, *v; int ok = 0;
    if (!f) return 0;
    while (!ok && fgets(l, sizeof l, f)) {
        for (k = l; *k == ' ' || *k == '\t'; k++);
        k[strcspn(k, ";\r\n")] = 0;
        if (*k == '[') { snprintf(cs, sizeof cs, "%s", k + 1); cs[strcspn(cs, "]")] = 0; continue; }
        if (!(v = strchr(k, '=')) || strcasecmp(cs, sec)) continue;
        *v++ = 0;
        for (char *e = k + strlen(k); e > k && (e[-1] == ' ' || e[-1] == '\t'); ) *--e = 0;
        while (*v == ' ' || *v == '\t') v++;
        for (char *e = v + strlen(v); e > v && (e[-1] == ' ' || e[-1] == '\t'); ) *--e = 0;
        if (strcasecmp(k, key)) continue;
        for (char *c = v; *c; c++) if (*c == '\\') *c = '/';
        const char *sl = strrchr(path, '/');
        if (*v == '/' || !sl) snprintf(out, 4096, "%s", v);
        else snprintf(out, 4096, "%.*s/%s", (int)(sl - path), path, v);
        ok = 1;
    }
    fclose(f); return ok;
}
static sqlite3 *dbopen(const char *p, ino_t *ino) {
    struct stat s; sqlite3 *db = 0;
    if (stat(p, &s)) { fail("Nie znaleziono bazy danych: %s", p); return 0; }
    if (sqlite3_open_v2(p, &db, SQLITE_OPEN_READWRITE, 0) != SQLITE_OK) {
        fail("Nie można otworzyć bazy %s: %s", p, sqlite3_errmsg(db)); sqlite3_close(db); return 0;
    }
    sqlite3_db_config(db, SQLITE_DBCONFIG_DQS_DML, 0, (int *)0); /* "x" is a field, never text */
    sqlite3_db_config(db, SQLITE_DBCONFIG_DQS_DDL, 0, (int *)0);
    sqlite3_busy_timeout(db, 5000); *ino = s.st_ino; return db;
}
static int same(const char *p, ino_t ino) { struct stat s; return !stat(p, &s) && s.st_ino == ino; }

/* ---- handles ---- */
static H *geth(int id) {
    H *h = id > 0 && id <= nh ? hs[id - 1] : 0;
    if (!h) fail("Nieprawidłowy uchwyt tabeli: %d", id);
    return h;
}
static void freeh(int i) {
    H *h = hs[i]; if (!h) return;
    for (int k = 0; k < h->np; k++) { free(h->pn[k]); vfree(&h->pv[k]); }
    for (int k = 0; k < h->n * h->nc; k++) vfree(&h->qv[k]);
    for (int k = 0; k < h->nc; k++) free(h->cn[k]);
    free(h->cn); free(h->qv); free(h->r); free(h->flt); free(h); hs[i] = 0;
}
static int newh(H *h) { hs = realloc(hs, sizeof *hs * (nh + 1)); hs[nh++] = h; return nh; }
static sqlite3 *hdb(H *h) { return (h->q ? h->qdb : h->d->db) ? dx : bin; }
static const char *fld(const T *d, const char *f) {
    for (const char *a = d->al; a && *a; a += strlen(a) + 1, a += strlen(a) + 1)
        if (!strcasecmp(a, f)) return a + strlen(a) + 1;
    return f;
}
static void linkv(const T *d, int64_t *lv) {
    lv[0] = lv[1] = 0;
    if (d->lk == 'E') lv[0] = cur;
    else if (d->lk == 'H') lv[0] = scalar(dx, "SELECT max(X_I) FROM HISTORIA WHERE X_IPracownik=?1", 1, cur, 0, 0, 0);
    else if (d->lk == 'K') { lv[0] = kpcard; lv[1] = kpday; }
}
/* WHERE text of the rows a table handle sees: its filter and its link, values as ?1 ?2. */
static void cond(H *h, sqlite3_str *x) {
    sqlite3_str_appendf(x, "(%s)", h->flt && *h->flt ? h->flt : "1");
    if (h->d->lk == 'E' || h->d->lk == 'H') sqlite3_str_appendf(x, " AND \"%w\"=?1", h->d->lc);
    else if (h->d->lk == 'K') sqlite3_str_appendall(x, " AND X_I_KARTY=?1 AND DZIEN=?2");
}
static void bindlv(sqlite3_stmt *st, H *h) {
    if (h->d->lk) { sqlite3_bind_int64(st, 1, h->lv[0]); if (h->d->lk == 'K') sqlite3_bind_int64(st, 2, h->lv[1]); }
}
/* Reloads the visible rows; stays on row `keep` if it is still there, else goes to the first. */
static int load(H *h, int64_t keep) {
    sqlite3_stmt *st; sqlite3_str *x = sqlite3_str_new(0);
    linkv(h->d, h->lv);
    sqlite3_str_appendf(x, "SELECT rowid FROM \"%w\" WHERE ", h->d->p); cond(h, x);
    sqlite3_str_appendall(x, " ORDER BY rowid");
    if (!(st = prepf(hdb(h), sqlite3_str_finish(x)))) return 0;
    bindlv(st, h); h->n = 0; h->dirty = 0;
    while (sqlite3_step(st) == SQLITE_ROW) {
        h->r = realloc(h->r, sizeof *h->r * (h->n + 1)); h->r[h->n++] = sqlite3_column_int64(st, 0);
    }
    sqlite3_finalize(st);
    int i = 0; while (i < h->n && h->r[i] != keep) i++;
    if (keep && i < h->n) { h->pos = i; h->eof = 0; } else { h->pos = 0; h->eof = !h->n; }
    return 1;
}
static void sync(H *h) {
    int64_t lv[2];
    if (h->q || h->st) return;
    linkv(h->d, lv);
    if (h->dirty || lv[0] != h->lv[0] || lv[1] != h->lv[1])
        load(h, lv[0] == h->lv[0] && lv[1] == h->lv[1] && h->n ? h->r[h->pos] : 0);
}
static void master(H *h) { if (!h->q && h->d->lk == 'M' && !h->mdoff && h->n) cur = h->r[h->pos]; }
static void dirty(H *h) {
    for (int i = 0; i < nh; i++)
        if (hs[i] && hs[i] != h && !hs[i]->q && !strcmp(hs[i]->d->p, h->d->p)) hs[i]->dirty = 1;
}
static int hascol(H *h, const char *c) {
    sqlite3_stmt *st = prepf(hdb(h), sqlite3_mprintf("SELECT \"%w\" FROM \"%w\" LIMIT 0", c, h->d->p));
    if (!st) return fail("Nie znaleziono pola %s w tabeli %s", c, h->d->n);
    sqlite3_finalize(st); return 1;
}
static V *pend(H *h, const char *c) {
    for (int i = 0; i < h->np; i++) if (!strcasecmp(h->pn[i], c)) return &h->pv[i];
    return 0;
}
static void clrpend(H *h) { for (int k = 0; k < h->np; k++) { free(h->pn[k]); vfree(&h->pv[k]); } h->np = 0; }
static int addpend(H *h, const char *c, V v) {
    V *p = pend(h, c);
    if (p) { vfree(p); *p = v; return 1; }
    if (h->np == 64) { vfree(&v); return fail("Za dużo zmienionych pól"); }
    h->pn[h->np] = strdup(c); h->pv[h->np++] = v; return 1;
}

/* Field value of the current record (pending value in edit/insert state). */
static int getv(int id, const u16 *w, V *o) {
    H *h = geth(id); char *f = u8s(w); int ok = 0; sqlite3_stmt *st;
    memset(o, 0, sizeof *o);
    if (!h) goto out;
    if (h->q) {
        for (int i = 0; i < h->nc; i++)
            if (!strcasecmp(h->cn[i], f)) {
                if (!h->n) { fail("Brak rekordu"); goto out; }
                *o = vdup(&h->qv[h->pos * h->nc + i]); ok = 1; goto out;
            }
        fail("Nie znaleziono pola %s w zapytaniu", f); goto out;
    }
    sync(h);
    const char *c = fld(h->d, f); V *p = h->st ? pend(h, c) : 0;
    if (p) { *o = vdup(p); ok = 1; goto out; }
    if (h->st == IN) { ok = hascol(h, c); goto out; }
    if (!h->n) { fail("Brak rekordu w tabeli %s", h->d->n); goto out; }
    if (!(st = prepf(hdb(h), sqlite3_mprintf("SELECT \"%w\" FROM \"%w\" WHERE rowid=?1", c, h->d->p)))) { fail("Nie znaleziono pola %s w tabeli %s", f, h->d->n); goto out; }
    sqlite3_bind_int64(st, 1, h->r[h->pos]);
    if (sqlite3_step(st) == SQLITE_ROW) { *o = vcol(st, 0); ok = 1; } else fail("Brak rekordu");
    sqlite3_finalize(st);
out:
    free(f); return ok;
}
static u8 setv(int id, const u16 *w, V v) {
    H *h; char *f = u8s(w); int ok = 0;
    clr();
    if (!(h = geth(id)) || h->q) { if (h) fail("Zapytanie jest tylko do odczytu"); }
    else if (!h->st) fail("Tabela %s nie jest w trybie edycji lub dopisywania", h->d->n);
    else if (hascol(h, fld(h->d, f))) { ok = addpend(h, fld(h->d, f), v); v.s = 0; }
    free(f); vfree(&v); return ok;
}

/* ---- query text: what SQLite needs in place of the server's dialect ---- */
static int litdate(const char *c, int len, char *o) {
    char b[64], *r; int p1, p2, y, n = 0, k = 0, H = 0, M = 0, S = 0; char c1, c2;
    if (len > 40) return 0;
    memcpy(b, c, len); b[len] = 0;
    if (sscanf(b, "%d%c%d%c%d%n", &p1, &c1, &p2, &c2, &y, &n) < 5 || c1 != c2 || (c1 != '/' && c1 != '.') || y < 1000) return 0;
    r = b + n;
    if (*r == ' ') {
        if (sscanf(r, " %d:%d:%d%n", &H, &M, &S, &k) < 3) return 0;
        for (r += k; *r == ' '; r++);
        if (!strncasecmp(r, "PM", 2)) { H = H % 12 + 12; r += 2; } else if (!strncasecmp(r, "AM", 2)) { H %= 12; r += 2; }
    }
    if (*r) return 0;
    int m = c1 == '/' ? p1 : p2, d = c1 == '/' ? p2 : p1;
    return H || M || S ? sprintf(o, "'%04d-%02d-%02d %02d:%02d:%02d'", y, m, d, H, M, S) : sprintf(o, "'%04d-%02d-%02d'", y, m, d);
}
static char *rewrite(const char *s) {
    size_t n = strlen(s); char *o = malloc(n * 2 + 64), *p = o; const char *e;
    while (*s) {
        if (*s == '\'') {
            for (e = s + 1; *e && !(*e == '\'' && e[1] != '\''); e += *e == '\'' ? 2 : 1);
            int k = litdate(s + 1, (int)(e - s - 1), p);
            if (k) p += k; else { memcpy(p, s, e - s + (*e ? 1 : 0)); p += e - s + (*e ? 1 : 0); }
            s = *e ? e + 1 : e;
        } else if (!strncasecmp(s, "SET DATEFORMAT", 14)) {
            while (*s && *s != ';') s++;
            if (*s) s++;
        } else if (!strncasecmp(s, "ISNULL(", 7) && (p == o || !(p[-1] == '_' || isalnum((u8)p[-1])))) {
            memcpy(p, "IFNULL(", 7); p += 7; s += 7;
        } else if (*s == '[' && (e = strchr(s, ']')) && !strncasecmp(e, "].[dbo].", 8)) {
            s = e + 8;
        } else *p++ = *s++;
    }
    *p = 0; return o;
}

/* ---- work card day data: "kind/minutes" for days 1..31 ---- */
static void kpparse(const char *s) {
    memset(kp, 0, sizeof kp);
    for (int d = 1; s && *s && d <= 31; d++) {
        char *e; kp[d][0] = strtol(s, &e, 10);
        if (*e == '/') kp[d][1] = strtol(e + 1, &e, 10);
        s = e; while (*s == ' ') s++;
    }
}
static char *kptxt(char *b) {
    int n = 0;
    for (int d = 1; d <= 31; d++) n += sprintf(b + n, d > 1 ? " %d/%d" : "%d/%d", kp[d][0], kp[d][1]);
    return b;
}

/* ================= entry points ================= */
static void closeall(int onlydx) {
    for (int i = 0; i < nh; i++) if (hs[i] && (!onlydx || hdb(hs[i]) == dx)) freeh(i);
    if (!onlydx) { free(hs); hs = 0; nh = 0; }
    cur = kpcard = 0; kpday = kpfill = 0;
}

u8 GetLastError(u16 *buf) { wput(buf, errp ? err : ""); return errp; }

u8 ConnectBin(const u16 *w) {
    char *p = u8s(w), prog[4096];
    clr();
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    if (!iniget(p, "Baza", "Program", prog)) { fail("Brak pliku ini lub wpisu [Baza] Program: %s", p); free(p); return 0; }
    if (bin && !strcmp(p, ini) && same(prog, binino)) { free(p); return 1; }
    closeall(0); sqlite3_close(dx); sqlite3_close(bin); dx = 0; firm = user = 0;
    snprintf(ini, sizeof ini, "%s", p); free(p);
    return (bin = dbopen(prog, &binino)) != 0;
}

int LoginUser(const u16 *wu, const u16 *wp) {
    char *u = u8s(wu), *p = u8s(wp); sqlite3_stmt *st;
    clr(); user = 0;
    if ((st = prep(bin, "SELECT X_I FROM UZYTK WHERE Login=?1 AND IFNULL(Haslo,'')=?2"))) {
        sqlite3_bind_text(st, 1, u, -1, SQLITE_TRANSIENT); sqlite3_bind_text(st, 2, p, -1, SQLITE_TRANSIENT);
        if (sqlite3_step(st) == SQLITE_ROW) user = sqlite3_column_int(st, 0);
        else fail("Nieprawidłowa nazwa użytkownika lub hasło: %s", u);
        sqlite3_finalize(st);
    }
    free(u); free(p); return user;
}

u8 LogoffUser(const u16 *w) { (void)w; clr(); user = 0; return 1; }

void CloseAllTables(void) {
    clr(); closeall(0);
    sqlite3_close(dx); sqlite3_close(bin); dx = bin = 0; ini[0] = 0; firm = 0;
}

u8 ConnectDaneX(int x) {
    char k[16], p[4096];
    clr();
    if (!bin || !user) return fail("Brak połączenia lub użytkownik niezalogowany");
    sprintf(k, "%d", x);
    if (!iniget(ini, "Firmy", k, p)) return fail("Brak bazy firmy o identyfikatorze %d w %s", x, ini);
    if (dx && firm == x && same(p, dxino)) return 1;
    closeall(1); sqlite3_close(dx); firm = 0;
    if (!(dx = dbopen(p, &dxino))) return 0;
    firm = x; return 1;
}

int OpenTableEx(const u16 *wn, int dis, const u16 *wf) {
    char *n = u8s(wn); const T *d = 0; H *h; (void)dis;
    clr();
    for (size_t i = 0; i < sizeof defs / sizeof *defs; i++) if (!strcasecmp(defs[i].n, n)) d = &defs[i];
    if (!d) { fail("Nieznana tabela: %s", n); free(n); return 0; }
    free(n);
    if (!(d->db ? dx : bin)) return fail("Brak połączenia z bazą %s", d->db ? "firmy" : "programu");
    h = calloc(1, sizeof *h); h->d = d; h->flt = u8s(wf);
    if (!load(h, d->lk == 'M' ? cur : 0)) { free(h->flt); free(h); return 0; }
    master(h);
    return newh(h);
}
int OpenTable(const u16 *wn, int dis) { return OpenTableEx(wn, dis, 0); }

int TableRecordCount(int id) { H *h; clr(); if (!(h = geth(id))) return 0; sync(h); return h->n; }
void TableFirst(int id) { H *h; clr(); if (!(h = geth(id))) return; sync(h); h->pos = 0; h->eof = !h->n; master(h); }
void TableNext(int id) {
    H *h; clr(); if (!(h = geth(id))) return;
    sync(h);
    if (h->pos + 1 < h->n) h->pos++; else h->eof = 1;
    master(h);
}
u8 TableEOF(int id) { H *h; clr(); if (!(h = geth(id))) return 1; sync(h); return h->eof; }
u8 TableDisableMasterDetail(int id, int v) { H *h; clr(); if (!(h = geth(id))) return 0; h->mdoff = v; return 1; }

/* VARIANT as Mono passes [MarshalAs(UnmanagedType.Struct)] object: 24 bytes by value. */
typedef struct { uint16_t vt, r1, r2, r3; union { int32_t l; int16_t b; int64_t ll; double d; u16 *s; void *p[2]; } u; } VARIANT;

u8 TableLocate(int id, const u16 *wk, VARIANT v, int ref) {
    H *h; char *keys = 0, *vals = 0, *kp1, *vp1, *ks, *vs; int n = 0, ok = 0;
    sqlite3_stmt *st = 0; sqlite3_str *x; (void)ref;
    clr();
    if (!(h = geth(id))) return 0;
    if (h->q || h->st) return fail("Wyszukiwanie niedostępne dla tej tabeli w bieżącym stanie");
    sync(h);
    switch (v.vt) {
    case 2: case 11: vals = malloc(32); sprintf(vals, "%d", v.vt == 11 ? !!v.u.b : v.u.b); break;
    case 3: case 22: vals = malloc(32); sprintf(vals, "%d", v.u.l); break;
    case 20: vals = malloc(32); sprintf(vals, "%lld", (long long)v.u.ll); break;
    case 5: vals = malloc(40); sprintf(vals, "%.17g", v.u.d); break;
    case 8: vals = u8s(v.u.s); break;
    default: return fail("Nieobsługiwany typ wartości klucza (VT %d)", v.vt);
    }
    keys = u8s(wk); x = sqlite3_str_new(0);
    sqlite3_str_appendf(x, "SELECT rowid FROM \"%w\" WHERE ", h->d->p); cond(h, x);
    for (kp1 = strtok_r(keys, ";", &ks); kp1; kp1 = strtok_r(0, ";", &ks), n++)
        sqlite3_str_appendf(x, " AND \"%w\"=?%d", fld(h->d, kp1), n + 3);
    sqlite3_str_appendall(x, " ORDER BY rowid LIMIT 1");
    if (!(st = prepf(hdb(h), sqlite3_str_finish(x))) || !n) { if (!n) fail("Brak pól klucza"); goto out; }
    bindlv(st, h); n = 0;
    for (vp1 = strtok_r(vals, ";", &vs); vp1; vp1 = strtok_r(0, ";", &vs), n++) {
        V x = vparse(vp1); vbind(st, n + 3, &x); vfree(&x);
    }
    if (n != sqlite3_bind_parameter_count(st) - 2) { fail("Liczba wartości klucza nie zgadza się z liczbą pól"); goto out; }
    if (sqlite3_step(st) == SQLITE_ROW) {
        int64_t r = sqlite3_column_int64(st, 0);
        for (int i = 0; i < h->n; i++) if (h->r[i] == r) { h->pos = i; h->eof = 0; ok = 1; }
    }
    if (ok) master(h);
    else fail("Nie znaleziono rekordu w tabeli %s", h->d->n);
out:
    sqlite3_finalize(st); free(keys); free(vals); return ok;
}

u8 TableInsert(int id) {
    H *h; int64_t lv[2];
    clr();
    if (!(h = geth(id)) || h->q) return h ? fail("Zapytanie jest tylko do odczytu") : 0;
    sync(h); clrpend(h); linkv(h->d, lv);
    if (h->d->lk && h->d->lk != 'M') {
        if (!lv[0]) return fail("Brak rekordu nadrzędnego dla tabeli %s", h->d->n);
        V a = {SQLITE_INTEGER, lv[0], 0, 0}; addpend(h, h->d->lc, a);
        if (h->d->lk == 'K') { V b = {SQLITE_INTEGER, lv[1], 0, 0}; addpend(h, "DZIEN", b); }
    }
    if (!strcmp(h->d->p, "KARTAPR")) { kpfill = 0; memset(kp, 0, sizeof kp); }
    h->st = IN; return 1;
}

u8 TableEdit(int id) {
    H *h; clr();
    if (!(h = geth(id)) || h->q) return h ? fail("Zapytanie jest tylko do odczytu") : 0;
    sync(h);
    if (!h->n) return 0; /* no record: fails with no error text */
    if (h->st != ED) { clrpend(h); h->st = ED; }
    return 1;
}

u8 TableCancel(int id) { H *h; clr(); if (!(h = geth(id))) return 0; clrpend(h); h->st = BR; return 1; }

u8 TablePost(int id) {
    H *h; char kb[800]; sqlite3_stmt *st; sqlite3_str *x; int64_t rid;
    clr();
    if (!(h = geth(id)) || h->q) return h ? fail("Zapytanie jest tylko do odczytu") : 0;
    if (!h->st) return 1;
    V *od = pend(h, "Od"), *d0 = pend(h, "Do");
    if (od && d0 && od->t == SQLITE_TEXT && d0->t == SQLITE_TEXT && strcmp(d0->s, od->s) < 0)
        return fail("Data do jest wcześniejsza niż data od");
    if (!strcmp(h->d->p, "KARTAPR") && (h->st == IN ? kpfill : kpcard && kpcard == h->r[h->pos]))
        addpend(h, "DNI", vtext(kptxt(kb)));
    x = sqlite3_str_new(0);
    if (h->st == IN && !h->np) sqlite3_str_appendf(x, "INSERT INTO \"%w\" DEFAULT VALUES", h->d->p);
    else if (h->st == IN) {
        sqlite3_str_appendf(x, "INSERT INTO \"%w\"(", h->d->p);
        for (int i = 0; i < h->np; i++) sqlite3_str_appendf(x, "%s\"%w\"", i ? "," : "", h->pn[i]);
        sqlite3_str_appendall(x, ") VALUES(");
        for (int i = 0; i < h->np; i++) sqlite3_str_appendf(x, "%s?%d", i ? "," : "", i + 1);
        sqlite3_str_appendall(x, ")");
    } else {
        sqlite3_str_appendf(x, "UPDATE \"%w\" SET rowid=rowid", h->d->p);
        for (int i = 0; i < h->np; i++) sqlite3_str_appendf(x, ",\"%w\"=?%d", h->pn[i], i + 1);
        sqlite3_str_appendf(x, " WHERE rowid=?%d", h->np + 1);
    }
    if (!(st = prepf(hdb(h), sqlite3_str_finish(x)))) return 0;
    for (int i = 0; i < h->np; i++) vbind(st, i + 1, &h->pv[i]);
    if (h->st == ED) sqlite3_bind_int64(st, h->np + 1, h->r[h->pos]);
    if (sqlite3_step(st) != SQLITE_DONE) { fail("%s", sqlite3_errmsg(hdb(h))); sqlite3_finalize(st); return 0; }
    sqlite3_finalize(st);
    rid = h->st == IN ? sqlite3_last_insert_rowid(hdb(h)) : h->r[h->pos];
    if (h->st == IN && !strcmp(h->d->p, "KARTAPR")) { kpcard = rid; kpfill = 0; }
    clrpend(h); h->st = BR; dirty(h);
    load(h, rid); master(h);
    return 1;
}

u8 TableDelete(int id) {
    H *h; sqlite3_stmt *st; int pos;
    clr();
    if (!(h = geth(id)) || h->q) return h ? fail("Zapytanie jest tylko do odczytu") : 0;
    sync(h);
    if (h->st || !h->n) return fail("Brak rekordu do usunięcia w tabeli %s", h->d->n);
    if (!(st = prepf(hdb(h), sqlite3_mprintf("DELETE FROM \"%w\" WHERE rowid=?1", h->d->p)))) return 0;
    sqlite3_bind_int64(st, 1, h->r[h->pos]);
    int rc = sqlite3_step(st); sqlite3_finalize(st);
    if (rc != SQLITE_DONE) return fail("%s", sqlite3_errmsg(hdb(h)));
    pos = h->pos; dirty(h); load(h, 0);
    if (h->n) h->pos = pos < h->n ? pos : h->n - 1;
    return 1;
}

int OpenQuery(const u16 *w, int b) {
    char *s, *q; sqlite3_stmt *st; H *h; int rc;
    clr(); s = u8s(w); q = rewrite(s); st = prep(b ? bin : dx, q); free(s); free(q);
    if (!st) return errp ? 0 : fail("Puste zapytanie");
    h = calloc(1, sizeof *h); h->q = 1; h->qdb = !b; h->nc = sqlite3_column_count(st);
    h->cn = calloc(h->nc + 1, sizeof *h->cn);
    for (int i = 0; i < h->nc; i++) h->cn[i] = strdup(sqlite3_column_name(st, i));
    while ((rc = sqlite3_step(st)) == SQLITE_ROW) {
        h->qv = realloc(h->qv, sizeof *h->qv * (h->n + 1) * h->nc);
        for (int i = 0; i < h->nc; i++) h->qv[h->n * h->nc + i] = vcol(st, i);
        h->n++;
    }
    if (rc != SQLITE_DONE) fail("%s", sqlite3_errmsg(b ? bin : dx));
    sqlite3_finalize(st);
    h->eof = !h->n;
    if (errp) { int i = newh(h) - 1; freeh(i); return 0; }
    return newh(h);
}

int QueryClose(int id) {
    clr();
    if (id <= 0 || id > nh || !hs[id - 1] || !hs[id - 1]->q) return 0;
    freeh(id - 1); return 1;
}

u8 GetTableFieldAsString(int id, const u16 *n, u16 *buf) {
    V v; char b[64]; clr();
    int ok = getv(id, n, &v);
    if (v.t == SQLITE_INTEGER) sprintf(b, "%lld", (long long)v.i);
    else if (v.t == SQLITE_FLOAT) sprintf(b, "%.15g", v.d);
    wput(buf, v.t == SQLITE_TEXT ? v.s : v.t == SQLITE_INTEGER || v.t == SQLITE_FLOAT ? b : "");
    vfree(&v); return ok;
}
int GetTableFieldAsInteger(int id, const u16 *n) { V v; clr(); getv(id, n, &v); int r = (int)vint(&v); vfree(&v); return r; }
u8 GetTableFieldAsBoolean(int id, const u16 *n) { V v; clr(); getv(id, n, &v); int r = vint(&v) != 0; vfree(&v); return r; }
double GetTableFieldAsFloat(int id, const u16 *n) { V v; clr(); getv(id, n, &v); double r = vdbl(&v); vfree(&v); return r; }
double GetTableFieldAsDate(int id, const u16 *n) {
    V v; clr(); getv(id, n, &v);
    double r = v.t == SQLITE_TEXT ? txtoa(v.s) : vdbl(&v); vfree(&v); return r;
}

u8 SetTableFieldAsString(int id, const u16 *n, const u16 *val) { char *s = u8s(val); V v = {SQLITE_TEXT, 0, 0, s}; return setv(id, n, v); }
u8 SetTableFieldAsInteger(int id, const u16 *n, int val) { V v = {SQLITE_INTEGER, val, 0, 0}; return setv(id, n, v); }
u8 SetTableFieldAsBoolean(int id, const u16 *n, int val) { V v = {SQLITE_INTEGER, val != 0, 0, 0}; return setv(id, n, v); }
u8 SetTableFieldAsFloat(int id, const u16 *n, double val) { V v = {SQLITE_FLOAT, 0, val, 0}; return setv(id, n, v); }
u8 SetTableFieldAsDate(int id, const u16 *n, double val) {
    char b[40]; V v = {SQLITE_NULL, 0, 0, 0};
    if (val != 0.0) v = vtext(oatxt(val, b));
    return setv(id, n, v);
}

/* Nominal days of the card being written: weekends free, SWIETA holidays, the calendar's norm. */
void GetCalendarForKartaPracy(const u16 *wn, int y, int m) {
    char *n = u8s(wn), d[16]; sqlite3_stmt *st;
    clr(); memset(kp, 0, sizeof kp);
    int64_t norm = 480;
    if ((st = prep(dx, "SELECT Norma FROM KALENDARZ WHERE Nazwa=?1"))) {
        sqlite3_bind_text(st, 1, n, -1, SQLITE_TRANSIENT);
        if (sqlite3_step(st) == SQLITE_ROW) norm = sqlite3_column_int64(st, 0);
        sqlite3_finalize(st);
    }
    free(n);
    if (m < 1 || m > 12) { fail("Nieprawidłowy miesiąc: %d", m); return; }
    int dim = (int)(dfc(m == 12 ? y + 1 : y, m == 12 ? 1 : m + 1, 1) - dfc(y, m, 1));
    for (int i = 1; i <= dim; i++) {
        int wd = (int)((dfc(y, m, i) % 7 + 10) % 7); /* 0 = Monday */
        sprintf(d, "%04d-%02d-%02d", y, m, i);
        clr();
        int hol = (int)scalar(dx, "SELECT count(*) FROM SWIETA WHERE Data=?1", 0, 0, 0, 0, d);
        kp[i][0] = hol ? 1 : wd >= 5 ? 2 : 3; kp[i][1] = kp[i][0] == 3 ? (int)norm : 0;
    }
    kpfill = 1;
}

/* Loads the current employee's card for the month; p is not used. */
void GetKartaPracy(int y, int m, void *p) {
    sqlite3_stmt *st; (void)p;
    clr(); memset(kp, 0, sizeof kp); kpcard = 0;
    if (!(st = prep(dx, "SELECT X_I, DNI FROM KARTAPR WHERE X_IPracownik=?1 AND ROK=?2 AND MIESIAC=?3"))) return;
    sqlite3_bind_int64(st, 1, cur); sqlite3_bind_int(st, 2, y); sqlite3_bind_int(st, 3, m);
    if (sqlite3_step(st) == SQLITE_ROW) { kpcard = sqlite3_column_int64(st, 0); kpparse((const char *)sqlite3_column_text(st, 1)); }
    else fail("Brak karty pracy za %04d-%02d", y, m);
    sqlite3_finalize(st);
}

/* What: 1 = day kind, 3 = minutes. The day becomes the card's current day. */
void SetKPDay(int mode, int day, int what, int val) {
    clr();
    if (mode || day < 1 || day > 31 || (what != 1 && what != 3)) { fail("Nieprawidłowe parametry dnia karty pracy"); return; }
    kp[day][what == 3] = val; kpday = day;
}
int GetKPDay(int mode, int day, int what) {
    clr();
    if (mode || day < 1 || day > 31 || (what != 1 && what != 3)) return fail("Nieprawidłowe parametry dnia karty pracy");
    kpday = day; return kp[day][what == 3];
}

u8 GetZatrIndParams(const u16 *wn) {
    char *n = u8s(wn); clr();
    int r = scalar(dx, "SELECT Wartosc FROM PARAMETRY WHERE Nazwa=?1", 0, 0, 0, 0, n) != 0;
    free(n); return r;
}

/*
 * Stand-in for the ERP's ODBC driver and server behind the data source magfakt: they can't be had
 * here. An ANSI ODBC 3 driver for unixODBC that opens no network connection. Connecting checks
 * UID and PWD against the DSN's own; {call stany_zalverix@teltelin(?)} returns the lines of the
 * stock file that the DSN's Stock key names whose base is the bound parameter:
 * KTM (string), quantity, value, average price (doubles), name (string).
 * Stock file: tab-separated lines of base, KTM, quantity, value, average price, name.
 */
#define _GNU_SOURCE
#include <locale.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sql.h>
#include <sqlext.h>
#include <odbcinst.h>

#define CALL "{call stany_zalverix@teltelin(?)}"
#define COLS 5
/* The length of an ODBC string argument that may be SQL_NTS. */
#define LEN(s, n) ((n) == SQL_NTS ? (int)strlen((char *)(s)) : (int)(n))

typedef struct { char state[6]; char msg[512]; } diag;
typedef struct { diag d; } env;
typedef struct { diag d; char stock[1024]; } dbc;
typedef struct {
    diag d;
    dbc *con;
    SQLSMALLINT ptype;
    SQLPOINTER pval;
    SQLLEN *plen;
    char *(*rows)[COLS];
    long nrows, row;
    int gd_col;
    SQLLEN gd_off;
} stmt;

/* Keeps one diagnostic record on the handle for SQLGetDiagRec and returns rc. */
static SQLRETURN report(SQLRETURN rc, void *h, const char *state, const char *fmt, ...)
{
    diag *d = h;
    va_list ap;
    va_start(ap, fmt);
    strcpy(d->state, state);
    strcpy(d->msg, "[magfakt]");
    vsnprintf(d->msg + 9, sizeof d->msg - 9, fmt, ap);
    va_end(ap);
    return rc;
}

static void clear(void *h)
{
    ((diag *)h)->state[0] = 0;
}

static void free_rows(stmt *s)
{
    for (long i = 0; i < s->nrows; i++)
        for (int c = 0; c < COLS; c++)
            free(s->rows[i][c]);
    free(s->rows);
    s->rows = NULL;
    s->nrows = s->row = 0;
}

/* UTF-16 (SQLWCHAR) to UTF-8, n units; out holds 3 bytes a unit and a 0. */
static void to_utf8(const SQLWCHAR *w, long n, char *out)
{
    for (long i = 0; i < n && w[i]; i++) {
        unsigned c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *out++ = c;
        else if (c < 0x800) { *out++ = 0xC0 | c >> 6; *out++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *out++ = 0xE0 | c >> 12; *out++ = 0x80 | (c >> 6 & 0x3F); *out++ = 0x80 | (c & 0x3F); }
        else { *out++ = 0xF0 | c >> 18; *out++ = 0x80 | (c >> 12 & 0x3F); *out++ = 0x80 | (c >> 6 & 0x3F); *out++ = 0x80 | (c & 0x3F); }
    }
    *out = 0;
}

/* UTF-8 to UTF-16; returns the number of units written, out holds one a byte. */
static long to_utf16(const unsigned char *s, SQLWCHAR *out)
{
    long n = 0;
    while (*s) {
        unsigned c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more) c &= 0x3F >> more;
        while (more-- && (*s & 0xC0) == 0x80) c = c << 6 | (*s++ & 0x3F);
        if (c >= 0x10000) { out[n++] = 0xD800 + ((c - 0x10000) >> 10); c = 0xDC00 + (c & 0x3FF); }
        out[n++] = c;
    }
    return n;
}

SQLRETURN SQL_API SQLAllocHandle(SQLSMALLINT type, SQLHANDLE in, SQLHANDLE *out)
{
    size_t size = type == SQL_HANDLE_ENV ? sizeof(env) : type == SQL_HANDLE_DBC ? sizeof(dbc) : sizeof(stmt);
    *out = calloc(1, size);
    if (type == SQL_HANDLE_STMT) ((stmt *)*out)->con = in;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeHandle(SQLSMALLINT type, SQLHANDLE h)
{
    if (type == SQL_HANDLE_STMT) free_rows(h);
    free(h);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetEnvAttr(SQLHENV h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER len)
{
    return SQL_SUCCESS; /* the ODBC version: this driver speaks ODBC 3 */
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC h, SQLHWND hwnd, SQLCHAR *in, SQLSMALLINT inlen, SQLCHAR *out,
                                   SQLSMALLINT outmax, SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
    dbc *con = h;
    char str[2048], dsn[256] = "", uid[256] = "", pwd[256] = "", want_uid[256], want_pwd[256];
    snprintf(str, sizeof str, "%.*s", LEN(in, inlen), (char *)in);
    clear(con);
    for (char *save, *kv = strtok_r(str, ";", &save); kv; kv = strtok_r(NULL, ";", &save)) {
        char *eq = strchr(kv, '=');
        if (!eq) continue;
        *eq++ = 0;
        if (!strcasecmp(kv, "DSN")) snprintf(dsn, sizeof dsn, "%s", eq);
        else if (!strcasecmp(kv, "UID")) snprintf(uid, sizeof uid, "%s", eq);
        else if (!strcasecmp(kv, "PWD")) snprintf(pwd, sizeof pwd, "%s", eq);
    }
    SQLGetPrivateProfileString(dsn, "UID", "", want_uid, sizeof want_uid, "odbc.ini");
    SQLGetPrivateProfileString(dsn, "PWD", "", want_pwd, sizeof want_pwd, "odbc.ini");
    SQLGetPrivateProfileString(dsn, "Stock", "", con->stock, sizeof con->stock, "odbc.ini");
    if (strcmp(uid, want_uid) || strcmp(pwd, want_pwd))
        return report(SQL_ERROR, con, "28000", "Login failed for user '%s'", uid);
    if (out) {
        snprintf((char *)out, outmax, "%.*s", LEN(in, inlen), (char *)in);
        if (outlen) *outlen = strlen((char *)out);
    }
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLDisconnect(SQLHDBC h)
{
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetConnectAttr(SQLHDBC h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER len)
{
    return SQL_SUCCESS; /* the login timeout: no server to wait for */
}

SQLRETURN SQL_API SQLGetInfo(SQLHDBC h, SQLUSMALLINT type, SQLPOINTER out, SQLSMALLINT max, SQLSMALLINT *len)
{
    clear(h);
    if (type != SQL_DRIVER_ODBC_VER) return report(SQL_ERROR, h, "HY096", "information type %d not supported", type);
    if (out) snprintf(out, max, "03.00");
    if (len) *len = 5;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLSetStmtAttr(SQLHSTMT h, SQLINTEGER attr, SQLPOINTER val, SQLINTEGER len)
{
    return SQL_SUCCESS; /* the query timeout: the stock file is read at once */
}

SQLRETURN SQL_API SQLBindParameter(SQLHSTMT h, SQLUSMALLINT num, SQLSMALLINT io, SQLSMALLINT ctype,
                                   SQLSMALLINT sqltype, SQLULEN size, SQLSMALLINT digits, SQLPOINTER val,
                                   SQLLEN max, SQLLEN *len)
{
    stmt *s = h;
    clear(s);
    if (num != 1) return report(SQL_ERROR, s, "07009", "no parameter %d: the call has one", num);
    if (ctype != SQL_C_CHAR && ctype != SQL_C_WCHAR)
        return report(SQL_ERROR, s, "HY003", "the base name must be bound as a string");
    s->ptype = ctype;
    s->pval = val;
    s->plen = len;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT h, SQLCHAR *text, SQLINTEGER textlen)
{
    stmt *s = h;
    char sql[1024], base[1024] = "";
    snprintf(sql, sizeof sql, "%.*s", LEN(text, textlen), (char *)text);
    clear(s);
    free_rows(s);
    if (strcasecmp(sql, CALL)) return report(SQL_ERROR, s, "42000", "statement not supported: %s", sql);
    if (!s->pval) return report(SQL_ERROR, s, "07002", "no value bound for the base name");
    if (!s->plen || *s->plen != SQL_NULL_DATA) {
        long n = s->plen && *s->plen != SQL_NTS ? *s->plen : -1;
        if (s->ptype == SQL_C_WCHAR)
            to_utf8(s->pval, n < 0 || n / 2 > 299 ? 299 : n / 2, base);
        else
            snprintf(base, 300, "%.*s", n < 0 ? 299 : (int)n, (char *)s->pval);
    }
    FILE *f = fopen(s->con->stock, "r");
    if (!f) return report(SQL_ERROR, s, "HY000", "cannot read the stock file '%s'", s->con->stock);
    char *line = NULL;
    size_t cap = 0;
    while (getline(&line, &cap, f) > 0) {
        char *field[COLS + 1], *save;
        int n = 0;
        line[strcspn(line, "\r\n")] = 0;
        for (char *p = strtok_r(line, "\t", &save); p && n <= COLS; p = strtok_r(NULL, "\t", &save))
            field[n++] = p;
        if (n <= COLS || strcmp(field[0], base)) continue;
        s->rows = realloc(s->rows, (s->nrows + 1) * sizeof *s->rows);
        for (int c = 0; c < COLS; c++)
            s->rows[s->nrows][c] = strdup(field[c + 1]);
        s->nrows++;
    }
    free(line);
    fclose(f);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLNumResultCols(SQLHSTMT h, SQLSMALLINT *count)
{
    *count = COLS;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLRowCount(SQLHSTMT h, SQLLEN *count)
{
    *count = -1;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLMoreResults(SQLHSTMT h)
{
    return SQL_NO_DATA;
}

SQLRETURN SQL_API SQLFetch(SQLHSTMT h)
{
    stmt *s = h;
    clear(s);
    s->gd_col = 0;
    if (s->row >= s->nrows) return SQL_NO_DATA;
    s->row++;
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetData(SQLHSTMT h, SQLUSMALLINT col, SQLSMALLINT ctype, SQLPOINTER out, SQLLEN max,
                             SQLLEN *len)
{
    stmt *s = h;
    clear(s);
    if (s->row < 1 || s->row > s->nrows) return report(SQL_ERROR, s, "24000", "no row fetched");
    if (col < 1 || col > COLS) return report(SQL_ERROR, s, "07009", "no column %d", col);
    const char *value = s->rows[s->row - 1][col - 1];
    if (ctype == SQL_C_DOUBLE) {
        static locale_t c_locale;
        char *end;
        if (!c_locale) c_locale = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
        double d = strtod_l(value, &end, c_locale);
        if (!*value || *end) return report(SQL_ERROR, s, "22018", "not a number: '%s'", value);
        *(double *)out = d;
        if (len) *len = sizeof d;
        return SQL_SUCCESS;
    }
    if (ctype != SQL_C_CHAR && ctype != SQL_C_WCHAR)
        return report(SQL_ERROR, s, "HY003", "column values are read as strings or doubles");
    /* A string comes in parts over successive calls for the same column. */
    if (s->gd_col != col) s->gd_col = col, s->gd_off = 0;
    int unit = ctype == SQL_C_WCHAR ? sizeof(SQLWCHAR) : 1;
    SQLWCHAR *wide = NULL;
    const char *bytes = value;
    SQLLEN total = strlen(value);
    if (unit > 1) {
        wide = malloc((total + 1) * sizeof(SQLWCHAR));
        total = to_utf16((const unsigned char *)value, wide) * unit;
        bytes = (const char *)wide;
    }
    SQLLEN left = total - s->gd_off, fits = max < unit ? 0 : (max / unit - 1) * unit;
    if (left <= 0 && s->gd_off > 0) { free(wide); return SQL_NO_DATA; }
    SQLLEN n = left < fits ? left : fits;
    if (max >= unit) {
        memcpy(out, bytes + s->gd_off, n);
        memset((char *)out + n, 0, unit);
    }
    if (len) *len = left;
    s->gd_off += n;
    free(wide);
    if (n < left) return report(SQL_SUCCESS_WITH_INFO, s, "01004", "String data, right truncated");
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLFreeStmt(SQLHSTMT h, SQLUSMALLINT option)
{
    stmt *s = h;
    if (option == SQL_CLOSE) free_rows(s);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetDiagRec(SQLSMALLINT type, SQLHANDLE h, SQLSMALLINT rec, SQLCHAR *state, SQLINTEGER *native,
                                SQLCHAR *msg, SQLSMALLINT max, SQLSMALLINT *len)
{
    diag *d = h;
    if (rec != 1 || !d->state[0]) return SQL_NO_DATA;
    if (state) strcpy((char *)state, d->state);
    if (native) *native = 0;
    if (msg && max > 0) snprintf((char *)msg, max, "%s", d->msg);
    if (len) *len = strlen(d->msg);
    return SQL_SUCCESS;
}

SQLRETURN SQL_API SQLGetDiagField(SQLSMALLINT type, SQLHANDLE h, SQLSMALLINT rec, SQLSMALLINT id, SQLPOINTER out,
                                  SQLSMALLINT max, SQLSMALLINT *len)
{
    /* unixODBC reads a driver's errors only where this exists beside SQLGetDiagRec. */
    if (rec != 0 || id != SQL_DIAG_NUMBER) return SQL_ERROR;
    *(SQLINTEGER *)out = ((diag *)h)->state[0] ? 1 : 0;
    return SQL_SUCCESS;
}

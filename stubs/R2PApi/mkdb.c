/* Stand-in helper for the payroll library's seed: mkdb DB SQL... creates DB afresh from SQL files. */
#include <sqlite3.h>
#include <stdio.h>
#include <stdlib.h>

int main(int c, char **v) {
    sqlite3 *db; char *e = 0;
    if (c < 3) { fprintf(stderr, "usage: mkdb DB SQL...\n"); return 2; }
    remove(v[1]);
    if (sqlite3_open(v[1], &db) != SQLITE_OK) { fprintf(stderr, "%s: %s\n", v[1], sqlite3_errmsg(db)); return 1; }
    for (int i = 2; i < c; i++) {
        FILE *f = fopen(v[i], "rb"); long n; char *s;
        if (!f) { perror(v[i]); return 1; }
        fseek(f, 0, SEEK_END); n = ftell(f); rewind(f);
        s = malloc(n + 1); s[fread(s, 1, n, f)] = 0; fclose(f);
        if (sqlite3_exec(db, s, 0, 0, &e) != SQLITE_OK) { fprintf(stderr, "%s: %s\n", v[i], e); return 1; }
        free(s);
    }
    return sqlite3_close(db) != SQLITE_OK;
}

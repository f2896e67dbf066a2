/* Stand-in for the three Windows kernel32 profile functions that src/IniFile.cs calls, since Linux has
   no kernel32. It does their work on the INI file at the path handed in. .NET marshals IniFile's strings
   as UTF-8 here, so every size and count is in UTF-8 bytes. Built by kernel32.targets. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { const char *p; size_t n; } span;

/* One line of the file: kind 1 is a [section] header, 2 a key=value line, 0 anything else. */
typedef struct { const char *start, *stop; int kind; span name, value; } line;

static span trim(const char *p, size_t n)
{
    while (n && isspace((unsigned char)*p)) p++, n--;
    while (n && isspace((unsigned char)p[n - 1])) n--;
    return (span){ p, n };
}

static int same(span a, const char *b)
{
    span t = trim(b, strlen(b));
    return a.n == t.n && strncasecmp(a.p, t.p, a.n) == 0;
}

/* The whole file, null-terminated; an empty text when it can't be read. */
static char *load(const char *file, size_t *len)
{
    FILE *f = fopen(file, "rb");
    long size = 0;
    if (f && fseek(f, 0, SEEK_END) == 0) size = ftell(f);
    char *text = malloc(size > 0 ? size + 1 : 1);
    *len = 0;
    if (f) {
        rewind(f);
        *len = fread(text, 1, size > 0 ? size : 0, f);
        fclose(f);
    }
    text[*len] = 0;
    return text;
}

/* Reads the line at *pos, stopping before its \r\n or \n, and moves *pos to the next line. */
static int next_line(const char **pos, const char *end, line *l)
{
    if (*pos >= end) return 0;
    const char *nl = memchr(*pos, '\n', end - *pos);
    l->start = *pos;
    l->stop = nl ? nl : end;
    *pos = nl ? nl + 1 : end;
    if (l->stop > l->start && l->stop[-1] == '\r') l->stop--;
    span t = trim(l->start, l->stop - l->start);
    const char *mark = t.n ? memchr(t.p, t.p[0] == '[' ? ']' : '=', t.n) : NULL;
    l->kind = !mark ? 0 : t.p[0] == '[' ? 1 : 2;
    if (l->kind == 1) l->name = trim(t.p + 1, mark - t.p - 1);
    if (l->kind == 2) {
        l->name = trim(t.p, mark - t.p);
        l->value = trim(mark + 1, t.p + t.n - mark - 1);
    }
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size,
                            const char *file)
{
    size_t len;
    char *text = load(file, &len);
    const char *pos = text;
    span value = { def, strlen(def) };
    line l;
    int in = 0;
    while (next_line(&pos, text + len, &l)) {
        if (l.kind == 1) in = same(l.name, section);
        else if (in && l.kind == 2 && same(l.name, key)) { value = l.value; break; }
    }
    if (value.n > (size_t)size - 1) value.n = size - 1;
    memcpy(buf, value.p, value.n);
    buf[value.n] = 0;
    free(text);
    return (int)value.n;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *value, const char *file)
{
    size_t len;
    char *text = load(file, &len);
    const char *end = text + len, *pos = text, *start = end, *stop = end;
    line l;
    int in = 0, found_section = 0, found_key = 0;
    while (!found_key && next_line(&pos, end, &l)) {
        if (l.kind == 1) in = same(l.name, section);
        if (!in) continue;
        found_section = 1;
        if (l.kind == 2 && same(l.name, key)) { start = l.start; stop = l.stop; found_key = 1; }
        else if (trim(l.start, l.stop - l.start).n) start = stop = pos;
    }
    FILE *f = fopen(file, "wb");
    if (!f) { free(text); return 0; }
    fwrite(text, 1, start - text, f);
    if (!found_key && start > text && start[-1] != '\n') fputs("\n", f);
    if (!found_section) fprintf(f, "[%s]\n", section);
    fprintf(f, found_key ? "%s=%s" : "%s=%s\n", key, value);
    fwrite(stop, 1, end - stop, f);
    int ok = fclose(f) == 0;
    free(text);
    return ok;
}

uint32_t GetPrivateProfileSection(const char *section, char *buf, uint32_t size, const char *file)
{
    size_t len, n = 0;
    char *text = load(file, &len);
    char *out = malloc(len + 2);
    const char *pos = text;
    line l;
    int in = 0;
    while (next_line(&pos, text + len, &l)) {
        if (l.kind == 1) in = same(l.name, section);
        else if (in && l.kind == 2)
            n += sprintf(out + n, "%.*s=%.*s", (int)l.name.n, l.name.p, (int)l.value.n, l.value.p) + 1;
    }
    out[n] = 0;
    if (n + 1 > size) { /* too small: the lines are cut to fit, and two nulls end them */
        n = size - 2;
        out[n] = out[n + 1] = 0;
        memcpy(buf, out, size);
    }
    else memcpy(buf, out, n + 1);
    free(out);
    free(text);
    return (uint32_t)n;
}

/*
 * Stand-in for Windows' kernel32 profile functions GetPrivateProfileString and
 * WritePrivateProfileString, so that IniConfiguration's DllImport("kernel32") finds them where
 * Windows is not. The program's csproj builds it into libkernel32.so beside the exe. It does only
 * what the program calls: read one key with a default, and write one key's value.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

/* Where a key stands in the file's text, or where it would be added. */
struct spot
{
    long section;  /* start of the section's header line, -1 when the section is missing */
    long end;      /* end of the section's last non-blank line, before its line break */
    long value;    /* just after the key's '=', -1 when the key is missing */
    long valueEnd; /* end of the key's line, before its blanks and line break */
};

/* The program builds paths with backslashes. */
static char *unixPath(const char *fileName)
{
    char *path = strdup(fileName), *c;
    for (c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return path;
}

/* The whole file as text; a missing file reads as empty. */
static char *load(const char *path, long *length)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long size;
    *length = 0;
    if (!f)
        return calloc(1, 1);
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    rewind(f);
    text = malloc(size + 1);
    *length = fread(text, 1, size, f);
    text[*length] = '\0';
    fclose(f);
    return text;
}

static long skipBlanks(const char *text, long from, long to)
{
    while (from < to && isspace((unsigned char)text[from]))
        from++;
    return from;
}

static long dropBlanks(const char *text, long from, long to)
{
    while (to > from && isspace((unsigned char)text[to - 1]))
        to--;
    return to;
}

/* Names match whatever their letter case, without the blanks around them. */
static int sameName(const char *text, long from, long to, const char *name)
{
    from = skipBlanks(text, from, to);
    to = dropBlanks(text, from, to);
    return (long)strlen(name) == to - from && strncasecmp(text + from, name, to - from) == 0;
}

static struct spot find(const char *text, long length, const char *section, const char *key)
{
    struct spot s = { -1, length, -1, -1 };
    long start, stop, first, last;
    const char *mark;
    int inside = 0;
    for (start = 0; start < length && s.value < 0; start = stop + 1)
    {
        for (stop = start; stop < length && text[stop] != '\n'; stop++)
            ;
        first = skipBlanks(text, start, stop);
        last = dropBlanks(text, first, stop);
        if (first == last)
            continue;
        if (text[first] == '[')
        {
            mark = memchr(text + first, ']', last - first);
            inside = s.section < 0 && mark && sameName(text, first + 1, mark - text, section);
            if (inside)
                s.section = start;
        }
        else if (inside && (mark = memchr(text + first, '=', last - first)) && sameName(text, first, mark - text, key))
        {
            s.value = mark - text + 1;
            s.valueEnd = last;
        }
        if (inside)
            s.end = last;
    }
    return s;
}

/* Copies the key's value, or the default, into buffer and returns how many characters it copied. */
unsigned int GetPrivateProfileString(const char *appName, const char *keyName, const char *defaultValue,
                                     char *buffer, unsigned int bufferSize, const char *fileName)
{
    char *path = unixPath(fileName);
    long length, count = strlen(defaultValue);
    char *text = load(path, &length);
    struct spot s = find(text, length, appName, keyName);
    const char *value = defaultValue;
    if (s.value >= 0)
    {
        value = text + skipBlanks(text, s.value, s.valueEnd);
        count = text + s.valueEnd - value;
    }
    if (count > (long)bufferSize - 1)
        count = bufferSize - 1;
    memcpy(buffer, value, count);
    buffer[count] = '\0';
    free(text);
    free(path);
    return count;
}

/* Sets the key's value, adding the key or its section where missing; 0 when the file can't be written. */
unsigned int WritePrivateProfileString(const char *appName, const char *keyName, const char *newString,
                                       const char *fileName)
{
    char *path = unixPath(fileName);
    long length, cut;
    char *text = load(path, &length);
    struct spot s = find(text, length, appName, keyName);
    const char *newLine = strstr(text, "\r\n") ? "\r\n" : "\n";
    FILE *f = fopen(path, "wb");
    unsigned int written = 0;
    while (isspace((unsigned char)*newString))
        newString++;
    if (f)
    {
        if (s.value >= 0)
        {
            fwrite(text, 1, s.value, f);
            fputs(newString, f);
            cut = s.valueEnd;
        }
        else if (s.section >= 0)
        {
            fwrite(text, 1, s.end, f);
            fprintf(f, "%s%s=%s", newLine, keyName, newString);
            cut = s.end;
        }
        else
        {
            fwrite(text, 1, length, f);
            if (length > 0 && text[length - 1] != '\n')
                fputs(newLine, f);
            fprintf(f, "[%s]%s%s=%s%s", appName, newLine, keyName, newString, newLine);
            cut = length;
        }
        fwrite(text + cut, 1, length - cut, f);
        written = fclose(f) == 0;
    }
    free(text);
    free(path);
    return written;
}

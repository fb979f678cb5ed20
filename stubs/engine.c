/*
 * Stand-in for the input method's native engine library that src/AtokPhDll.cs imports. The real
 * library belongs to the host and can't be had here. This one exports every function declared
 * there, reads its history from history.txt and keeps its settings in settings.txt, both in the
 * current folder, and posts no update messages.
 *
 * history.txt: UTF-8, one record a line, fields separated by tabs: time (Unix seconds, UTC), kind,
 * comment, text before, target, text after, application path, then zero or more candidates.
 * A line of two fields, kind and text, is the explanation of that kind.
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifdef _WIN32
#include <objbase.h>
#define API __declspec(dllexport)
#define ALLOC_STRING CoTaskMemAlloc
#else
#define API
#define ALLOC_STRING malloc
#endif

#define HISTORY_FILE "history.txt"
#define SETTINGS_FILE "settings.txt"
#define UPDATE_MESSAGE 0x8001 /* WM_APP + 1 */
#define MAX_FIELDS 64

/* Field indexes of a record line; the candidates follow the last one. */
enum { F_TIME, F_KIND, F_COMMENT, F_BEFORE, F_TARGET, F_AFTER, F_APP, F_CANDIDATES };

/* A list of strings: the fields of a record, or its candidates. */
typedef struct { int size; char **items; } List;
typedef struct { int size; List **records; } History;

/* The window's position or size: none until set. */
typedef struct { bool set; int a, b; } Pair;

typedef struct {
    int enabled, notification;
    Pair position, size;
    long long cleared;
} Settings;

static void *window_handle;

static List *list_new(char **aItems, int aSize)
{
    List *list = malloc(sizeof *list);
    list->size = aSize;
    list->items = malloc(aSize * sizeof *list->items);
    for (int i = 0; i < aSize; ++i) {
        list->items[i] = strdup(aItems[i]);
    }
    return list;
}

static void list_free(List *aList)
{
    if (!aList) {
        return;
    }
    for (int i = 0; i < aList->size; ++i) {
        free(aList->items[i]);
    }
    free(aList->items);
    free(aList);
}

/* UTF-8 to UTF-16, allocated as the marshaller expects, since it frees the returned string. */
static uint16_t *utf16(const char *aText)
{
    const unsigned char *p = (const unsigned char *)aText;
    /* A sequence of n bytes never gives more than n units. */
    uint16_t *out = ALLOC_STRING((strlen(aText) + 1) * sizeof *out);
    size_t n = 0;
    while (*p) {
        uint32_t c;
        int extra;
        if (*p < 0x80) { c = *p++; extra = 0; }
        else if (*p >= 0xF0) { c = *p++ & 0x07; extra = 3; }
        else if (*p >= 0xE0) { c = *p++ & 0x0F; extra = 2; }
        else { c = *p++ & 0x1F; extra = 1; }
        while (extra-- > 0 && (*p & 0xC0) == 0x80) {
            c = (c << 6) | (*p++ & 0x3F);
        }
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 | (c >> 10));
            out[n++] = (uint16_t)(0xDC00 | (c & 0x3FF));
        } else {
            out[n++] = (uint16_t)c;
        }
    }
    out[n] = 0;
    return out;
}

/* Hands each line of history.txt, split at its tabs, to aLine. No file reads as no lines. */
static void read_history(void (*aLine)(char **aFields, int aSize, void *aContext), void *aContext)
{
    static char line[65536];
    FILE *file = fopen(HISTORY_FILE, "rb");
    if (!file) {
        return;
    }
    while (fgets(line, sizeof line, file)) {
        char *fields[MAX_FIELDS];
        int size = 0;
        line[strcspn(line, "\r\n")] = '\0';
        for (char *p = line; p && size < MAX_FIELDS; ) {
            fields[size++] = p;
            if ((p = strchr(p, '\t'))) {
                *p++ = '\0';
            }
        }
        aLine(fields, size, aContext);
    }
    fclose(file);
}

static void add_record(char **aFields, int aSize, void *aContext)
{
    History *history = aContext;
    if (aSize < F_CANDIDATES) {
        return;
    }
    history->records = realloc(history->records, (history->size + 1) * sizeof *history->records);
    history->records[history->size++] = list_new(aFields, aSize);
}

typedef struct { int kind; uint16_t *text; } Explanation;

static void find_explanation(char **aFields, int aSize, void *aContext)
{
    Explanation *explanation = aContext;
    if (aSize == 2 && !explanation->text && atoi(aFields[0]) == explanation->kind) {
        explanation->text = utf16(aFields[1]);
    }
}

/* Settings are read on each call and written on each change, so they last between starts. */
static Settings load_settings(void)
{
    Settings s = { .enabled = 1, .notification = 1 };
    char key[32];
    FILE *file = fopen(SETTINGS_FILE, "r");
    if (!file) {
        return s;
    }
    while (fscanf(file, "%31s", key) == 1) {
        if (!strcmp(key, "enabled")) fscanf(file, "%d", &s.enabled);
        else if (!strcmp(key, "notification")) fscanf(file, "%d", &s.notification);
        else if (!strcmp(key, "cleared")) fscanf(file, "%lld", &s.cleared);
        else if (!strcmp(key, "position")) s.position.set = fscanf(file, "%d %d", &s.position.a, &s.position.b) == 2;
        else if (!strcmp(key, "size")) s.size.set = fscanf(file, "%d %d", &s.size.a, &s.size.b) == 2;
    }
    fclose(file);
    return s;
}

static void save_settings(const Settings *aSettings)
{
    FILE *file = fopen(SETTINGS_FILE, "w");
    if (!file) {
        return;
    }
    fprintf(file, "enabled %d\nnotification %d\ncleared %lld\n",
            aSettings->enabled, aSettings->notification, aSettings->cleared);
    if (aSettings->position.set) fprintf(file, "position %d %d\n", aSettings->position.a, aSettings->position.b);
    if (aSettings->size.set) fprintf(file, "size %d %d\n", aSettings->size.a, aSettings->size.b);
    fclose(file);
}

/* The engine keeps no state of its own: its settings live in settings.txt. */
API void *PH_CreateEngine(void) { return calloc(1, 1); }
API void PH_DestroyEngine(void *aHandle) { free(aHandle); }

API bool PH_GetEnabledSetting(void *aHandle) { return load_settings().enabled != 0; }

API void PH_SetEnabledSetting(void *aHandle, int aEnabledSetting)
{
    Settings s = load_settings();
    s.enabled = aEnabledSetting != 0;
    save_settings(&s);
}

API void *PH_UpdateAndGetHistoryData(void *aHandle)
{
    History *history = calloc(1, sizeof *history);
    read_history(add_record, history);
    return history;
}

API void PH_ClearConfirmationFlag(void *aHandle)
{
    Settings s = load_settings();
    s.cleared = (long long)time(NULL);
    save_settings(&s);
}

API void *PH_ReleaseHistoryData(void *aHandle)
{
    History *history = aHandle;
    for (int i = 0; i < history->size; ++i) {
        list_free(history->records[i]);
    }
    free(history->records);
    free(history);
    return NULL;
}

API int PH_GetRecordSize(void *aHandle) { return ((History *)aHandle)->size; }

/* A copy, so that the record outlives the history data it came from. */
API void *PH_GetRecord(void *aHandle, int aIndex)
{
    History *history = aHandle;
    if (aIndex < 0 || history->size <= aIndex) {
        return NULL;
    }
    return list_new(history->records[aIndex]->items, history->records[aIndex]->size);
}

API void PH_ReleaseRecord(void *aHandle) { list_free(aHandle); }

static const char *field(void *aRecord, int aField) { return ((List *)aRecord)->items[aField]; }

API uint16_t *PH_GetRecordComment(void *aHandle) { return utf16(field(aHandle, F_COMMENT)); }
API int PH_GetRecordHistoryKind(void *aHandle) { return atoi(field(aHandle, F_KIND)); }
API uint16_t *PH_GetRecordTarget(void *aHandle) { return utf16(field(aHandle, F_TARGET)); }

API uint16_t *PH_GetRecordNeighbor(void *aHandle, int aPosition)
{
    if (aPosition == -1) return utf16(field(aHandle, F_BEFORE));
    if (aPosition == 1) return utf16(field(aHandle, F_AFTER));
    return NULL;
}

API void *PH_GetRecordCollections(void *aHandle)
{
    List *record = aHandle;
    if (record->size <= F_CANDIDATES) {
        return NULL;
    }
    return list_new(record->items + F_CANDIDATES, record->size - F_CANDIDATES);
}

API void PH_ReleaseRecordCollections(void *aHandle) { list_free(aHandle); }
API int PH_GetRecordCollectionsSize(void *aHandle) { return ((List *)aHandle)->size; }

API uint16_t *PH_GetRecordCollection(void *aHandle, int aIndex)
{
    List *list = aHandle;
    return (aIndex < 0 || list->size <= aIndex) ? NULL : utf16(list->items[aIndex]);
}

API uint16_t *PH_GetRecordApplicationInfo(void *aHandle) { return utf16(field(aHandle, F_APP)); }
API long long PH_GetRecordTime(void *aHandle) { return strtoll(field(aHandle, F_TIME), NULL, 10); }

API bool PH_GetRecordConfirmationFlag(void *aHandle)
{
    return PH_GetRecordTime(aHandle) > load_settings().cleared;
}

API uint16_t *PH_GetExplanation(int aHistoryKind)
{
    Explanation explanation = { aHistoryKind, NULL };
    read_history(find_explanation, &explanation);
    return explanation.text;
}

API bool PH_NotificationIsEnabled(void) { return load_settings().notification != 0; }

API void PH_SetNotiycationEnabled(int aEnabled)
{
    Settings s = load_settings();
    s.notification = aEnabled != 0;
    save_settings(&s);
}

/* The getters leave their arguments as they are until a value has been set. */
static bool get_pair(Pair aPair, int *aA, int *aB)
{
    if (aPair.set) {
        *aA = aPair.a;
        *aB = aPair.b;
    }
    return aPair.set;
}

API bool PH_GetProofWindowPosition(int *aX, int *aY) { return get_pair(load_settings().position, aX, aY); }
API bool PH_GetProofWindowSize(int *aWidth, int *aHeight) { return get_pair(load_settings().size, aWidth, aHeight); }

API void PH_SetProofWindowPosition(int aX, int aY)
{
    Settings s = load_settings();
    s.position = (Pair){ true, aX, aY };
    save_settings(&s);
}

API void PH_SetProofWindowSize(int aWidth, int aHeight)
{
    Settings s = load_settings();
    s.size = (Pair){ true, aWidth, aHeight };
    save_settings(&s);
}

API unsigned int PH_GetProofWindowUpdateMessage(void) { return UPDATE_MESSAGE; }
API void PH_SetProofWindowHandle(void *aWnd) { window_handle = aWnd; }
API void PH_RemoveProofWindowHandle(void) { window_handle = NULL; }

/*
 * Stand-in for the monitoring agent's tray DLL, PelneVanSysTrayDll.dll. Built twice from this one
 * file: as libPelneVanSysTrayDll.so, which Mono's DllImport binds to, and with mingw-w64 as the
 * Windows DLL PelneVanSysTrayDll.dll that DemoForm.GetDllMachineType reads as a PE file.
 *
 * The agent's messages come from the file named by the environment variable PELNEVAN_INBOX (unset:
 * no messages). A thread follows it as lines are appended; each line
 *     <window type> <timeout seconds> <html>
 * reaches the registered callback with Request 1, that window-type byte (DemoForm.WinTypeFlags),
 * the timeout, WindowHandle 0 and the HTML's UTF-8 bytes. A line that doesn't parse is skipped.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define sleep_ms(ms) Sleep(ms)
#else
#include <pthread.h>
#include <unistd.h>
#define EXPORT
#define sleep_ms(ms) usleep((ms) * 1000)
#endif

#define STUB_MAJOR 1
#define STUB_MINOR 0
#define STUB_REVISION 0
#define STUB_BUILD 1
#define STUB_HASH 0x5106u

typedef uint8_t (*MessageFunc)(uint8_t request, uint8_t windowType, uint32_t windowTimeout,
                               uint32_t windowHandle, const char *content, uint32_t contentSize);

static MessageFunc callback;
/* Each registration starts a new reader; a reader stops once a later one has started. */
static volatile int generation;

struct reader { char *inbox; int generation; };

EXPORT uint8_t BriviLia_Initialize(void) { return 0; }

EXPORT uint8_t BriviLia_GetVersion(uint32_t *major, uint32_t *minor, uint64_t *revision,
                                   uint64_t *build, uint32_t *hash)
{
    *major = STUB_MAJOR;
    *minor = STUB_MINOR;
    *revision = STUB_REVISION;
    *build = STUB_BUILD;
    *hash = STUB_HASH;
    return 0;
}

static void deliver(char *line)
{
    char *end;
    size_t length = strlen(line);
    if (length > 0 && line[length - 1] == '\r')
        line[--length] = '\0';
    unsigned long windowType = strtoul(line, &end, 10);
    if (end == line || *end != ' ' || windowType > 255)
        return;
    char *timeoutText = end + 1;
    unsigned long timeout = strtoul(timeoutText, &end, 10);
    if (end == timeoutText || (*end != ' ' && *end != '\0'))
        return;
    char *html = *end == ' ' ? end + 1 : end;
    callback(1, (uint8_t)windowType, (uint32_t)timeout, 0, html, (uint32_t)strlen(html));
}

static void follow(struct reader *reader)
{
    FILE *inbox = NULL;
    size_t size = 256, used = 0;
    char *line = malloc(size);
    while (reader->generation == generation) {
        if (inbox == NULL && (inbox = fopen(reader->inbox, "rb")) == NULL) {
            sleep_ms(100);
            continue;
        }
        int c = fgetc(inbox);
        if (c == EOF) {
            clearerr(inbox);
            sleep_ms(100);
        } else if (c == '\n') {
            line[used] = '\0';
            deliver(line);
            used = 0;
        } else {
            if (used + 1 == size)
                line = realloc(line, size *= 2);
            line[used++] = (char)c;
        }
    }
    if (inbox != NULL)
        fclose(inbox);
    free(line);
    free(reader->inbox);
    free(reader);
}

#ifdef _WIN32
static DWORD WINAPI follow_thread(LPVOID reader) { follow(reader); return 0; }
#else
static void *follow_thread(void *reader) { follow(reader); return NULL; }
#endif

EXPORT uint8_t BriviLia_RegisterCallback(MessageFunc messageFunction)
{
    callback = messageFunction;
    int current = ++generation;
    const char *inbox = getenv("PELNEVAN_INBOX");
    if (inbox == NULL || *inbox == '\0')
        return 0;
    struct reader *reader = malloc(sizeof *reader);
    reader->generation = current;
    reader->inbox = strdup(inbox);
#ifdef _WIN32
    CloseHandle(CreateThread(NULL, 0, follow_thread, reader, 0, NULL));
#else
    pthread_t thread;
    pthread_create(&thread, NULL, follow_thread, reader);
    pthread_detach(thread);
#endif
    return 0;
}

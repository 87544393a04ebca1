/*
 * libuser32.so: a stand-in for Windows' user32.dll on Linux, holding only the functions that
 * DuckerLibrary.MouseKeyboardHook (global low-level keyboard and mouse hooks) and
 * DuckerLibrary.NameChangeEventProvider (window title changes) call. Mono loads it from the
 * program's folder for DllImport("user32.dll").
 *
 * How a tester drives it: set the environment variable DUCKER_INPUT_FILE to the path of a FIFO
 * or a regular file before the program installs a hook. The first hook installed while it is set
 * starts a thread that reads that file, for the rest of the process, line by line (a regular
 * file is followed as it grows, from what it held then on; a FIFO is reopened after each writer
 * closes it; a missing file is waited for) and calls the installed hook procedures with the
 * structures Windows hands them.
 * Without the variable no thread runs and no hook ever fires.
 *
 * Line format (one event per line, ended by a newline; numbers are decimal or 0x hex; blank
 * lines and lines starting with # are skipped):
 *   keydown VK          a key goes down; VK is the Windows virtual-key code (0x78 = F9,
 *                       0xA0/0xA1 = left/right Shift, 0xA2/0xA3 = left/right Ctrl,
 *                       0xA4/0xA5 = left/right Alt)
 *   keyup VK            that key comes up
 *   mousedown BUTTON    BUTTON is left, right, middle, x1 or x2
 *   mouseup BUTTON
 *   title PID TEXT      the window of process PID (one window per process, made on first use)
 *                       takes the title TEXT: the rest of the line, UTF-8, may be empty
 *
 * Low-level hooks form a chain as on Windows: the newest hook of a type is called first and
 * CallNextHookEx calls the next older one. Window-event hooks whose range holds the event are
 * all called. Each line's hooks are called on a short-lived thread of its own, one line at a
 * time in order.
 */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef intptr_t (*HOOKPROC)(int nCode, uintptr_t wParam, intptr_t lParam);
typedef void (*WINEVENTPROC)(intptr_t hWinEventHook, uint32_t event, intptr_t hwnd, int32_t idObject,
                             int32_t idChild, uint32_t idEventThread, uint32_t dwmsEventTime);

typedef struct
{
    uint32_t vkCode;
    uint32_t scanCode;
    uint32_t flags;
    uint32_t time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

typedef struct
{
    int32_t x;
    int32_t y;
    uint32_t mouseData;
    uint32_t flags;
    uint32_t time;
    uintptr_t dwExtraInfo;
} MSLLHOOKSTRUCT;

#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14
#define WM_KEYDOWN 0x0100
#define WM_KEYUP 0x0101
#define WM_SYSKEYDOWN 0x0104
#define WM_SYSKEYUP 0x0105
#define WM_LBUTTONDOWN 0x0201
#define WM_RBUTTONDOWN 0x0204
#define WM_MBUTTONDOWN 0x0207
#define WM_XBUTTONDOWN 0x020B
#define LLKHF_EXTENDED 0x01
#define LLKHF_ALTDOWN 0x20
#define LLKHF_UP 0x80
#define VK_MENU 0x12
#define VK_RCONTROL 0xA3
#define VK_LMENU 0xA4
#define VK_RMENU 0xA5
#define EVENT_OBJECT_NAMECHANGE 0x800C
#define OBJID_WINDOW 0
#define CHILDID_SELF 0

#define MAX_HOOKS 64
#define MAX_WINDOWS 256

/* Handles count up and are never reused, so a newer hook always has a larger handle. */
typedef struct
{
    intptr_t handle;
    int type;
    uint32_t eventMin, eventMax;
    void *proc;
} hook_t;

typedef struct
{
    uint32_t pid;
    uint16_t *title;
    int length;
} window_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static hook_t hooks[MAX_HOOKS];
static intptr_t lastHandle = 0;
static window_t windows[MAX_WINDOWS];
static int windowCount = 0;
static int inputStarted = 0;
static off_t inputFrom = 0;
static int altDown = 0;

/* A window's handle is its index plus this, so 0 is never a window. */
#define HWND_BASE 0x10000

static uint32_t tick_count(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

/* Call with lock held: the newest hook of the type with a handle below `below`. */
static hook_t *newest_hook(int type, intptr_t below)
{
    hook_t *best = NULL;
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (hooks[i].handle != 0 && hooks[i].type == type && hooks[i].handle < below &&
            (best == NULL || hooks[i].handle > best->handle))
        {
            best = &hooks[i];
        }
    }
    return best;
}

static intptr_t call_chain(int type, intptr_t below, int nCode, uintptr_t wParam, intptr_t lParam)
{
    pthread_mutex_lock(&lock);
    hook_t *h = newest_hook(type, below);
    HOOKPROC proc = h != NULL ? (HOOKPROC)h->proc : NULL;
    pthread_mutex_unlock(&lock);
    return proc != NULL ? proc(nCode, wParam, lParam) : 0;
}

static void send_key(uint32_t vk, int down)
{
    int isAlt = vk == VK_MENU || vk == VK_LMENU || vk == VK_RMENU;
    if (down && isAlt)
    {
        altDown = 1;
    }
    KBDLLHOOKSTRUCT data = {vk, 0, 0, tick_count(), 0};
    if (altDown)
    {
        data.flags |= LLKHF_ALTDOWN;
    }
    if (vk == VK_RCONTROL || vk == VK_RMENU)
    {
        data.flags |= LLKHF_EXTENDED;
    }
    if (!down)
    {
        data.flags |= LLKHF_UP;
    }
    uintptr_t message = down ? (altDown ? WM_SYSKEYDOWN : WM_KEYDOWN) : (altDown ? WM_SYSKEYUP : WM_KEYUP);
    if (!down && isAlt)
    {
        altDown = 0;
    }
    call_chain(WH_KEYBOARD_LL, INTPTR_MAX, 0, message, (intptr_t)&data);
}

static void send_mouse(const char *button, int down)
{
    MSLLHOOKSTRUCT data = {0, 0, 0, 0, tick_count(), 0};
    uintptr_t message;
    if (strcmp(button, "left") == 0)
    {
        message = WM_LBUTTONDOWN;
    }
    else if (strcmp(button, "right") == 0)
    {
        message = WM_RBUTTONDOWN;
    }
    else if (strcmp(button, "middle") == 0)
    {
        message = WM_MBUTTONDOWN;
    }
    else if (strcmp(button, "x1") == 0 || strcmp(button, "x2") == 0)
    {
        message = WM_XBUTTONDOWN;
        data.mouseData = (uint32_t)(button[1] - '0') << 16;
    }
    else
    {
        fprintf(stderr, "user32 stand-in: unknown mouse button: %s\n", button);
        return;
    }
    /* Each button's up message directly follows its down message. */
    call_chain(WH_MOUSE_LL, INTPTR_MAX, 0, down ? message : message + 1, (intptr_t)&data);
}

/* UTF-8 to UTF-16, as Windows keeps window titles. Returns the number of code units. */
static int utf8_to_utf16(const char *s, uint16_t *out)
{
    const unsigned char *p = (const unsigned char *)s;
    int n = 0;
    while (*p)
    {
        uint32_t c;
        int extra;
        if (*p < 0x80)
        {
            c = *p;
            extra = 0;
        }
        else if ((*p & 0xE0) == 0xC0)
        {
            c = *p & 0x1F;
            extra = 1;
        }
        else if ((*p & 0xF0) == 0xE0)
        {
            c = *p & 0x0F;
            extra = 2;
        }
        else
        {
            c = *p & 0x07;
            extra = 3;
        }
        p++;
        for (; extra > 0 && (*p & 0xC0) == 0x80; extra--, p++)
        {
            c = (c << 6) | (*p & 0x3F);
        }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 | (c >> 10));
            out[n++] = (uint16_t)(0xDC00 | (c & 0x3FF));
        }
        else
        {
            out[n++] = (uint16_t)c;
        }
    }
    return n;
}

static void send_title(uint32_t pid, const char *text)
{
    uint16_t *title = malloc((strlen(text) + 1) * sizeof(uint16_t));
    int length = utf8_to_utf16(text, title);
    WINEVENTPROC procs[MAX_HOOKS];
    intptr_t handles[MAX_HOOKS];
    int count = 0;
    int index;

    pthread_mutex_lock(&lock);
    for (index = 0; index < windowCount && windows[index].pid != pid; index++)
    {
    }
    if (index == MAX_WINDOWS)
    {
        pthread_mutex_unlock(&lock);
        free(title);
        fprintf(stderr, "user32 stand-in: more than %d windows\n", MAX_WINDOWS);
        return;
    }
    if (index == windowCount)
    {
        windows[windowCount++].pid = pid;
    }
    free(windows[index].title);
    windows[index].title = title;
    windows[index].length = length;
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (hooks[i].handle != 0 && hooks[i].type == 0 && hooks[i].eventMin <= EVENT_OBJECT_NAMECHANGE &&
            EVENT_OBJECT_NAMECHANGE <= hooks[i].eventMax)
        {
            procs[count] = (WINEVENTPROC)hooks[i].proc;
            handles[count++] = hooks[i].handle;
        }
    }
    pthread_mutex_unlock(&lock);

    for (int i = 0; i < count; i++)
    {
        /* The window's thread is given the process ID, as a Linux main thread's ID is. */
        procs[i](handles[i], EVENT_OBJECT_NAMECHANGE, HWND_BASE + index, OBJID_WINDOW, CHILDID_SELF, pid, tick_count());
    }
}

static void handle_line(char *line)
{
    size_t n = strlen(line);
    if (n > 0 && line[n - 1] == '\r')
    {
        line[n - 1] = '\0';
    }
    char word[16];
    int used = 0;
    if (line[0] == '\0' || line[0] == '#' || sscanf(line, "%15s %n", word, &used) < 1)
    {
        return;
    }
    char *rest = line + used;
    if (strcmp(word, "keydown") == 0 || strcmp(word, "keyup") == 0)
    {
        send_key((uint32_t)strtoul(rest, NULL, 0), word[3] == 'd');
    }
    else if (strcmp(word, "mousedown") == 0 || strcmp(word, "mouseup") == 0)
    {
        send_mouse(rest, word[5] == 'd');
    }
    else if (strcmp(word, "title") == 0)
    {
        char *text;
        uint32_t pid = (uint32_t)strtoul(rest, &text, 0);
        if (*text == ' ')
        {
            text++;
        }
        send_title(pid, text);
    }
    else
    {
        fprintf(stderr, "user32 stand-in: unknown line: %s\n", line);
    }
}

static void *line_thread(void *arg)
{
    handle_line(arg);
    return NULL;
}

/* Each line is handled on a thread of its own that ends with it: Mono adopts a thread that
   calls into managed code and waits for it at exit, which the reading thread would never let
   it do. The reader waits for each line's thread, so events keep their order. */
static void deliver(char *line)
{
    pthread_t thread;
    if (pthread_create(&thread, NULL, line_thread, line) == 0)
    {
        pthread_join(thread, NULL);
    }
}

static void *input_thread(void *arg)
{
    const char *path = arg;
    char buf[4096];
    size_t len = 0;
    for (;;)
    {
        int fd = open(path, O_RDONLY);
        if (fd < 0)
        {
            usleep(50000);
            continue;
        }
        struct stat st;
        fstat(fd, &st);
        int fifo = S_ISFIFO(st.st_mode);
        if (!fifo)
        {
            lseek(fd, inputFrom, SEEK_SET);
        }
        for (;;)
        {
            ssize_t got = read(fd, buf + len, sizeof(buf) - 1 - len);
            if (got < 0 && errno == EINTR)
            {
                continue;
            }
            if (got == 0 && !fifo)
            {
                usleep(20000);
                continue;
            }
            if (got <= 0)
            {
                break;
            }
            len += (size_t)got;
            char *start = buf;
            char *end;
            while ((end = memchr(start, '\n', len - (size_t)(start - buf))) != NULL)
            {
                *end = '\0';
                deliver(start);
                start = end + 1;
            }
            len -= (size_t)(start - buf);
            memmove(buf, start, len);
            if (len == sizeof(buf) - 1)
            {
                buf[len] = '\0';
                deliver(buf);
                len = 0;
            }
        }
        close(fd);
        /* A writer closed the FIFO: its last line may lack a newline. */
        if (len > 0)
        {
            buf[len] = '\0';
            deliver(buf);
            len = 0;
        }
    }
    return NULL;
}

/* Starts the reading thread at the first hook installed while DUCKER_INPUT_FILE is set; a regular
   file is read from its end then, as no key goes down before the program is there to see it. */
static intptr_t add_hook(int type, uint32_t eventMin, uint32_t eventMax, void *proc)
{
    intptr_t handle = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (hooks[i].handle == 0)
        {
            handle = ++lastHandle;
            hook_t h = {handle, type, eventMin, eventMax, proc};
            hooks[i] = h;
            break;
        }
    }
    const char *path = getenv("DUCKER_INPUT_FILE");
    if (!inputStarted && path != NULL && path[0] != '\0')
    {
        struct stat st;
        inputFrom = stat(path, &st) == 0 && S_ISREG(st.st_mode) ? st.st_size : 0;
        pthread_t thread;
        if (pthread_create(&thread, NULL, input_thread, strdup(path)) == 0)
        {
            pthread_detach(thread);
            inputStarted = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return handle;
}

static int remove_hook(intptr_t handle, int winEvent)
{
    int found = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (handle != 0 && hooks[i].handle == handle && (hooks[i].type == 0) == winEvent)
        {
            hooks[i].handle = 0;
            found = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    return found;
}

intptr_t SetWindowsHookExW(int idHook, HOOKPROC lpfn, intptr_t hmod, uint32_t dwThreadId)
{
    if ((idHook != WH_KEYBOARD_LL && idHook != WH_MOUSE_LL) || lpfn == NULL)
    {
        return 0;
    }
    return add_hook(idHook, 0, 0, (void *)lpfn);
}

int UnhookWindowsHookEx(intptr_t hhk)
{
    return remove_hook(hhk, 0);
}

intptr_t CallNextHookEx(intptr_t hhk, int nCode, uintptr_t wParam, intptr_t lParam)
{
    int type = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_HOOKS; i++)
    {
        if (hhk != 0 && hooks[i].handle == hhk)
        {
            type = hooks[i].type;
        }
    }
    pthread_mutex_unlock(&lock);
    return type != 0 ? call_chain(type, hhk, nCode, wParam, lParam) : 0;
}

intptr_t SetWinEventHook(uint32_t eventMin, uint32_t eventMax, intptr_t hmodWinEventProc, WINEVENTPROC pfnWinEventProc,
                         uint32_t idProcess, uint32_t idThread, uint32_t dwFlags)
{
    if (pfnWinEventProc == NULL || eventMin > eventMax)
    {
        return 0;
    }
    return add_hook(0, eventMin, eventMax, (void *)pfnWinEventProc);
}

int UnhookWinEvent(intptr_t hWinEventHook)
{
    return remove_hook(hWinEventHook, 1);
}

/* Call with lock held. */
static window_t *find_window(intptr_t hwnd)
{
    intptr_t index = hwnd - HWND_BASE;
    return index >= 0 && index < windowCount ? &windows[index] : NULL;
}

int GetWindowTextLengthW(intptr_t hWnd)
{
    pthread_mutex_lock(&lock);
    window_t *w = find_window(hWnd);
    int length = w != NULL ? w->length : 0;
    pthread_mutex_unlock(&lock);
    return length;
}

int GetWindowTextW(intptr_t hWnd, uint16_t *lpString, int nMaxCount)
{
    if (nMaxCount <= 0)
    {
        return 0;
    }
    pthread_mutex_lock(&lock);
    window_t *w = find_window(hWnd);
    int n = 0;
    if (w != NULL)
    {
        n = w->length < nMaxCount - 1 ? w->length : nMaxCount - 1;
        memcpy(lpString, w->title, (size_t)n * sizeof(uint16_t));
    }
    lpString[n] = 0;
    pthread_mutex_unlock(&lock);
    return n;
}

uint32_t GetWindowThreadProcessId(intptr_t hWnd, uint32_t *lpdwProcessId)
{
    pthread_mutex_lock(&lock);
    window_t *w = find_window(hWnd);
    uint32_t pid = w != NULL ? w->pid : 0;
    pthread_mutex_unlock(&lock);
    if (lpdwProcessId != NULL)
    {
        *lpdwProcessId = pid;
    }
    return pid;
}

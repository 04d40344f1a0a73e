/*
 * Stand-in for coredll.dll: Windows CE itself and its PAP1: platform driver (a device).
 * Each function as the plug-in declares it. Keys and clicks are printed to standard error,
 * a reboot ends the process with the reboot code (99), the screen is blank.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/sysinfo.h>
#include <unistd.h>

#define REBOOT_CODE 99
#define PAP_REBOOT ((2642 << 2) | 0x320000)
#define POWER_STATE_RESET 0x800000
#define KEYEVENTF_KEYUP 2
#define ERROR_BAD_NETPATH 53

typedef struct { int32_t x, y; } POINT;

typedef struct {
	uint32_t Length, MemoryLoad, TotalPhysical, AvailablePhysical;
	uint32_t TotalPageFile, AvailablePageFile, TotalVirtual, AvailableVirtual;
} MEMORYSTATUS;

typedef struct {
	int32_t nScope, nType, nDisplayType, nUsage;
	uint16_t *szlpLocalName, *szlpRemoteName, *szlpComment, *szlpProvider;
} NETRESOURCE;

typedef struct {
	int32_t biSize, biWidth, biHeight;
	uint16_t biPlanes, biBitCount;
} BITMAPINFOHEADER;

typedef struct { void *selected; } DC;

static POINT cursor;

/* ---- input ---- */
void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extra)
{
	fprintf(stderr, "keybd_event 0x%02X %s\n", vk, (flags & KEYEVENTF_KEYUP) ? "up" : "down");
}

void mouse_event(int32_t flags, int32_t dx, int32_t dy, int32_t data, void *extra)
{
	fprintf(stderr, "mouse_event 0x%X at %d,%d\n", flags, cursor.x + dx, cursor.y + dy);
}

int SetCursorPos(int32_t x, int32_t y)
{
	cursor.x = x;
	cursor.y = y;
	return 1;
}

int GetCursorPos(POINT *p)
{
	*p = cursor;
	return 1;
}

/* ---- system ---- */
static uint32_t clamp(unsigned long long n)
{
	return n > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)n;
}

void GlobalMemoryStatus(MEMORYSTATUS *status)
{
	struct sysinfo si;
	sysinfo(&si);
	status->Length = sizeof(MEMORYSTATUS);
	status->TotalPhysical = clamp((unsigned long long)si.totalram * si.mem_unit);
	status->AvailablePhysical = clamp((unsigned long long)si.freeram * si.mem_unit);
	status->MemoryLoad = si.totalram ? (uint32_t)(100 - si.freeram * 100 / si.totalram) : 0;
	status->TotalPageFile = clamp((unsigned long long)si.totalswap * si.mem_unit);
	status->AvailablePageFile = clamp((unsigned long long)si.freeswap * si.mem_unit);
	status->TotalVirtual = clamp((unsigned long long)(si.totalram + si.totalswap) * si.mem_unit);
	status->AvailableVirtual = clamp((unsigned long long)(si.freeram + si.freeswap) * si.mem_unit);
}

static void reboot_device(void)
{
	fprintf(stderr, "coredll: reboot\n");
	fflush(stderr);
	_exit(REBOOT_CODE);
}

int SetSystemPowerState(const char *state, int32_t flags, int32_t options)
{
	if (flags == POWER_STATE_RESET)
		reboot_device();
	return 0;
}

/* ---- the PAP1: driver ---- */
int32_t CreateFile(const char *name, uint32_t access, uint32_t share, uint32_t security,
	uint32_t disposition, uint32_t attributes, uint32_t templ)
{
	if (strcmp(name, "PAP1:") == 0) {
		errno = 0;
		return 1;
	}
	errno = ENOENT;
	return -1;
}

int DeviceIoControl(int32_t device, int32_t code, void *in, int32_t in_size,
	void *out, int32_t out_size, int32_t returned, int32_t overlapped)
{
	if (code == PAP_REBOOT)
		reboot_device();
	return 0;
}

int CloseHandle(intptr_t handle)
{
	return 1;
}

/* ---- network places: \\srv\share is the folder /srv/share ---- */
int32_t WNetAddConnection3(void *owner, NETRESOURCE *res, const char *password, const char *user, int32_t flags)
{
	char path[1024];
	struct stat st;
	size_t n = 0;
	const uint16_t *s = res->szlpRemoteName;
	while (s[1] == '\\')
		s++;
	for (; *s && n < sizeof(path) - 1; s++)
		path[n++] = *s == '\\' ? '/' : (char)*s;
	path[n] = 0;
	return stat(path, &st) == 0 && S_ISDIR(st.st_mode) ? 0 : ERROR_BAD_NETPATH;
}

/* ---- a blank screen ---- */
void *LocalAlloc(uint32_t flags, int32_t size)
{
	return calloc(1, size);
}

void *LocalFree(void *mem)
{
	free(mem);
	return NULL;
}

void *GetDC(void *hwnd)
{
	return calloc(1, sizeof(DC));
}

void *CreateCompatibleDC(void *hdc)
{
	return calloc(1, sizeof(DC));
}

void *CreateDIBSection(void *hdc, BITMAPINFOHEADER *header, uint32_t usage, void **bits, void *section, uint32_t offset)
{
	*bits = calloc(1, (size_t)header->biWidth * abs(header->biHeight) * header->biBitCount / 8);
	return *bits;
}

void *SelectObject(void *hdc, void *obj)
{
	void *old = ((DC *)hdc)->selected;
	((DC *)hdc)->selected = obj;
	return old;
}

int StretchBlt(void *dest, int32_t x, int32_t y, int32_t w, int32_t h, void *src,
	int32_t sx, int32_t sy, int32_t sw, int32_t sh, uint32_t rop)
{
	return 1;
}

void DeleteObject(void *obj)
{
	free(obj);
}

void DeleteDC(void *hdc)
{
	free(hdc);
}

void ReleaseDC(void *hwnd, void *hdc)
{
	free(hdc);
}

/*
 * Stand-in for Windows' winmm.dll on Linux: the waveOut functions that NAudio's WaveOut
 * (WaveOutEvent) calls, so that MyNAudio's playback runs here unchanged. There is no sound device:
 * waveOutWrite takes each buffer at once, appends its bytes to the file named by the environment
 * variable WINMM_STUB_OUT (nothing when it is unset) and marks the header done and out of the
 * queue, as the device does when it has played it. Every call succeeds.
 * tests/Tests.csproj builds it with gcc as libwinmm.dll.so, found for NAudio's "winmm.dll".
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define WHDR_DONE 0x1
#define WHDR_PREPARED 0x2
#define WHDR_INQUEUE 0x10
#define TIME_BYTES 4

typedef struct
{
    char *lpData;
    uint32_t dwBufferLength;
    uint32_t dwBytesRecorded;
    uintptr_t dwUser;
    uint32_t dwFlags;
    uint32_t dwLoops;
    void *lpNext;
    uintptr_t reserved;
} WAVEHDR;

typedef struct
{
    uint32_t wType;
    uint32_t cb;
} MMTIME_BYTES;

static uint32_t volume = 0xFFFFFFFF;
static uint32_t bytes_played;

int waveOutGetNumDevs(void)
{
    return 1;
}

int waveOutGetDevCaps(uintptr_t deviceId, void *caps, int size)
{
    memset(caps, 0, size);
    return 0;
}

int waveOutOpen(uintptr_t *waveOut, uintptr_t deviceId, void *format, uintptr_t callback, uintptr_t instance, uint32_t flags)
{
    *waveOut = 1;
    bytes_played = 0;
    return 0;
}

int waveOutPrepareHeader(uintptr_t waveOut, WAVEHDR *header, int size)
{
    header->dwFlags |= WHDR_PREPARED;
    return 0;
}

int waveOutUnprepareHeader(uintptr_t waveOut, WAVEHDR *header, int size)
{
    header->dwFlags &= ~WHDR_PREPARED;
    return 0;
}

int waveOutWrite(uintptr_t waveOut, WAVEHDR *header, int size)
{
    const char *path = getenv("WINMM_STUB_OUT");
    if (path != NULL)
    {
        FILE *out = fopen(path, "ab");
        if (out != NULL)
        {
            fwrite(header->lpData, 1, header->dwBufferLength, out);
            fclose(out);
        }
    }
    bytes_played += header->dwBufferLength;
    header->dwFlags = (header->dwFlags | WHDR_DONE) & ~WHDR_INQUEUE;
    return 0;
}

int waveOutReset(uintptr_t waveOut)
{
    return 0;
}

int waveOutPause(uintptr_t waveOut)
{
    return 0;
}

int waveOutRestart(uintptr_t waveOut)
{
    return 0;
}

int waveOutClose(uintptr_t waveOut)
{
    return 0;
}

int waveOutGetPosition(uintptr_t waveOut, MMTIME_BYTES *time, int size)
{
    time->wType = TIME_BYTES;
    time->cb = bytes_played;
    return 0;
}

int waveOutSetVolume(uintptr_t waveOut, uint32_t newVolume)
{
    volume = newVolume;
    return 0;
}

int waveOutGetVolume(uintptr_t waveOut, uint32_t *currentVolume)
{
    *currentVolume = volume;
    return 0;
}

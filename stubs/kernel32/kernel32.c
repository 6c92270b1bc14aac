/*
 * Stand-in for Windows' kernel32.dll on Linux: only GetSystemTime, which
 * AldaTix.BLL.ServerDateTime imports. It fills a SYSTEMTIME with the current
 * UTC time read from the system clock.
 */
#include <stdint.h>
#include <time.h>

typedef struct
{
    uint16_t wYear;
    uint16_t wMonth;
    uint16_t wDayOfWeek;
    uint16_t wDay;
    uint16_t wHour;
    uint16_t wMinute;
    uint16_t wSecond;
    uint16_t wMilliseconds;
} SYSTEMTIME;

void GetSystemTime(SYSTEMTIME *st)
{
    struct timespec now;
    struct tm utc;

    clock_gettime(CLOCK_REALTIME, &now);
    gmtime_r(&now.tv_sec, &utc);
    st->wYear = (uint16_t)(utc.tm_year + 1900);
    st->wMonth = (uint16_t)(utc.tm_mon + 1);
    st->wDayOfWeek = (uint16_t)utc.tm_wday;
    st->wDay = (uint16_t)utc.tm_mday;
    st->wHour = (uint16_t)utc.tm_hour;
    st->wMinute = (uint16_t)utc.tm_min;
    st->wSecond = (uint16_t)utc.tm_sec;
    st->wMilliseconds = (uint16_t)(now.tv_nsec / 1000000);
}

using System;
using System.Linq;
using System.Runtime.InteropServices;  // this contains dllimport

namespace AldaTix.BLL
{
    /* this represents the Windows SystemTime Structure 
     * 
     * Syntax from MSDN:
     * 
     * typedef struct _SYSTEMTIME { 
     * WORD wYear; 
     * WORD wMonth; 
     * WORD wDayOfWeek; 
     * WORD wDay; 
     * WORD wHour; 
     * WORD wMinute; 
     * WORD wSecond; 
     * WORD wMilliseconds; 
     * } SYSTEMTIME,*PSYSTEMTIME; 
     * 
     * WORD is an unsigned 16 bit number; Int16 is used here instead of ushort
     */
    public class ServerDateTime
    {
        /// <summary>
        /// Field order and 16-bit size must match the Windows SYSTEMTIME layout, or the call fills
        /// the wrong fields.
        /// </summary>
        public struct SystemTime
        {

            public Int16 wYear;
            public Int16 wMonth;
            public Int16 wDayOfWeek;
            public Int16 wDay;
            public Int16 wHour;
            public Int16 wMinute;
            public Int16 wSecond;
            public Int16 wMilliseconds;
        }


        // the function we need is in kernel32.dll, so we import it
        // using the dll import library.... we are going to use this to get the server date and time
        [DllImport("kernel32.dll", EntryPoint = "GetSystemTime", SetLastError = true)]
        public static extern void GetSystemTime(ref SystemTime sysTime);


        // simple function to get the server time...
        //return type is server time

        public DateTime ServerTime()
        {
            ServerDateTime.SystemTime st = new ServerDateTime.SystemTime();

            //call the imported dll fn to get the server time accordingly in the st struct
            GetSystemTime(ref st);
            // GetSystemTime returns UTC, yet the DateTime is built with Kind Unspecified, so
            // callers must treat it as UTC themselves.
            return new DateTime(st.wYear, st.wMonth, st.wDay, st.wHour, st.wMinute, st.wSecond, st.wMilliseconds);
        }

    }
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalviVia
{
    static class NativeMethods
    {
        /// <summary>
        /// The vendor's reader of the system's SSID; returns non-zero when it filled ssid. Where
        /// the DLL is absent the call throws DllNotFoundException.
        /// </summary>
        [DllImport("DAX2Native.dll", CharSet = CharSet.Unicode)]
        public static extern int GetSSID(StringBuilder ssid, int size);

        [DllImport("kernel32.dll", EntryPoint = "CopyMemory")]
        public static extern void CopyMemory(IntPtr destination, IntPtr source, int length);
    }

    /// <summary>
    /// The device's operation modes, named as the Device_Tuning and Mode_Info rows are.
    /// </summary>
    public enum Operation_Mode
    {
        normal,
        laptop,
        lay_flat,
        tablet,
        stand,
        tent
    }
}

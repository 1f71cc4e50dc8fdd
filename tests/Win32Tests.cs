using System;
using System.Runtime.InteropServices;
using Xunit;

namespace ObraRo.Tests
{
    public class Win32Tests
    {
        [Fact]
        public void HelpInfoUnmarshalsFromMemory()
        {
            Win32.HELPINFO info = new Win32.HELPINFO();
            // cbSize is set to the marshalled size, so the buffer allocated below holds exactly
            // one HELPINFO.
            info.cbSize = (uint)Marshal.SizeOf(typeof(Win32.HELPINFO));
            info.iContextType = 1;
            info.iCtrlId = 42;
            info.hItemHandle = new IntPtr(7);
            info.dwContextId = new IntPtr(9);
            info.MousePos = new Win32.POINT(10, 20);
            IntPtr memory = Marshal.AllocHGlobal((int)info.cbSize);
            try
            {
                // false because the block is freshly allocated and holds no earlier structure to
                // free.
                Marshal.StructureToPtr(info, memory, false);
                Assert.Equal(info, Win32.HELPINFO.UnmarshalFrom(memory));
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
        }
    }
}

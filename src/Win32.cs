using System;
using System.Runtime.InteropServices;

namespace ObraRo
{
    /// <summary>
    /// Thin P/Invoke layer over user32, gdi32 and shell32. Signatures and struct layouts must match
    /// the native declarations exactly; a wrong field order or size corrupts memory silently rather
    /// than throwing.
    /// </summary>
    public static class Win32
    {
	    /// <summary>
	    /// To send Windows messages to specific window handle
	    /// </summary>
	    /// <param name="hWnd">Windows Handle</param>
	    /// <param name="msg">The message to be send</param>
	    /// <param name="wParam">int payload.</param>
	    /// <param name="lParam">int payload.</param>
	    [DllImport("User32", EntryPoint = "SendMessage")]
	    public static extern bool SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

	    /// <summary>
	    /// Message and flag values are fixed by the Windows headers and must not be renumbered.
	    /// WM_SETREDRAW with wParam 0 suspends painting of a window and 1 resumes it, so every
	    /// suspend needs a matching resume.
	    /// </summary>
	    public const int WM_SETREDRAW = 0x000B;
	    public const int WM_CLOSE = 0x0010;
	    public const int WM_DESTROY = 0x0002;
	    /// <summary>
	    /// ULW_* values are the dwFlags argument of UpdateLayeredWindow; AC_* values fill
	    /// BLENDFUNCTION.
	    /// </summary>
	    public const int ULW_COLORKEY = 0x00000001;
	    public const int ULW_ALPHA = 0x00000002;
	    public const int ULW_OPAQUE = 0x00000004;
	    public const byte AC_SRC_OVER = 0x00;
	    public const byte AC_SRC_ALPHA = 0x01;
	    /// <summary>
	    /// A window needs the WS_EX_LAYERED extended style before UpdateLayeredWindow has any
	    /// effect on it.
	    /// </summary>
	    public const int WS_EX_LAYERED = 0x00080000;
	    /// <summary>
	    /// MAX_PATH sizes ShellFileInfo.szDisplayName, so it must stay 260 to match the native
	    /// buffer.
	    /// </summary>
	    private const int MAX_PATH = 260;

	    /// <summary>
	    /// lpbKeyState must be a 256-byte array, one byte per virtual key, as filled by
	    /// GetKeyboardState. lpChar receives up to two bytes, and the return value tells how many
	    /// characters were written.
	    /// </summary>
	    [DllImport("User32.dll")]
	    public static extern int ToAscii(int uVirtKey,
	    int uScanCode,
	    byte[] lpbKeyState,
	    byte[] lpChar,
	    int uFlags);

	    /// <summary>
	    /// pbKeyState must hold 256 bytes; a shorter array lets the native call write past its end.
	    /// </summary>
	    [DllImport("User32.dll")]
        public static extern int GetKeyboardState(byte[] pbKeyState);

        /// <summary>
        /// Either argument may be null to match any class or any title. IntPtr.Zero means no window
        /// was found; read Marshal.GetLastWin32Error for the cause.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Posts to a thread's message queue rather than a window; it fails if the target thread
        /// has no queue yet.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostThreadMessage(int idThread, int Msg, int wParam, int lParam);

        /// <summary>
        /// Returns as soon as the message is queued, unlike SendMessage, which blocks until the
        /// target window has handled it.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// 
        /// Declare MessageBoxIndirect
        /// using user32.DLL
        ///
        /// </summary>
	    [DllImport("user32")]
	    public static extern int MessageBoxIndirect(ref MSGBOXPARAMS msgboxParams);

        /// <summary>
        /// Laid out like the native HELPINFO sent with WM_HELP. cbSize must be set to the native
        /// struct size before any native code reads it.
        /// </summary>
        public struct HELPINFO
        {
            public uint cbSize;
            public int iContextType;
            public int iCtrlId;
            public IntPtr hItemHandle;
            public IntPtr dwContextId;
            public POINT MousePos;

            /// <summary>
            /// Marshals data from an unmanaged block of memory to a 
            /// newly allocated managed object of the specified type.
            /// </summary>
            /// <param name="lParam">A pointer to an unmanaged block of memory.
            /// </param>
            /// <returns>A HELPINFO structure that contains message data.
            /// </returns>
            public static HELPINFO UnmarshalFrom(IntPtr lParam)
            {
                // lParam must point to a valid HELPINFO block, or the copy reads arbitrary memory.
                return (HELPINFO)Marshal.PtrToStructure(lParam, typeof(HELPINFO));
            }
	
        }

        /// <summary>
        /// Two 32-bit ints, matching the native POINT layout, used for screen coordinates.
        /// </summary>
        public struct POINT
        {
            public int x;
            public int y;

            public POINT(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
        }
        

        /// <summary>
	    /// structure of 2D Size
	    /// </summary>
	    public struct SIZE
	    {
		    public int cx;
		    public int cy;

		    public SIZE(int cx, int cy)
		    {
			    this.cx = cx;
			    this.cy = cy;
		    }
	    }


	    /// <summary>
	    /// Pack = 1 keeps the four bytes contiguous so the struct is exactly 4 bytes, as
	    /// UpdateLayeredWindow expects.
	    /// </summary>
	    [StructLayout(LayoutKind.Sequential, Pack = 1)]
	    public struct BLENDFUNCTION
	    {
		    public byte BlendOp;
		    public byte BlendFlags;
		    /// <summary>
		    /// 0 is fully transparent and 255 fully opaque; it is applied on top of per-pixel alpha
		    /// when AlphaFormat is AC_SRC_ALPHA.
		    /// </summary>
		    public byte SourceConstantAlpha;
		    public byte AlphaFormat;
	    }
	
        /// <summary>
        /// hdcSrc must have a 32bpp bitmap selected into it for AC_SRC_ALPHA to take effect. pptDst
        /// gives the window position on screen, and pprSrc the origin within the source DC.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
	    public static extern Bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref POINT pptDst, ref SIZE psize, IntPtr hdcSrc, ref POINT pprSrc, Int32 crKey, ref BLENDFUNCTION pblend, Int32 dwFlags);

	    /// <summary>
	    /// Every DC obtained here must be released with ReleaseDC on the same hWnd, or the GDI
	    /// handle leaks.
	    /// </summary>
	    [DllImport("user32.dll", SetLastError = true)]
	    public static extern IntPtr GetDC(IntPtr hWnd);

	    [DllImport("user32.dll")]
	    public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

	    /// <summary>
	    /// Pair with DeleteDC. Restore the original object selected into the DC before deleting it.
	    /// </summary>
	    [DllImport("gdi32.dll", SetLastError = true)]
	    public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

	    [DllImport("gdi32.dll", SetLastError = true)]
	    public static extern Bool DeleteDC(IntPtr hdc);

	    /// <summary>
	    /// Returns the object that was previously selected. Keep it so it can be selected back
	    /// before the DC is deleted.
	    /// </summary>
	    [DllImport("gdi32.dll")]
	    public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

	    /// <summary>
	    /// Do not delete an object while it is still selected into a DC; the call fails and the
	    /// handle stays alive.
	    /// </summary>
	    [DllImport("gdi32.dll", SetLastError=true)]
	    public static extern Bool DeleteObject(IntPtr hObject);

	    /// <summary>
	    /// Icons returned by SHGetFileInfo with SHGFI_ICON are owned by the caller and must be
	    /// freed here.
	    /// </summary>
	    [DllImport("user32.dll", SetLastError=true)]
	    public static extern bool DestroyIcon(IntPtr hIcon);

	    /// <summary>
	    /// cbFileInfo must be Marshal.SizeOf(typeof(ShellFileInfo)). The meaning of the return
	    /// value depends on uFlags: an image-list handle, or non-zero for success.
	    /// </summary>
	    [DllImport("Shell32.dll")]
	    public static extern IntPtr SHGetFileInfo(string pszPath,uint dwFileAttributes, ref ShellFileInfo psfi,uint cbFileInfo,uint uFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Matches the native 32-bit BOOL, where any non-zero value means success; a value other
        /// than 1 will not equal True.
        /// </summary>
        public enum Bool
        {
            False = 0,
            True = 1
        }

        // The SHGetFileInfo API requires a structure for return values...
        public struct ShellFileInfo
        {
            public IntPtr hIcon;
            public int iIndex;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_TYPE)]
            public string szTypeName;
        };

        /// <summary>
        /// Sizes ShellFileInfo.szTypeName and must stay 80 to match the native buffer.
        /// </summary>
        public const int MAX_TYPE = 80;
        // flags to control the icon returned.
	    // You can combine most of these flags to change the size of the icon, and so on.
        public enum FILE_INFO_FLAGS : uint
	    {
		    // combine with FILE_ATTRIBUTE_DIRECTORY
		    SHGFI_ADDOVERLAYS =   0x000000020,     // apply the appropriate overlays
		    SHGFI_ATTR_SPECIFIED = 0x000020000,     // get only specified attributes
		    SHGFI_ATTRIBUTES =    0x000000800,     // get attributes
		    SHGFI_DISPLAYNAME =   0x000000200,     // get display name
		    SHGFI_EXETYPE =       0x000002000,     // return exe type
		    SHGFI_ICON =          0x000000100,     // get icon
		    SHGFI_ICONLOCATION =  0x000001000,     // get icon location
		    /// <summary>
		    /// Zero, so it adds nothing when OR-ed; large icon is what you get when SHGFI_SMALLICON
		    /// is absent.
		    /// </summary>
		    SHGFI_LARGEICON =     0x000000000,     // get large icon
		    SHGFI_LINKOVERLAY =   0x000008000,     // put a link overlay on icon
		    SHGFI_OPENICON =      0x000000002,     // get open icon
		    SHGFI_OVERLAYINDEX =  0x000000040,     // Get the index of the overlay
		    SHGFI_PIDL =          0x000000008,     // indicates that psz is a pidl
		    SHGFI_SELECTED =      0x000010000,     // show icon in selected state
		    SHGFI_SHELLICONSIZE = 0x000000004,     // get shell size icon
		    SHGFI_SMALLICON =     0x000000001,     // get small icon
		    SHGFI_SYSICONINDEX =  0x000004000,     // get system icon index
		    SHGFI_TYPENAME =      0x000000400,     // get type name
		    /// <summary>
		    /// Allows querying by extension alone without the file existing; dwFileAttributes then
		    /// stands in for the file system.
		    /// </summary>
		    SHGFI_USEFILEATTRIBUTES = 0x000000010  // use passed dwFileAttribute
	    }
        // Attributes
	    public enum FILE_ATTRIBUTES : uint
	    {
		    FILE_ATTRIBUTE_NORMAL =    0x00000080,
		    FILE_ATTRIBUTE_DIRECTORY = 0x00000010
	    }



        //For MessageBox

        //Specifies the buttons to be displayed in the message box.
        public enum MSGBOX_FLAGS : uint
        {

            /// <summary>
            /// The button group takes the low 4 bits, so only one of MB_OK through MB_RETRYCANCEL
            /// may be combined with other flags.
            /// </summary>
            MB_OK = 0x00000000,	            //The message box contains one push button: OK. This is the default.
            MB_OKCANCEL = 0x00000001,	    //The message box contains two push buttons: OK and Cancel.
            MB_ABORTRETRYIGNORE = 0x00000002,	//The message box contains three push buttons: Abort, Retry, and Ignore.
            MB_YESNOCANCEL = 0x00000003,	//The message box contains three push buttons: Yes, No, and Cancel.
            MB_YESNO = 0x00000004,	        //The message box contains two push buttons: Yes and No.
            MB_RETRYCANCEL = 0x00000005,	//The message box contains two push buttons: Retry and Cancel.

            MB_HELP = 0x00004000,	//Adds a Help button to the message box.When the user clicks the Help button or presses F1, the system sends a WM_HELP message to the owner.

            /// <summary>
            /// HAND, ERROR and STOP share one value, so reverse lookup or ToString cannot tell them
            /// apart. The same goes for the other aliased icons.
            /// </summary>
            MB_ICONHAND = 0x00000010,	//Same as MB_ICONERROR and MB_ICONSTOP.
            MB_ICONERROR = 0x00000010,	//A stop-sign icon appears in the message box.
            MB_ICONSTOP = 0x00000010,	//Same as MB_ICONERROR and MB_ICONHAND.

            MB_ICONQUESTION = 0x00000020,	//A question-mark icon appears in the message box.
            MB_ICONEXCLAMATION = 0x00000030,//An exclamation-point icon appears in the message box.

            MB_ICONWARNING = 0x00000030,	//Same as MB_ICONEXCLAMATION.
            MB_ICONASTERISK = 0x00000040,	//Same as MB_ICONINFORMATION.
            MB_ICONINFORMATION = 0x00000040,//The icon consisting of a lowercase letter i in a circle appears in the message box.


            MB_DEFBUTTON1 = 0x00000000,	//The first button is the default button.
            ///<remarks>
            ///
            ///MB_DEFBUTTON1 is the default unless MB_DEFBUTTON2, MB_DEFBUTTON3, or MB_DEFBUTTON4 is specified.
            ///
            ///</remarks>
            MB_DEFBUTTON2 = 0x00000100,	//The second button is the default button.
            MB_DEFBUTTON3 = 0x00000200,	//The third button is the default button.


            MB_RIGHT = 0x00080000,              //The text is right-justified.
            MB_RTLREADING = 0x00100000,	        //Displays message and caption text using right-to-left reading  order on Hebrew and Arabic systems.

            MB_SETFOREGROUND = 0x00010000,	//The message box becomes the foreground window.
            MB_TOPMOST = 0x00040000,	    //The message box is created with the WS_EX_TOPMOST window style.

            MB_DEFAULT_DESKTOP_ONLY = 0x00020000,//The desktop currently receiving input must be a default desktop; otherwise, the function fails. 
            ///<remarks>
            ///
            ///A default desktop is one an application runs on after the user logs on.
            ///
            ///</remarks>


            MB_SERVICE_NOTIFICATION = 0x00200000,	    //The caller is a service notifying the user of an event. The function displays a message box on the current active desktop, even if there is no user logged on to the computer.
            //Terminal Services:If the calling thread has an impersonation token, the function directs the message box to the session specified in the token.

            MB_APPLMODAL = 0x000000,
            ///<remarks>
            ///
            /// Application Modal
            ///
            /// The user must respond to the message box before continuing work in the window identified by the hWnd parameter. However, the user can move to the windows of other applications and work in those windows.
            ///
            /// Depending on the hierarchy of windows in the application, the user may be able to move to other windows within the application. All child windows of the parent of the window identified by the hWndparameter are automatically disabled, but pop-up windows are not.
            ///
            /// MB_APPLMODAL is the default if neither MB_SYSTEMMODAL nor MB_TASKMODAL is specified.
            ///
            ///</remarks>

            MB_SYSTEMMODAL = 0x000001000,
            ///<remarks>
            ///
            /// System Modal
            /// 
            /// All applications are suspended until the user responds to the message box. Unless the application specifies MB_ICONHAND, the message box does not become modal until after it is created.
            /// 
            ///</remarks>

            MB_TASKMODAL = 0x0002000
            ///<remarks>
            ///
            /// Task Modal
            /// 
            /// Same as MB_APPLMODAL except that all the top-level windows belonging to the current task are disabled if the hWnd parameter is NULL. Use this flag when the calling application or library does not have a window handle available but still needs to prevent input to other windows in the current application without suspending other applications.
            /// 
            ///</remarks>
        }

        /// <summary>
        /// structure of MessageBox
        /// </summary>
        public struct MSGBOXPARAMS
        {

            /// <summary>
            /// cbSize must be set to Marshal.SizeOf(typeof(MSGBOXPARAMS)) before the call, or
            /// MessageBoxIndirect fails.
            /// </summary>
            public uint cbSize;
            public IntPtr hwndOwner;
	        public IntPtr hInstance;
	        public String lpszText;
	        public String lpszCaption;
            public uint dwStyle;
            /// <summary>
            /// Read as a resource identifier in hInstance when MB_USERICON is set in dwStyle.
            /// </summary>
            public IntPtr lpszIcon;
	        public IntPtr dwContextHelpId;
	        /// <summary>
	        /// The delegate must stay referenced until the message box closes. If the garbage
	        /// collector collects it, a Help click calls freed code.
	        /// </summary>
	        public MsgBoxCallback lpfnMsgBoxCallback;
            public uint dwLanguageId;
        }

	    /// <summary>
	    /// The native callback receives a pointer to a HELPINFO; read it with HELPINFO.UnmarshalFrom.
	    /// </summary>
	    public delegate void MsgBoxCallback(IntPtr lpHelpInfo);
    }
}

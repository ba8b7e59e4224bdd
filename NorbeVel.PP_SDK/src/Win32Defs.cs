/*
 * Collects the Win32 window-message numbers used for window handling and data exchange, and the
 * two command ranges between SDK and pendant, each counting up by one from its first value. A
 * keypad-activation delegate type sits in a separate namespace.
 */
using System;

namespace PP_Controls
{
    public class Win32Defs
    {
        public const int WM_ACTIVATE = 0x0006;
        public const int WM_SETFOCUS = 0x0007;
        public const int WM_ENABLE = 0x000A;
        public const int WM_CLOSE = 0x0010;
        public const int WM_SHOWWINDOW = 0x0018;
        public const int WM_COPYDATA = 0x004A;

        /// <summary>Commands from the SDK to the pendant.</summary>
        public enum UIF2PPCommand
        {
            CREATE = 0x10000,
            CONTROL,
            CLOSE,
            AUTO_STATUS,
            STATUS_REQUEST,
            VERSION_REQUEST,
            CONTROL_REQUEST,
            KEY_MASK,
            /// <summary>
            /// Counting up from CREATE, KEYPAD_CALL equals 0x10008.
            /// </summary>
            KEYPAD_CALL
        }

        /// <summary>Commands from the pendant to the SDK.</summary>
        public enum PP2UIFCommand
        {
            STRING_MESSAGE_SEND = 0x20000,
            KEY_CODE_SEND,
            NUMERIC_VALUE_BUFFER_COPY,
            STRING_TABLE_SEND,
            VARIABLE_DATA_COPY,
            KEYPAD_DATA_COPY,
            /// <summary>
            /// Counting up from STRING_MESSAGE_SEND, HOLD_STRING_SEND equals 0x20006.
            /// </summary>
            HOLD_STRING_SEND
        }
    }
}

namespace WinCE.Forms
{
    public delegate void KeypadActivationDelegate(ushort type, ushort maxLen, string preset);
}

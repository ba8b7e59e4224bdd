/*
 * Declares the data exchanged with the pendant: alarm code pairs, general events that carry a text
 * or numeric payload and a priority, and pendant messages made of numeric values and coded texts.
 * MsgCodes takes its values from Win32Defs.PP2UIFCommand, so a received command number can be cast
 * straight to a message code. The small enums give where fields sit in the status buffer and which
 * values they take.
 */
using System;
using System.Collections.Generic;
using PP_Controls;

namespace NorbeVel.PP_SDK
{
    public struct ErrAlarmCode
    {
        public ushort code;
        public ushort subCode;
    }

    public enum Priority
    {
        super,
        hoch,
        mittel,
        niedrig
    }

    public class GeneralEventData
    {
        public uint code;
        public float[] data;
        public bool isText;
        public bool isInLanguageFile;
        public string text;
        public Priority priority;
    }

    public struct Msg
    {
        public ushort code;
        public string text;
    }

    public class MessageDataFromPP
    {
        public uint code;
        public ushort[] numeric;
        public List<Msg> msg;
    }

    /// <summary>
    /// Codes of the data the pendant sends; each equals the pendant command that carries it.
    /// </summary>
    public enum MsgCodes
    {
        /// <summary>
        /// With STRING_MESSAGE_SEND at 0x20000, these codes run from 0x20000 to 0x20006 in
        /// declaration order.
        /// </summary>
        ERR_MSG_SAO_CMD = (int)Win32Defs.PP2UIFCommand.STRING_MESSAGE_SEND,
        COMMON_STATE_CMD = (int)Win32Defs.PP2UIFCommand.KEY_CODE_SEND,
        STATUS_CMD = (int)Win32Defs.PP2UIFCommand.NUMERIC_VALUE_BUFFER_COPY,
        MANICODE_TBL_CMD = (int)Win32Defs.PP2UIFCommand.STRING_TABLE_SEND,
        COMMON_ERR_CMD = (int)Win32Defs.PP2UIFCommand.VARIABLE_DATA_COPY,
        OPUP_STATE_SAO_CMD = (int)Win32Defs.PP2UIFCommand.KEYPAD_DATA_COPY,
        COMMON_MSG_CMD = (int)Win32Defs.PP2UIFCommand.HOLD_STRING_SEND,
        /// <summary>
        /// 0x30000 lies outside the pendant command range, so it matches no received command.
        /// </summary>
        GEN_ORIGIN_APPLICATION = 0x30000
    }

    // Positions and codes in the 32-value status buffer (STATUS_CMD).
    public enum StatusNumericPositions { SAFTY_CH2 = 13 }

    public enum CyclePositionsAndCodes { CYC_CH2 = 14 }

    public enum LocALocBPositionsAndCodes { LOCOP_CH2 = 19 }

    public enum SecurityModeCH2 { OPERATION, EDIT, MANAGEMENT, MAINTENANCE }

    public enum CycModeCH2 { STEP = 1, CYCLE = 2, AUTO = 3 }

    public enum LocALocBCodes { AUTO_PLAY_A, AUTO_PLAY_B, AUTO_CALL_B, TEACH_PLAY_B, TEACH_CALL_B }
}

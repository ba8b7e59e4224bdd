/*
 * Turns typed controller calls into byte packets and back. Each Ypp method hands its arguments, in
 * wire order, to Request. Request writes them after a 16-byte header with the shared
 * MCArrayEditor, fills the header last once the payload length is known, and passes the packet to
 * MCCommand. The answer comes back as a Reply, a forward-only cursor that the calling method
 * drains in the order the payload is laid out. So the order of the Request arguments and of the
 * Reply reads is itself the protocol, and both helper objects live as long as the client and serve
 * every call.
 */
using System;
using System.Configuration;

namespace CyriBex
{
	/// <summary>
	/// Client of the robot controller. Each Ypp method sends one request through
	/// MCCommand.SendReceive and returns the reply's result code (0 = done, -1 = no reply); its
	/// out values come from the reply's payload.
	/// </summary>
	public class ZalleVo
	{
		/// <summary>
		/// Does every byte conversion for this client; the same instance goes to MCCommand and to
		/// every Reply, so requests and replies are coded by one object.
		/// </summary>
		private MCArrayEditor ArrayEditor;
		private MCCommand Command;

		public ZalleVo(bool online, string YcpIp, string YppIp)
		{
			ArrayEditor = new MCArrayEditor(true);
			// Built after the editor because MCCommand takes it; the two addresses pass through
			// untouched, including nulls from the settings constructor when a key is missing.
			Command = new MCCommand(ArrayEditor, YcpIp, YppIp);
		}

		/// <summary>
		/// Takes the addresses from the settings ControllerIP and PendantIP, else MCCommand's defaults.
		/// </summary>
		public ZalleVo(bool online)
			: this(online, ConfigurationManager.AppSettings["ControllerIP"], ConfigurationManager.AppSettings["PendantIP"])
		{
		}

		/// <summary>
		/// Packet: [0..1] command number, [2..3] command code, [10..11] payload length, payload
		/// from [16]: short/ushort 2 bytes, int/uint 4, a string and a zero byte, each int of an array.
		/// </summary>
		private Reply Request(ushort code, out int result, params object[] fields)
		{
			// Room for the 16-byte header plus up to 1008 payload bytes; the array is cut to its
			// used length further down, so the spare bytes are never sent.
			byte[] send = new byte[1024];
			// Payload starts after the header; index is passed by ref so each write moves it past
			// its own bytes, and it ends as the packet length.
			int index = 16;
			foreach (object field in fields)
			{
				// The tests go on each field's runtime type, which is the Ypp parameter's declared
				// type, so parameter types fix the widths: YppWriteIO's two uints make 8 payload
				// bytes. A null string or array passes no test and reaches the foreach, which
				// throws NullReferenceException; any other type throws InvalidCastException at the
				// array cast.
				if (field is short)
					ArrayEditor.ShortToByteArray(ref send, ref index, (short)field);
				else if (field is ushort)
					ArrayEditor.UShortToByteArray(ref send, ref index, (ushort)field);
				else if (field is int)
					ArrayEditor.IntegerToByteArray(ref send, ref index, (int)field);
				else if (field is uint)
					ArrayEditor.UIntegerToByteArray(ref send, ref index, (uint)field);
				else if (field is string)
				{
					ArrayEditor.StringToByteArrayStringCode(ref send, ref index, (string)field);
					// The skipped byte is still zero from the allocation, so it terminates the
					// string and the next field starts after it.
					index++;
				}
				else
					foreach (int value in (int[])field)
						ArrayEditor.IntegerToByteArray(ref send, ref index, value);
			}
			// Cuts the packet to header plus payload: for YppGetVarData, two ushorts give 16 + 4 =
			// 20 bytes.
			Array.Resize(ref send, index);
			// The header is written only now because the payload length is known only after every
			// field; bytes 4 to 9 and 12 to 15 stay zero.
			int header = 0;
			ArrayEditor.UShortToByteArray(ref send, ref header, Command.GetCommandID);
			ArrayEditor.UShortToByteArray(ref send, ref header, code);
			// Jumps to the length field; for the 20-byte YppGetVarData packet it holds 4.
			header = 10;
			ArrayEditor.UShortToByteArray(ref send, ref header, (ushort)(index - 16));

			byte[] receive;
			// The result code comes straight from SendReceive; a null receive becomes an empty
			// payload in Reply, so the out values fall back to zeros and empty strings.
			result = Command.SendReceive(send, out receive);
			return new Reply(ArrayEditor, receive);
		}

		/// <summary>
		/// Reads a reply's payload field by field; without a payload every field reads as empty.
		/// </summary>
		private class Reply
		{
			private MCArrayEditor ArrayEditor;
			private byte[] Data;
			/// <summary>
			/// Read cursor, starting at 0 and only ever moving forward, even on reads that find too
			/// few bytes.
			/// </summary>
			private int Index;

			public Reply(MCArrayEditor editor, byte[] data)
			{
				ArrayEditor = editor;
				Data = data ?? new byte[0];
			}

			/// <summary>
			/// Claims size bytes by moving the cursor first and checking afterwards, so a failed
			/// read still pushes Index past the end and every later fixed-size read also yields 0.
			/// With 3 bytes, Short reads bytes 0 and 1, then Int moves Index to 6 and returns 0.
			/// </summary>
			private bool Has(int size)
			{
				Index += size;
				return Index <= Data.Length;
			}

			public short Short()
			{
				// Index - 2 is where the just-claimed field starts.
				return Has(2) ? ArrayEditor.ByteArrayToShort(Data, Index - 2) : (short)0;
			}

			public ushort UShort()
			{
				return Has(2) ? ArrayEditor.ByteArrayToUshort(Data, Index - 2) : (ushort)0;
			}

			public int Int()
			{
				return Has(4) ? ArrayEditor.ByteArrayToInteger(Data, Index - 4) : 0;
			}

			public string String()
			{
				// Using >= also catches a cursor pushed past the end by an earlier failed read.
				if (Index >= Data.Length)
					return "";
				string value = ArrayEditor.ByteArrayStringCodeToString(Data, Index);
				// The cursor moves past the next zero byte whatever the editor decoded; with no
				// zero left it jumps to the end, so later reads give 0 or empty.
				int end = Array.IndexOf(Data, (byte)0, Index);
				Index = end < 0 ? Data.Length : end + 1;
				return value;
			}

			public ushort[] UShorts(int count)
			{
				// Reads exactly count values; those beyond the payload come out as 0, and a count
				// of 0 gives an empty array.
				ushort[] values = new ushort[count];
				for (int i = 0; i < count; i++)
					values[i] = UShort();
				return values;
			}

			public short[] Shorts()
			{
				// Takes every unread byte, two per value, so this must be the last read: 13 bytes
				// left give 6 values and the odd byte is dropped. Math.Max stops the size from
				// going negative, which would throw, when the cursor is already past the end.
				short[] values = new short[Math.Max(0, Data.Length - Index) / 2];
				for (int i = 0; i < values.Length; i++)
					values[i] = Short();
				return values;
			}

			public int[] Ints()
			{
				// Same as Shorts with four bytes per value: 10 bytes left give 2 values and 2
				// bytes stay unread.
				int[] values = new int[Math.Max(0, Data.Length - Index) / 4];
				for (int i = 0; i < values.Length; i++)
					values[i] = Int();
				return values;
			}
		}

		public int YppGetVarData(ushort dataType, ushort dataIndex, out int rData)
		{
			int result;
			// Sends two ushorts, 4 payload bytes, and reads the value as a 4-byte int.
			rData = Request(1, out result, dataType, dataIndex).Int();
			return result;
		}

		public int YppSetVarData(ushort dataType, ushort dataIndex, int sData)
		{
			int result;
			Request(2, out result, dataType, dataIndex, sData);
			return result;
		}

		public int YppGetPosVarData(ushort dataType, ushort dataIndex, out int[] rData)
		{
			int result;
			// Ints takes the rest of the reply, so the array's length follows the reply, not a
			// fixed axis count.
			rData = Request(3, out result, dataType, dataIndex).Ints();
			return result;
		}

		public int YppSetPosVarData(ushort dataType, ushort dataIndex, int[] sData)
		{
			int result;
			// Payload is the two ushorts and then each element as 4 bytes; an empty array sends
			// only the 4-byte prefix, and a null one throws in Request.
			Request(4, out result, dataType, dataIndex, sData);
			return result;
		}

		public int YppGetSVarInfo(ushort index, out string data)
		{
			int result;
			data = Request(5, out result, index).String();
			return result;
		}

		public int YppSetSVarInfo(ushort index, string data)
		{
			int result;
			// The string goes after the index with its zero byte, which is how the receiver finds
			// where it ends.
			Request(6, out result, index, data);
			return result;
		}

		public int YppReadIO(uint address, out ushort value)
		{
			int result;
			// The address goes out as a 4-byte uint, but the reply is read as a 2-byte ushort.
			value = Request(7, out result, address).UShort();
			return result;
		}

		public int YppWriteIO(uint address, uint value)
		{
			int result;
			// Address and value are both uint, so the payload is 8 bytes.
			Request(8, out result, address, value);
			return result;
		}

		public int YppGetAlarmStatus(out short status)
		{
			int result;
			status = Request(9, out result).Short();
			return result;
		}

		public int YppGetAlarmCode(out ushort errorNo, out ushort errorData, out ushort alarmNum,
			out ushort[] alarmNo, out ushort[] alarmData)
		{
			int result;
			// The reads below follow the reply layout: three ushorts, then all alarm codes, then
			// all their data values, not code and data in pairs. With alarmNum 2 the payload is 6
			// + 4 + 4 = 14 bytes; with no reply alarmNum reads 0 and both arrays are empty.
			Reply reply = Request(10, out result);
			errorNo = reply.UShort();
			errorData = reply.UShort();
			alarmNum = reply.UShort();
			alarmNo = reply.UShorts(alarmNum);
			alarmData = reply.UShorts(alarmNum);
			return result;
		}

		public int YppCancelError(out ushort errorNo)
		{
			int result;
			errorNo = Request(11, out result).UShort();
			return result;
		}

		public int YppResetAlarm(out ushort errorNo)
		{
			int result;
			errorNo = Request(12, out result).UShort();
			return result;
		}

		public int YppRefreshFileList(short extension)
		{
			int result;
			Request(13, out result, extension);
			return result;
		}

		/// <summary>
		/// Returns the number of files in the list, or the failed result.
		/// </summary>
		public int YppGetFileCount()
		{
			int result;
			// The count is read even on failure but returned only when result is 0: a payload of 5
			// with result 0 gives 5, and no reply gives -1.
			int count = Request(14, out result).Int();
			return result == 0 ? count : result;
		}

		public int YppGetFileName(int index, out string jobName)
		{
			int result;
			// Unlike most indexes here, the file index goes out as a 4-byte int.
			jobName = Request(15, out result, index).String();
			return result;
		}

		public int YppGetJobData(string jobName, out short[] sysTimeData)
		{
			int result;
			// All shorts left in the reply become sysTimeData.
			sysTimeData = Request(16, out result, jobName).Shorts();
			return result;
		}

		public int YppDeleteJob(string jobName, out ushort errorNo)
		{
			int result;
			errorNo = Request(17, out result, jobName).UShort();
			return result;
		}

		public int YppLoadFile(int media, string path, string fileName)
		{
			int result;
			// Payload is a 4-byte media value, then path and fileName as two separately terminated
			// strings.
			Request(18, out result, media, path, fileName);
			return result;
		}

		public int YppSaveFile(int media, string path, string fileName)
		{
			int result;
			Request(19, out result, media, path, fileName);
			return result;
		}

		public int YppStartJob(short taskNo, string jobName, out ushort errorNo)
		{
			int result;
			// taskNo goes out as 2 bytes ahead of the terminated job name; the reply's first
			// ushort becomes errorNo.
			errorNo = Request(20, out result, taskNo, jobName).UShort();
			return result;
		}

		public int YppHold(short hold, out ushort errorNo)
		{
			int result;
			errorNo = Request(21, out result, hold).UShort();
			return result;
		}

		public int YppWaitForJobEnd(short taskNo, short waitTime, out ushort errorNo)
		{
			int result;
			errorNo = Request(22, out result, taskNo, waitTime).UShort();
			return result;
		}

		public int YppGetCurrentJob(short taskNo, out ushort lineNo, out ushort stepNo, out string jobName)
		{
			int result;
			Reply reply = Request(23, out result, taskNo);
			lineNo = reply.UShort();
			stepNo = reply.UShort();
			// The name is read last, after the two ushorts, matching the reply order.
			jobName = reply.String();
			return result;
		}

		public int YppSetCurrentJob(ushort lineNo, string jobName, out ushort errorNo)
		{
			int result;
			// lineNo is sent as a ushort, not as a short like the task numbers.
			errorNo = Request(24, out result, lineNo, jobName).UShort();
			return result;
		}

		public int YppGetMasterJob(short taskNo, out string jobName)
		{
			int result;
			jobName = Request(25, out result, taskNo).String();
			return result;
		}

		public int YppSetMasterJob(short taskNo, string jobName, out ushort errorNo)
		{
			int result;
			errorNo = Request(26, out result, taskNo, jobName).UShort();
			return result;
		}

		public int YppGetPlayStatus(out short start, out short hold)
		{
			int result;
			Reply reply = Request(27, out result);
			start = reply.Short();
			hold = reply.Short();
			return result;
		}

		public int YppGetMode(out short mode, out short remote)
		{
			int result;
			Reply reply = Request(28, out result);
			mode = reply.Short();
			remote = reply.Short();
			return result;
		}

		public int YppGetCycle(out short cycle)
		{
			int result;
			cycle = Request(29, out result).Short();
			return result;
		}

		public int YppSetCycle(short cycle, out ushort errorNo)
		{
			int result;
			errorNo = Request(30, out result, cycle).UShort();
			return result;
		}

		public int YppGetServoPower(out short power)
		{
			int result;
			power = Request(31, out result).Short();
			return result;
		}

		public int YppSetServoPower(short power, out ushort errorNo)
		{
			int result;
			errorNo = Request(32, out result, power).UShort();
			return result;
		}

		public int YppGetJogCoord(out short jogCoord)
		{
			int result;
			jogCoord = Request(33, out result).Short();
			return result;
		}

		public int YppGetJogSpeed(out short jogSpeed)
		{
			int result;
			jogSpeed = Request(34, out result).Short();
			return result;
		}

		public int YppGetSpecialOpStatus(out short specialOpStatus)
		{
			int result;
			specialOpStatus = Request(35, out result).Short();
			return result;
		}

		public int YppGetSystemTime(short timeType, out short[] sysTimeData, out int elapsedTime)
		{
			int result;
			// elapsedTime must be read before Shorts, which would otherwise swallow its 4 bytes as
			// two shorts.
			Reply reply = Request(36, out result, timeType);
			elapsedTime = reply.Int();
			sysTimeData = reply.Shorts();
			return result;
		}

		public int YppGetCartPos(uint controlGroup, out int[] pos, out short config)
		{
			int result;
			Reply reply = Request(37, out result, controlGroup);
			// config sits ahead of the positions; reading Ints first would consume it and leave
			// config at 0.
			config = reply.Short();
			pos = reply.Ints();
			return result;
		}

		public int YppGetCartPosEx(short robotNo, short frame, short toolNo, out int[] pos, out short config)
		{
			int result;
			// Three shorts, 6 payload bytes, select robot, frame and tool.
			Reply reply = Request(38, out result, robotNo, frame, toolNo);
			config = reply.Short();
			pos = reply.Ints();
			return result;
		}

		public int YppGetPulsePos(uint controlGroup, out int[] pos)
		{
			int result;
			pos = Request(39, out result, controlGroup).Ints();
			return result;
		}

		public int YppGetFBPulsePos(uint controlGroup, out int[] pos)
		{
			int result;
			pos = Request(40, out result, controlGroup).Ints();
			return result;
		}

		public int YppGetFBSpeed(uint controlGroup, out int[] speed)
		{
			int result;
			speed = Request(41, out result, controlGroup).Ints();
			return result;
		}

		public int YppGetServoSpeed(uint controlGroup, out int[] speed)
		{
			int result;
			speed = Request(42, out result, controlGroup).Ints();
			return result;
		}

		public int YppGetTorque(uint controlGroup, out int[] torquePercent)
		{
			int result;
			torquePercent = Request(43, out result, controlGroup).Ints();
			return result;
		}

		public int YppMOVJ(uint controlGroup, int speed, short frame, short config, short toolNo,
			int[] pos, out ushort errorNo)
		{
			int result;
			// Argument order is wire order: 4 + 4 + 2 + 2 + 2 = 14 bytes, then 4 per element of
			// pos; 7 values give 42 payload bytes, a 58-byte packet.
			errorNo = Request(44, out result, controlGroup, speed, frame, config, toolNo, pos).UShort();
			return result;
		}

		public int YppMOVL(uint controlGroup, int speed, short vType, short frame, short config,
			short toolNo, int[] pos, out ushort errorNo)
		{
			int result;
			// Like YppMOVJ with vType as an extra short after speed, so 16 bytes come before pos.
			errorNo = Request(45, out result, controlGroup, speed, vType, frame, config, toolNo, pos).UShort();
			return result;
		}

		public int YppIMOV(uint controlGroup, int speed, short vType, short frame, short toolNo,
			int[] pos, out ushort errorNo)
		{
			int result;
			// No config field here, so 14 bytes come before pos.
			errorNo = Request(46, out result, controlGroup, speed, vType, frame, toolNo, pos).UShort();
			return result;
		}

		public int YppPulseMOVJ(uint controlGroup, int speed, short toolNo, int[] pos, out ushort errorNo)
		{
			int result;
			// group, speed and toolNo take 10 bytes before pos.
			errorNo = Request(47, out result, controlGroup, speed, toolNo, pos).UShort();
			return result;
		}

		public int YppPulseMOVL(uint controlGroup, int speed, short vType, short toolNo, int[] pos,
			out ushort errorNo)
		{
			int result;
			// vType sits between speed and toolNo, so 12 bytes come before pos.
			errorNo = Request(48, out result, controlGroup, speed, vType, toolNo, pos).UShort();
			return result;
		}
	}
}

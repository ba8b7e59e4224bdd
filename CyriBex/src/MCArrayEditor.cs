/*
 * Converts integers and zero-terminated strings to and from byte buffers, using one byte order
 * chosen at construction. The writers turn a value into a fixed-width hex string and split it into
 * bytes. They advance a shared ref index, so calls can be chained to lay out a packet field by
 * field. The readers take a buffer and an offset and rebuild the value.
 */
using System;

namespace CyriBex
{
	internal class MCArrayEditor
	{
		/// <summary>
		/// True puts the most significant byte first, for both writing and reading; false puts the
		/// least significant byte first.
		/// </summary>
		private bool EndianData;
		public MCArrayEditor(bool Endian)
		{
			EndianData = Endian;
		}

		public void UShortToByteArray(ref byte[] Array,ref int Index,ushort Value)
		{
			byte[] ArrayByte = new byte[2];

			// Four hex digits keep exactly two bytes; a negative short converts as its
			// two's-complement form, so -1 gives "ffff".
			StringToByteArray(ref ArrayByte,Convert.ToString(Value,16).PadLeft(4,'0'));
			for(int i=0;i<ArrayByte.Length;i++)
			{
				Array[Index] = ArrayByte[i];
				Index += 1;
			}
		}
		public void ShortToByteArray(ref byte[] Array,ref int Index,short Value)
		{
			byte[] ArrayByte = new byte[2];
			
			StringToByteArray(ref ArrayByte,Convert.ToString(Value,16).PadLeft(4,'0'));
			for(int i=0;i<ArrayByte.Length;i++)
			{
				Array[Index] = ArrayByte[i];
				Index += 1;
			}
		}
		public void UIntegerToByteArray(ref byte[] Array,ref int Index,uint Value)
		{
			byte[] ArrayByte = new byte[4];

			StringToByteArray(ref ArrayByte,Convert.ToString(Value,16).PadLeft(8,'0'));
			for(int i=0;i<ArrayByte.Length;i++)
			{
				Array[Index] = ArrayByte[i];
				Index += 1;
			}
		}
		public void IntegerToByteArray(ref byte[] Array,ref int Index,int Value)
		{
			byte[] ArrayByte = new byte[4];

			StringToByteArray(ref ArrayByte,Convert.ToString(Value,16).PadLeft(8,'0'));
			for(int i=0;i<ArrayByte.Length;i++)
			{
				Array[Index] = ArrayByte[i];
				Index += 1;
			}
		}
		/// <summary>
		/// Reads two hex digits per byte. For "1234", big order yields 12, 34, while little order
		/// starts at the last pair and yields 34, 12.
		/// </summary>
		public void StringToByteArray(ref byte[] Array,string Value)
		{
			int index=0;
			
			if(!EndianData)
				index = Value.Length-2;

			for(int i=0;i<Array.Length;i++)
			{
				Array[i] = System.Convert.ToByte(Value.Substring(index,2),16);
				if(EndianData)
					index += 2;
				else
					index -= 2;

				if(index<0)
					break;

				if(index==Value.Length)
					return;
			}
		}
		public ushort ByteArrayToUshort(byte[] Array,int Index)
		{
			ushort Int=0;
			if(EndianData)
				Int = (ushort)(Array[Index]*256 + Array[Index+1]);
			else
				Int = (ushort)(Array[Index+1]*256 + Array[Index]);
			return Int;
		}
		public short ByteArrayToShort(byte[] Array,int Index)
		{
			short Int=0;
			if(EndianData)
				Int = (short)(Array[Index]*256 + Array[Index+1]);
			else
				Int = (short)(Array[Index+1]*256 + Array[Index]);
			return Int;
		}
		public uint ByteArrayToUInteger(byte[] Array,int Index)
		{
			uint Int=0;
			// In big order the walk starts at the last byte, with weight 1, and moves back; bytes
			// 00 00 01 02 give 258.
			int NumArr=Index;

			if(EndianData)
				NumArr += 3;

			for(byte i=0;i<4;i++)
			{
				Int += (uint)(Array[NumArr]*Math.Pow(256,i));
				if(EndianData)
					NumArr -= 1;
				else
					NumArr += 1;
			}
			return Int;
		}
		public int ByteArrayToInteger(byte[] Array,int Index)
		{
			int Int=0;
			int NumArr=Index;

			if(EndianData)
				NumArr += 3;

			for(byte i=0;i<4;i++)
			{
				// Through uint, so a top byte of 0x80 or more wraps to a negative value.
				Int += (int)(uint)(Array[NumArr]*Math.Pow(256,i));
				if(EndianData)
					NumArr -= 1;
				else
					NumArr += 1;
			}
			return Int;
		}	

		public void StringToByteArrayStringCode(ref byte[] Array,ref int Index,string Value)
		{
			byte[] ArrayByte = new byte[Array.Length];
			// Code page 0 selects the default encoding; the preallocated buffer is replaced by the
			// encoded bytes.
			ArrayByte = System.Text.Encoding.GetEncoding(0).GetBytes(Value);

			for(byte i=0;i<ArrayByte.Length;i++)
			{
				Array[Index]=ArrayByte[i];
				++Index;
			}
			// A zero terminator is written only when space remains, and Index is left on the
			// terminator rather than past it.
			if(Index<Array.Length)
				Array[Index] = 0x00;

		}
		public string ByteArrayStringCodeToString(byte[] Array,int Index)
		{
			string Value = "";
			int Length=0;

			// The string ends at the first zero byte or at the end of the buffer.
			for(int i=Index;i<Array.Length;i++)
			{
				if(Array[i]==0x00)
					break;
				Length++;
			}
			Value = System.Text.Encoding.GetEncoding(0).GetString(Array, Index, Length);

			return Value;
		}

	}
}

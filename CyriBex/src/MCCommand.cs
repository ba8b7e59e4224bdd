/*
 * Runs one request-reply exchange over UDP with a device at a configurable address. SendReceive
 * opens a fresh socket wrapper, sends the request and advances the shared command counter. It then
 * hands off to ReceiveResult, which waits for a reply whose first six bytes echo the request and
 * unpacks its result code and payload. A return of -1 means nothing usable came back.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace CyriBex
{
	internal class MCCommand
	{
		private const ushort _MaxCommandID=65535;
		
		private UDP _UDP=null;

		/// <summary>
		/// Advanced only after a successful send, and wraps from 65535 back to 1, so zero is never
		/// used; GetCommandID therefore reports the value after the last send.
		/// </summary>
		private ushort _CommandID=0x0001;
	
		private MCArrayEditor ArrayEditor;
		private string YcpIPAddr="10.0.0.2";
		private string YppIPAddr="10.0.0.4";
	
		public MCCommand(MCArrayEditor Array,string YcpIp,string YppIp)
		{
			ArrayEditor=Array;
			// A null address falls back to the default; the second address is stored as given.
			YcpIPAddr=YcpIp ?? YcpIPAddr;
			YppIPAddr=YppIp;
			Initialize();
		}

		/// <summary>
		/// Инициализация класса для работы с UDP по заданному адресу
		/// </summary>
		private void Initialize()
		{
			IPAddress IPAdrr = IPAddress.Parse(YcpIPAddr); 
			_UDP = new UDP(IPAdrr,0x272D,0x272C);//(10029,10028);
		}

		public ushort GetCommandID
		{
			get{return _CommandID;}
		}

		/// <summary>
		/// Функция выполняет команду
		/// </summary>
		/// <param name="Send"></param>
		/// <param name="Receive"></param>
		/// <returns></returns>
		public int SendReceive(byte[] Send,out byte[] Receive)
		{
			int Result = -1;
			Receive=null;
			// A new UDP object is built for every exchange and closed afterwards.
			Initialize();

			try
			{
				if(_UDP.SendByteArray(Send))
				{
				
					if(_CommandID<_MaxCommandID)
						_CommandID+=1;
					else
						_CommandID=0x0001;

					Result = ReceiveResult(Send,out Receive);
				}
			}
			catch{Receive=null;Result=-1;}
			
			_UDP.Close();
			_UDP=null;
			return Result;
		}

		/// <summary>
		/// Функция обрабатывает полученный ответ
		/// </summary>
		/// <param name="Send"></param>
		/// <param name="Receive"></param>
		/// <returns></returns>
		private int ReceiveResult(byte[] Send,out byte[] Receive)
		{
			int Result = -1;
			Receive=null;
			try
			{
				byte[] arr = _UDP.ReceiveByteArray();
				bool Match = false;
				// Up to ten tries with 10 ms pauses; a null or non-matching reply is discarded and
				// the next one read.
				for(byte Attempt=0;Attempt<10;Attempt++)
				{
					for(byte i=0;i<6;i++)
					{
						if(arr==null || arr[i]!=Send[i])
						{
							arr = _UDP.ReceiveByteArray();
							Match = false;
							break;
						}
						Match = true;
					}
					if(Match)
						break;
					System.Threading.Thread.Sleep(10);
				}
				if(arr!=null && Match)
				{
					// Length sits at offset 10, the result at 12–15 and the payload from 16. The
					// length covers the four result bytes, so a length of 10 yields 6 payload
					// bytes, and 4 or less leaves Receive null.
					ushort LengthSegment = ArrayEditor.ByteArrayToUshort(arr,10);
					Result = ArrayEditor.ByteArrayToInteger(arr,12);
					if(LengthSegment-4>0)
					{
						Receive = new byte[LengthSegment-4];
						Array.Copy(arr,16,Receive,0,LengthSegment-4);
					}
				}
			}
			catch
			{}
			return Result;
		}


	}
}

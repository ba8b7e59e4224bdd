// Stand-in for the robot controller, which cannot be had here. It answers the SDK's UDP
// requests on 127.0.0.1 port 10029 and keeps real state: variables, positions, IO, jobs loaded
// from disk, play status, errors and alarms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
	public class RobotController : IDisposable
	{
		public const int Port = 10029;
		private const int NotFound = 2040;

		private readonly UdpClient socket;
		private readonly object state = new object();
		private readonly DateTime started = DateTime.Now;

		private readonly Dictionary<int, int> variables = new Dictionary<int, int>();
		private readonly Dictionary<int, int[]> positionVariables = new Dictionary<int, int[]>();
		private readonly Dictionary<int, string> stringVariables = new Dictionary<int, string>();
		private readonly Dictionary<uint, ushort> io = new Dictionary<uint, ushort>();
		private readonly Dictionary<uint, int[]> positions = new Dictionary<uint, int[]>();
		private readonly Dictionary<uint, short> configs = new Dictionary<uint, short>();
		private readonly Dictionary<string, byte[]> jobs = new Dictionary<string, byte[]>();
		private readonly Dictionary<string, DateTime> loadTimes = new Dictionary<string, DateTime>();
		private List<string> fileList = new List<string>();
		private readonly string[] currentJob = Enumerable.Repeat("", 16).ToArray();
		private readonly ushort[] currentLine = new ushort[16];
		private readonly string[] masterJob = Enumerable.Repeat("", 16).ToArray();
		private readonly List<ushort[]> alarms = new List<ushort[]>();
		private ushort errorNo;
		private short servoPower, cycle, mode, remote, jogCoord, jogSpeed, specialOpStatus, start, hold;

		public RobotController()
		{
			socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
			new Thread(Serve) { IsBackground = true, Name = "Controller" }.Start();
		}

		public static void Main()
		{
			new RobotController();
			Console.WriteLine("Controller stand-in answering on 127.0.0.1:" + Port);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Dispose()
		{
			socket.Close();
		}

		/// <summary>Records an alarm until ResetAlarm.</summary>
		public void RaiseAlarm(ushort code, ushort subCode)
		{
			lock (state)
				alarms.Add(new[] { code, subCode });
		}

		private void Serve()
		{
			while (true)
			{
				IPEndPoint sender = null;
				byte[] request;
				try
				{
					request = socket.Receive(ref sender);
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException)
				{
					continue;
				}
				Writer reply = new Writer();
				int result;
				lock (state)
					try
					{
						result = Answer(request, reply);
					}
					catch (Exception)
					{
						// A real controller answers a request it cannot serve with a failure.
						reply = new Writer();
						result = -1;
					}
				byte[] packet = new byte[16 + reply.Bytes.Count];
				Array.Copy(request, packet, 6);
				Writer header = new Writer();
				header.Short(4 + reply.Bytes.Count);
				header.Int(result);
				header.Bytes.CopyTo(packet, 10);
				reply.Bytes.CopyTo(packet, 16);
				socket.Send(packet, packet.Length, sender);
			}
		}

		/// <summary>Answers one request: fills the reply's payload and returns the result code.</summary>
		private int Answer(byte[] request, Writer reply)
		{
			Reader r = new Reader(request);
			int code = r.UShort(2);
			switch (code)
			{
				case 1:
					reply.Int(Get(variables, Key(r.UShort(), r.UShort()), 0));
					return 0;
				case 2:
					variables[Key(r.UShort(), r.UShort())] = r.Int();
					return 0;
				case 3:
					reply.Ints(Get(positionVariables, Key(r.UShort(), r.UShort()), new int[10]));
					return 0;
				case 4:
					positionVariables[Key(r.UShort(), r.UShort())] = r.Ints();
					return 0;
				case 5:
					reply.String(Get(stringVariables, r.UShort(), ""));
					return 0;
				case 6:
					stringVariables[r.UShort()] = r.String();
					return 0;
				case 7:
					reply.Short(Get(io, r.UInt(), (ushort)0));
					return 0;
				case 8:
					io[r.UInt()] = (ushort)r.UInt();
					return 0;
				case 9:
					reply.Short((errorNo != 0 ? 1 : 0) | (alarms.Count > 0 ? 2 : 0));
					return 0;
				case 10:
					reply.Short(errorNo);
					reply.Short(0);
					reply.Short(alarms.Count);
					alarms.ForEach(a => reply.Short(a[0]));
					alarms.ForEach(a => reply.Short(a[1]));
					return 0;
				case 11:
					errorNo = 0;
					reply.Short(0);
					return 0;
				case 12:
					alarms.Clear();
					reply.Short(0);
					return 0;
				case 13:
					string extension = r.Short() == 1 ? ".JBI" : ".JBR";
					fileList = jobs.Keys.Where(j => j.EndsWith(extension)).OrderBy(j => j).ToList();
					return 0;
				case 14:
					reply.Int(fileList.Count);
					return 0;
				case 15:
					int index = r.Int();
					if (index < 0 || index >= fileList.Count)
						return NotFound;
					reply.String(fileList[index]);
					return 0;
				case 16:
					string job = FindJob(r.String());
					if (job == null)
						return Fail(reply);
					DateTime t = loadTimes[job];
					reply.Shorts(t.Year, t.Month, t.Day, t.Hour, t.Minute, t.Second);
					return 0;
				case 17:
					job = FindJob(r.String());
					if (job == null)
						return Fail(reply);
					jobs.Remove(job);
					reply.Short(0);
					return 0;
				case 18:
					r.Int();
					string file = r.String() + r.String();
					if (!File.Exists(file))
						return NotFound;
					string name = Path.GetFileName(file.Replace('\\', '/')).ToUpper();
					jobs[name] = File.ReadAllBytes(file);
					loadTimes[name] = DateTime.Now;
					return 0;
				case 19:
					r.Int();
					string path = r.String();
					job = FindJob(r.String());
					if (job == null)
						return Fail(reply);
					File.WriteAllBytes(path + job, jobs[job]);
					return 0;
				case 20:
					int task = r.Short();
					job = FindJob(r.String());
					if (job == null)
						return Fail(reply);
					currentJob[task] = Path.GetFileNameWithoutExtension(job);
					currentLine[task] = 0;
					start = 1;
					hold = 0;
					reply.Short(0);
					return 0;
				case 21:
					hold = r.Short();
					reply.Short(0);
					return 0;
				case 22:
					start = 0;
					reply.Short(0);
					return 0;
				case 23:
					task = r.Short();
					reply.Short(currentLine[task]);
					reply.Short(0);
					reply.String(currentJob[task]);
					return 0;
				case 24:
					ushort line = r.UShort();
					name = r.String();
					if (FindJob(name) == null)
						return Fail(reply);
					currentJob[0] = name;
					currentLine[0] = line;
					reply.Short(0);
					return 0;
				case 25:
					reply.String(masterJob[r.Short()]);
					return 0;
				case 26:
					task = r.Short();
					name = r.String();
					if (FindJob(name) == null)
						return Fail(reply);
					masterJob[task] = name;
					reply.Short(0);
					return 0;
				case 27:
					reply.Short(start);
					reply.Short(hold);
					return 0;
				case 28:
					reply.Short(mode);
					reply.Short(remote);
					return 0;
				case 29:
					reply.Short(cycle);
					return 0;
				case 30:
					cycle = r.Short();
					reply.Short(0);
					return 0;
				case 31:
					reply.Short(servoPower);
					return 0;
				case 32:
					servoPower = r.Short();
					reply.Short(0);
					return 0;
				case 33:
					reply.Short(jogCoord);
					return 0;
				case 34:
					reply.Short(jogSpeed);
					return 0;
				case 35:
					reply.Short(specialOpStatus);
					return 0;
				case 36:
					DateTime now = DateTime.Now;
					reply.Int((int)(now - started).TotalSeconds);
					reply.Shorts(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
					return 0;
				case 37:
				case 38:
					uint group = code == 37 ? r.UInt() : (uint)r.Short();
					reply.Short(Get(configs, group, (short)0));
					reply.Ints(Position(group));
					return 0;
				case 39:
				case 40:
					reply.Ints(Position(r.UInt()));
					return 0;
				case 41:
				case 42:
				case 43:
					r.UInt();
					// Every group reports twelve zeros in this stub, whatever moves were made,
					// whereas a real controller reports values that follow its moving axes.
					reply.Ints(new int[12]);
					return 0;
				case 44:
				case 45:
				case 46:
				case 47:
				case 48:
					Move(code, r);
					reply.Short(0);
					return 0;
				default:
					return -1;
			}
		}

		/// <summary>
		/// MOVJ, MOVL, PulseMOVJ and PulseMOVL go to pos; IMOV adds pos. MOVJ and MOVL keep their config.
		/// </summary>
		private void Move(int code, Reader r)
		{
			uint group = r.UInt();
			// The speed argument is read and dropped, and the loop below sets the new position at
			// once; a real controller drives the axes there over time at the given speed.
			r.Int();
			if (code == 45 || code == 46 || code == 48)
				r.Short();
			short config = 0;
			if (code == 44 || code == 45)
			{
				r.Short();
				config = r.Short();
				configs[group] = config;
			}
			else if (code == 46)
				r.Short();
			r.Short();
			int[] pos = r.Ints();
			int[] current = Position(group);
			for (int i = 0; i < Math.Min(pos.Length, current.Length); i++)
				current[i] = code == 46 ? current[i] + pos[i] : pos[i];
		}

		private int[] Position(uint group)
		{
			if (!positions.ContainsKey(group))
				positions[group] = new int[12];
			return positions[group];
		}

		/// <summary>A job named without its extension is found as .JBI, then as .JBR.</summary>
		private string FindJob(string name)
		{
			name = name.ToUpper();
			foreach (string candidate in new[] { name, name + ".JBI", name + ".JBR" })
				if (jobs.ContainsKey(candidate))
					return candidate;
			return null;
		}

		/// <summary>A missing job: records error 2040 until CancelError.</summary>
		private int Fail(Writer reply)
		{
			errorNo = NotFound;
			reply.Short(NotFound);
			return NotFound;
		}

		private static int Key(ushort type, ushort index)
		{
			return type << 16 | index;
		}

		private static V Get<K, V>(Dictionary<K, V> map, K key, V otherwise)
		{
			V value;
			return map.TryGetValue(key, out value) ? value : otherwise;
		}

		/// <summary>Reads a request's fields, big-endian, from offset 16.</summary>
		private class Reader
		{
			private readonly byte[] data;
			private readonly int end;
			private int index = 16;

			public Reader(byte[] data)
			{
				this.data = data;
				end = Math.Min(data.Length, 16 + UShort(10));
			}

			public ushort UShort(int at)
			{
				return (ushort)(data[at] << 8 | data[at + 1]);
			}

			public ushort UShort()
			{
				index += 2;
				return UShort(index - 2);
			}

			public short Short()
			{
				return (short)UShort();
			}

			public uint UInt()
			{
				return (uint)(UShort() << 16 | UShort());
			}

			public int Int()
			{
				return (int)UInt();
			}

			public string String()
			{
				int zero = Array.IndexOf(data, (byte)0, index, end - index);
				int length = (zero < 0 ? end : zero) - index;
				string value = Encoding.GetEncoding(0).GetString(data, index, length);
				index += length + 1;
				return value;
			}

			public int[] Ints()
			{
				int[] values = new int[Math.Max(0, end - index) / 4];
				for (int i = 0; i < values.Length; i++)
					values[i] = Int();
				return values;
			}
		}

		/// <summary>Writes a reply's payload, big-endian.</summary>
		private class Writer
		{
			public readonly List<byte> Bytes = new List<byte>();

			public void Short(int value)
			{
				Bytes.Add((byte)(value >> 8));
				Bytes.Add((byte)value);
			}

			public void Int(int value)
			{
				Short(value >> 16);
				Short(value);
			}

			public void String(string value)
			{
				Bytes.AddRange(Encoding.GetEncoding(0).GetBytes(value));
				Bytes.Add(0);
			}

			public void Shorts(params int[] values)
			{
				foreach (int value in values)
					Short(value);
			}

			public void Ints(int[] values)
			{
				foreach (int value in values)
					Int(value);
			}
		}
	}
}

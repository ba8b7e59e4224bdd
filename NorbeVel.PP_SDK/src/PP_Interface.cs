/*
 * Wraps a controller connection behind one process-wide instance, and also acts as a hidden
 * message window that trades WM_COPYDATA packets with a host window. A caller first creates the
 * instance through one of the two initialising Exemplar overloads. That stores the host handle,
 * opens the controller connection, announces this window's handle to the host and starts a
 * periodic licence check; later code fetches the instance with the parameterless Exemplar.
 * Controller calls are range-checked, serialised on m_lock, and turn any nonzero status into an
 * exception. Outgoing host commands share the m_sendData buffer and go out through
 * SendMessageCopyDataStruct, while incoming WM_COPYDATA is decoded in SendToInputModule and
 * delivered through the ReceivedMsg event.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;
using System.Collections.Generic;
using CyriBex;
using PP_Controls;
using LicServer;


namespace NorbeVel.PP_SDK
{
	/// <summary>
	/// Window that exchanges WM_COPYDATA with the pendant host window, and wraps the ZalleVo
	/// calls. Every controller call takes m_lock, so calls from several threads reach the
	/// controller one at a time.
	/// </summary>
	public class PP_Interface : MessageWindow
	{
		/// <summary>
		/// Backing delegate for the static LicenseChecked event; the licence checker receives its
		/// value as it stands when the constructor runs.
		/// </summary>
		private static LicenseCheckedDelegate Anmeldung;
		private ZalleVo robot;
		private Form m_mainFrame;
		/// <summary>
		/// Shared by every Send* method, each of which fills all three fields, allocates lpData,
		/// sends and frees lpData again; no lock covers this field.
		/// </summary>
		private CopyDataStruct m_sendData;
		/// <summary>
		/// Descriptor of the last WM_COPYDATA received; its lpData points into the sender's buffer
		/// and is read only while WndProc is handling that message.
		/// </summary>
		private CopyDataStruct m_recvData;
		/// <summary>
		/// Target window of every outgoing SendMessage, so it must be assigned before
		/// SendCreateCommand runs.
		/// </summary>
		private IntPtr m_handleYppWnd;

		[DllImport("coredll.dll", EntryPoint = "SendMessage")]
		private static extern int SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

		/// <summary>
		/// Add and remove are synchronized on the type because the event is static. Handlers must
		/// be added before an initialising Exemplar call: the licence checker is handed the
		/// delegate value current at that moment, and delegates are immutable, so later additions
		/// never reach it.
		/// </summary>
		public static event LicenseCheckedDelegate LicenseChecked
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				Anmeldung += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				Anmeldung -= value;
			}
		}
		/// <summary>
		/// Serialises every controller call; C# locks are re-entrant, so a method holding it can
		/// call another wrapper that takes it again on the same thread.
		/// </summary>
		private readonly object m_lock = new object();

		/// <summary>
		/// The host handle is stored before SendCreateCommand, which addresses that handle. The
		/// first licence check runs synchronously inside the LicenseCheck constructor, so a failing
		/// result already requests Application.Exit before Exemplar returns.
		/// </summary>
		private PP_Interface(Form mainFrame, IntPtr YppHandle, string ControllerIP, string PendantIP)
		{
			this.Text = "PP_API";
			m_mainFrame = mainFrame;
			m_handleYppWnd = YppHandle;
			robot = new ZalleVo(false, ControllerIP, PendantIP);		// offline con.
			SendCreateCommand();

			// The LicenseCheck instance is not kept in a field; its own Forms timer repeats the
			// check every 60 seconds.
			new LicenseCheck(60, Anmeldung);
		}

		/// <summary>
		/// Same steps as the other constructor, but the controller object is created without
		/// controller and pendant addresses.
		/// </summary>
		private PP_Interface(Form mainFrame, IntPtr YppHandle)
		{
			this.Text = "PP_API";
			m_mainFrame = mainFrame;
			m_handleYppWnd = YppHandle;
			robot = new ZalleVo(false);		// offline con.
			SendCreateCommand();

			new LicenseCheck(60, Anmeldung);
		}

		/// <summary>
		/// Relays a licence result to whatever handlers Anmeldung holds at the time of the call,
		/// and does nothing when it holds none.
		/// </summary>
		void LicenseCheckedEvent_Handler(object sender, LicenseCheckEventArgs args)
		{
			if (Anmeldung != null)
				Anmeldung(sender, args);
		}

		/// <summary>
		/// User must set initial property values.
		/// </summary>
		/// <returns></returns>
		public static PP_Interface Exemplar(Form mainFrame, IntPtr YppHandle, string ControllerIP,
			string PendantIP)
		{
			// Only the first initialising call, through either overload, creates the instance; any
			// later call throws ArgumentException, so the controller connection, the CREATE
			// message and the licence timer happen once per process.
			if (m_exemplar == null)
			{
				m_exemplar = new PP_Interface(mainFrame, YppHandle, ControllerIP, PendantIP);
			}
			else
			{
				throw new ArgumentException(
					"PP_Interface is already initialised (user other overloaded Exemplar method)");
			}

			return m_exemplar;
		}

		/// <summary>
		/// Initialising overload without IP addresses; it shares m_exemplar with the other
		/// overload, so calling both also throws.
		/// </summary>
		public static PP_Interface Exemplar(Form mainFrame, IntPtr YppHandle)
		{
			if (m_exemplar == null)
			{
				m_exemplar = new PP_Interface(mainFrame, YppHandle);
			}
			else
			{
				throw new ArgumentException(
					"PP_Interface is already initialised (user other overloaded Exemplar method)");
			}

			return m_exemplar;
		}

		/// <summary>
		/// Use this method to obtain the interface DLL object (must have been initialised first).
		/// </summary>
		/// <returns></returns>
		public static PP_Interface Exemplar()
		{
			// Throws until one of the initialising overloads has run.
			if (m_exemplar == null)
			{
				throw new ArgumentException(
					"PP_Interface must be initialised first (use other overloaded Exemplar method)");
			}

			return m_exemplar;
		}

		/// <summary>
		/// Sends CLOSE to the host window when the instance is finalised.
		/// </summary>
		~PP_Interface()
		{
			SendCloseCommand();
		}

		/// <summary>
		/// Reads one I, B, D or R variable, or an IO point, under m_lock and returns it as a float.
		/// A nonzero controller status after the attempts throws InvalidOperationException.
		/// Example: with noOfVar[(int)PollType.I] set to 100, index 99 is read and index 100 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public float Read(PollType type, uint index)
		{
			float retVal = 0;
			lock (m_lock)
			{
				int result = 0;
				switch (type)
				{
					case PollType.I:
					case PollType.B:
					case PollType.D:
					case PollType.R:
						// noOfVar starts as all zeros, so every variable index is rejected until
						// the caller fills the entry for this type.
						if (index >= PP_Interface.noOfVar[(int)type])
						{
							string noOfVar = PP_Interface.noOfVar[(int)type].ToString();
							throw new ArgumentOutOfRangeException("Index of " + type.ToString()
								+ " variable too big (> " + noOfVar + ")");
						}

						// this loop is just to make the interface more stable --> issue OI #16154
						int rData;
						// Versuche mehrfach die Variable zu lesen.
						// Dazu ein Zähler, die Variablen-Art muss im Index-Bereich liegen
						int maxReadTries = 2;
						// With maxReadTries at 2, the controller is asked at most twice: a first
						// result of 0 ends the loop, while a nonzero one causes exactly one retry,
						// and the second result is the one checked below.
						int loopCounter = 0;
						{
							do
							{
								result = robot.YppGetVarData((ushort)type, (ushort)index, out rData);
								loopCounter++;
							} while (result != 0 && loopCounter < maxReadTries);
						}

						if (type == PollType.R)
						{
							// R variables arrive as the raw 32-bit pattern of a float, so the
							// bytes are reinterpreted rather than converted; an int holding the
							// bits of 1.5f becomes 1.5f.
							retVal = BitConverter.ToSingle(BitConverter.GetBytes(rData), 0);
						}
						else
						{
							retVal = rData;
						}

						break;
					case PollType.Position:
						throw new NotImplementedException(
							"Polling of " + type.ToString() + " not implemented.");
					// IO reads skip the noOfVar check, and the address goes to the controller as
					// given.
					case PollType.IO:
						ushort val;
						result = robot.YppReadIO(index, out val);
						retVal = val;
						break;
					default:
						throw new NotSupportedException("Polling of " + type.ToString()
							+ " not supported.");
				}

				// result is still 0 here only after a successful read; Position and unknown types
				// have already thrown.
				if (result != 0)
				{
					throw new System.InvalidOperationException("Polling of " + type.ToString()
						+ "[" + index.ToString() + "] failed (returned " + result.ToString()
						+ ").");
				}
			} //lock

			return retVal;
		}

		/// <summary>
		/// Accepts only P, J and BP. The array the controller returns through the out parameter
		/// replaces the preallocated ten-element one, and RobotPosition.data receives it as
		/// returned.
		/// </summary>
		public RobotPosition ReadPosition(PollType type, uint index)
		{
			if (type != PollType.P && type != PollType.J && type != PollType.BP)
			{
				throw new ArgumentException("\"type\" must be PVar type");
			}

			RobotPosition retVal = new RobotPosition();
			int[] posData = new int[10];
			int result;
			lock (m_lock)
			{
				result = robot.YppGetPosVarData((ushort)type, (ushort)index, out posData);
				if (result != 0)
				{
					throw new System.InvalidOperationException("Reading of " + type.ToString()
						+ "[" + index.ToString() + "] failed (returned " + result.ToString()
						+ ").");
				}

				retVal.data = posData;
			} //lock

			return retVal;
		}

		/// <summary>
		/// Accepts only P, J and BP, and sends values.data unchanged; unlike Write, no noOfVar
		/// check is applied to the index.
		/// </summary>
		public void WritePosition(PollType type, uint index, RobotPosition values)
		{
			if (type != PollType.P && type != PollType.J && type != PollType.BP)
			{
				throw new ArgumentException(
					"\"type\" must be PVar type");
			}

			int result;
			lock (m_lock)
			{
				result = robot.YppSetPosVarData((ushort)type, (ushort)index, values.data);
				if (result != 0)
				{
					throw new System.InvalidOperationException("Writing of " + type.ToString()
						+ "[" + index.ToString() + "] failed (returned " + result.ToString()
						+ ").");
				}
			} //lock
		}

		private bool IsValidValue(PollType type, float value)
		{
			bool retVal = false;
			switch (type)
			{
				case PollType.IO:
					retVal = (value == 0 || value == 1);
					break;
				case PollType.B:
					retVal = (0 <= value && value <= 255);
					break;
				case PollType.I:
					retVal = (-32768 <= value && value <= 32767);
					break;
				case PollType.D:
					retVal = (-2147483648 <= value && value <= 2147483647);
					break;
				case PollType.R:
					retVal = true;
					break;
				default:
					throw new ArgumentException("PP_API.IsValidValue: Cannot check "
						+ type.ToString() + " variable.");
			}

			return retVal;
		}

		/// <summary>
		/// Checks the index and value under m_lock before calling the controller. A rejected index
		/// or value throws ArgumentOutOfRangeException without any controller call, and a nonzero
		/// controller status throws InvalidOperationException.
		/// </summary>
		public void Write(PollType type, uint index, float value)
		{
			int result = 0;
			lock (m_lock)
			{
				switch (type)
				{
					case PollType.I:
					case PollType.B:
					case PollType.D:
					case PollType.R:
						if (index >= PP_Interface.noOfVar[(int)type])
						{
							string noOfVar = PP_Interface.noOfVar[(int)type].ToString();
							throw new ArgumentOutOfRangeException("Index of "
								+ type.ToString() + " variable too big (> " + noOfVar + ")");
						}

						if (IsValidValue(type, value))
						{
							// (int) drops the fraction, so 3.7 is stored as 3, and -3.7 as -3. R
							// variables go as the float's bit pattern, the way Read reads them back.
							result = robot.YppSetVarData((ushort)type, (ushort)index, type == PollType.R
								? BitConverter.ToInt32(BitConverter.GetBytes(value), 0) : (int)value);
						}
						else
						{
							throw new ArgumentOutOfRangeException("Value is not valid for "
								+ type.ToString() + " variables.");
						}
						break;
					case PollType.IO:
						// IO writes accept only 0 or 1, sent as a uint; as in Read, IO addresses
						// get no noOfVar check.
						if (IsValidValue(PollType.IO, value))
						{
							result = robot.YppWriteIO(index, (uint)value);
						}
						else
						{
							throw new ArgumentOutOfRangeException("Value is not valid for "
								+ type.ToString() + " variables.");
						}
						break;
					default:
						throw new NotSupportedException(String.Format("Setting of {0} not supported.",
							type));
				}

				if (result != 0)
				{
					throw new System.InvalidOperationException("Writing of " + type.ToString()
						+ "[" + index.ToString() + "] failed (returned " + result.ToString()
						+ ").");
				}
			} //lock
		}

		/// <summary>
		/// Shortcut that always asks for the feedback position.
		/// </summary>
		public void GetCurPosPulse(int ControlGroup, out RobotPosition curPos, byte toolNo)
		{
			GetCurPosPulse(ControlGroup, out curPos, toolNo, true);
		}

		/// <summary>
		/// Control groups 0..39 are accepted. The feedback or commanded pulse array is read through
		/// the public wrappers, which take m_lock and throw on failure; RobotPosition.MakePulsePos
		/// then builds the result together with the tool number.
		/// </summary>
		public void GetCurPosPulse(int ControlGroup, out RobotPosition curPos, byte toolNo, bool isFeedbackPos)
		{
			if (ControlGroup < 0 || ControlGroup > 39)
				throw new ArgumentOutOfRangeException("ControlGroup must be >=0 and <40!");

			curPos = new RobotPosition();
			// get feedback position
			int[] pos;
			if (isFeedbackPos)
			{
				YppGetFBPulsePos((uint)ControlGroup, out pos);
			}
			else
			{
				YppGetPulsePos((uint)ControlGroup, out pos);
			}
			curPos.MakePulsePos(pos, toolNo);
		}

		/// <summary>
		/// Calls the full overload and drops the external axis values.
		/// </summary>
		public void GetCurPosCart(int robotNo, RobotPosition.CoordSys coord, int usrCoordNo,
			byte toolNo, out RobotPosition curPos)
		{
			int[] extAxes;
			GetCurPosCart(robotNo, coord, usrCoordNo, toolNo, out curPos, out extAxes);
		}

		/// <summary>
		/// Maps the coordinate system to a frame number for YppGetCartPosEx: Base is 0, Robot is 1
		/// and User is usrCoordNo + 1, so user frame 3 becomes frame 4. YppGetCartPosEx accepts
		/// frames 0..65, robots 0..7 and tools 0..63, so usrCoordNo must lie in 0..64 or that call
		/// throws.
		/// </summary>
		public void GetCurPosCart(int robotNo, RobotPosition.CoordSys coord, int usrCoordNo,
			byte toolNo, out RobotPosition curPos, out int[] extAxes)
		{
			int[] result;
			short config;
			short frame = 0;
			switch (coord)
			{
				case RobotPosition.CoordSys.Base:
					frame = 0;
					break;
				case RobotPosition.CoordSys.Robot:
					frame = 1;
					break;
				case RobotPosition.CoordSys.User:
					frame = (short)(usrCoordNo + 1);
					break;
				default:
					throw new NotSupportedException(
						"coord can only be Base, Robot or User coordinate system!");
			}

			YppGetCartPosEx((short)robotNo, frame, toolNo, out result, out config);

			curPos = new RobotPosition(coord);
			// Controller values 0..6 fill data[2..8]; data[0] and data[1] keep whatever the
			// RobotPosition constructor set.
			for (int i = 0; i < 7; i++)
			{
				curPos.data[i + 2] = result[i];
			}

			// The external axes come from positions 8, 9 and 10 of the controller array.
			extAxes = new int[] { result[8], result[9], result[10] };
			curPos.ToolNo = toolNo;
			if (curPos.CoordSystem == RobotPosition.CoordSys.User)
			{
				curPos.UsrCoordNo = usrCoordNo;
			}
			// Each config bit i selects one of a pair of postures: a clear bit gives Posture i*2
			// and a set bit gives i*2+1. Example: config 5 (binary 101) gives postures 1, 2 and 5
			// for bits 0..2, and the clear bits 3..6 give 6, 8, 10 and 12.
			for (int i = 0; i < 7; i++)
			{
				if ((config & (1 << i))== 0)
					curPos.SetPosture((RobotPosition.Posture)(i*2));
				else
					curPos.SetPosture((RobotPosition.Posture)(i*2+1));
			}
		}

		/// <summary>
		/// Reads the alarm status and, only when it is nonzero, the codes as well, all under one
		/// lock so no other controller call runs in between. Bit 0 of status signals an error and
		/// bit 1 signals alarms, and occurred receives the low byte of status. With status 3 both
		/// parts are filled; with status 0 error keeps its default value and the list is empty.
		/// </summary>
		public void GetErrAlInfo(out byte occurred, out ErrAlarmCode error, out List<ErrAlarmCode> alarm)
		{
			short status;
			ErrAlarmCode curError = new ErrAlarmCode();
			ErrAlarmCode curAlarm = new ErrAlarmCode();
			List<ErrAlarmCode> alarms;
			int result;
			lock (m_lock)
			{
				alarms = new List<ErrAlarmCode>(4);
				result = robot.YppGetAlarmStatus(out status);
				if (result != 0)
				{
					throw new System.InvalidOperationException("YppGetAlarmStatus failed.");
				}
				if (status != 0)
				{
					ushort errorNo, errorData, alarmNum;
					ushort[] alarmNo, alarmData;
					result = robot.YppGetAlarmCode(out errorNo, out errorData,
						out alarmNum, out alarmNo, out alarmData);
					if (result != 0)
					{
						throw new System.InvalidOperationException("YppGetAlarmCode failed.");
					}
					if((status & 0x1) != 0)
					{
						curError.code = errorNo;
						curError.subCode = errorData;
					}
					if ((status & 0x2) != 0)
					{
						// alarmNo and alarmData must each hold at least alarmNum entries for this
						// loop.
						for (int i=0; i<alarmNum ;i++)
						{
							curAlarm.code = alarmNo[i];
							curAlarm.subCode = alarmData[i];
							alarms.Add(curAlarm);
						}
					}
				}
				occurred = (byte)status;
				error = curError;
				alarm = alarms;
			} //lock
		}

		/// <summary>
		/// jobExtension 0 reads list 1 and list 2 and joins them, list 1 first; 1 or 2 reads just
		/// that list. Any name without a dot gets one before its last three characters, so WELD1JBI
		/// becomes WELD1.JBI.
		/// </summary>
		public void GetJobList(out string[] jobs, int jobExtension)
		{
			if (jobExtension < 0 || jobExtension > 2)
			{
				throw new ArgumentOutOfRangeException("jobExtension must be 0, 1 or 2!");
			}

			int result = 0;
			if (jobExtension == 0)
			{
				int nJBI;
				// The whole sequence holds one lock because the count and the names read after
				// each refresh belong to the list refreshed last; a refresh from another thread in
				// between would change what is read.
				lock (m_lock)
				{
					result = robot.YppRefreshFileList(1);
					if (result != 0)
					{
						throw new System.InvalidOperationException("YppRefreshFileList failed!"); 
					}
					nJBI = robot.YppGetFileCount();
				
					string [] jobsJBI = new string[nJBI];
					for (int i=0; i<nJBI; i++)
					{
						result = robot.YppGetFileName(i, out jobsJBI[i]);
						if (result != 0)
						{
							throw new System.InvalidOperationException("YppGetFileName failed!"); 
						}
						if (jobsJBI[i].IndexOf(".") <0)
						{
							jobsJBI[i] = jobsJBI[i].Insert(jobsJBI[i].Length-3 , ".");
						}
					}
				
					result = robot.YppRefreshFileList(2);
					if (result != 0)
					{
						throw new System.InvalidOperationException("YppRefreshFileList failed!"); 
					}
					int nJBR = robot.YppGetFileCount();
					string[] jobsJBR = new string[nJBR];
					for (int i=0; i<nJBR; i++)
					{
						result = robot.YppGetFileName(i, out jobsJBR[i]);
						if (result != 0)
						{
							throw new System.InvalidOperationException("YppGetFileName failed!"); 
						}
						if (jobsJBR[i].IndexOf(".") <0)
						{
							jobsJBR[i] = jobsJBR[i].Insert(jobsJBR[i].Length-3 , ".");
						}
					}
					// Example: 3 names from list 1 and 2 from list 2 give a 5-element array, with
					// list 1 in slots 0..2 and list 2 in slots 3..4.
					jobs = new string[nJBI +nJBR];
					jobsJBI.CopyTo(jobs, 0);
					jobsJBR.CopyTo(jobs, nJBI);
				} //lock
			}
			else
			{ // OI #16238: job list too long...
				lock (m_lock)
				{
					result = robot.YppRefreshFileList((short)jobExtension);
					if (result != 0)
					{
						throw new System.InvalidOperationException("YppRefreshFileList failed!"); 
					}
					// This calls the public wrapper, which takes m_lock again; because the lock is
					// re-entrant the thread does not block, and a negative count throws there.
					int n = YppGetFileCount();

					jobs = new string[n];
					for (int i=0; i<n; i++)
					{
						result = robot.YppGetFileName(i, out jobs[i]);
						if (result != 0)
						{
							throw new System.InvalidOperationException("YppGetFileName failed!"); 
						}
						if (jobs[i].IndexOf(".") <0)
						{
							jobs[i] = jobs[i].Insert(jobs[i].Length-3 , ".");
						}
					}
				} //lock
			}
		}

		/// <summary>
		/// Comparison for Array.Sort that orders job names by controller date, earliest first.
		/// </summary>
		private int DateSortUp(string fileNameA, string fileNameB)
		{
			return DateSort(fileNameA, fileNameB, true);
		}

		/// <summary>
		/// Same comparison with the order reversed, latest first.
		/// </summary>
		private int DateSortDown(string fileNameA, string fileNameB)
		{
			return DateSort(fileNameA, fileNameB, false);
		}

		/// <summary>
		/// Strips a .JBI or .JBR suffix, fetches each job's date through YppGetJobDate (so two
		/// locked controller calls per comparison), and compares the first six fields in order, the
		/// first differing field deciding. Example: fields equal up to index 2, where A has 5 and B
		/// has 3, give 1 ascending and -1 descending; six equal fields give 0.
		/// </summary>
		private int DateSort(string fileNameA, string fileNameB, bool up)
		{
			int retVal = 0;
			if (fileNameA.EndsWith(".JBI") || fileNameA.EndsWith(".JBR"))
			{
				fileNameA = fileNameA.Substring(0, fileNameA.Length-4);
			}
			if (fileNameB.EndsWith(".JBI") || fileNameB.EndsWith(".JBR"))
			{
				fileNameB = fileNameB.Substring(0, fileNameB.Length-4);
			}

			short[] sysTime;
			YppGetJobDate(fileNameA, out sysTime);
			
			short[] cmpTime;
			YppGetJobDate(fileNameB, out cmpTime);

			for(int i=0; i<6; i++)
			{
				if (sysTime[i] != cmpTime[i])
				{
					if (sysTime[i] > cmpTime[i])
					{
						retVal = 1;
						break;
					}
					else
					{
						retVal = -1;
						break; // if breaks not, retVal ==0
					}
				}
			}

			if (!up)
			{
				retVal = -1 * retVal;
			}

			return retVal;
		}

        /// <summary>
        /// Reverses the name order by negating the result of string.Compare.
        /// </summary>
        private int NameSortDown(string fileNameA, string fileNameB)
		{ // string.Compare returns -1,0,1
			int retVal = string.Compare(fileNameA, fileNameB);
			return -1*(retVal);
		}

		/// <summary>
		/// Sorts jobsToSort in place and hands back that same array in sortedJobs. Method 0 sorts
		/// by name ascending, 1 by name descending, 2 by date ascending and 3 by date descending;
		/// any other value throws before anything is sorted.
		/// </summary>
		public void SortJobList(string[] jobsToSort, out string[] sortedJobs, int method)
		{
			switch (method)
			{
				case 0:
                    Array.Sort(jobsToSort, new Comparison<string>(string.Compare));
					break;
				case 1:
					Array.Sort(jobsToSort, NameSortDown);
					break;
				case 2:
					Array.Sort(jobsToSort, DateSortUp);
					break;
				case 3:
					Array.Sort(jobsToSort, DateSortDown);
					break;
				default:
					throw new ArgumentOutOfRangeException("method must be >=0 and <4!");
			}
			sortedJobs = jobsToSort;
		}

		/// <summary>
		/// The wrappers from here on share one pattern: check argument ranges, call the controller
		/// under m_lock, release the lock, then throw InvalidOperationException on a nonzero
		/// status. So each of them returns 0 whenever it returns at all, except YppGetFileCount and
		/// YppLoadFile, which differ as noted there.
		/// </summary>
		public int YppCancelError(out ushort errorNo)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppCancelError(out errorNo);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppCancelError returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Names longer than 32 characters are rejected before the controller is called.
		/// </summary>
		public int YppDeleteJob(string jobName, out ushort errorNo)
		{
			if (jobName.Length > 32)
			{
				throw new System.ArgumentOutOfRangeException(
					"jobName can be 32 characters maximum!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppDeleteJob(jobName, out errorNo);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppDeleteJob returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetAlarmCode(out ushort errorNo, out ushort errorData,
			out ushort alarmNum, out ushort[] alarmNo, out ushort[] alarmData)
		{

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetAlarmCode(out errorNo, out errorData, out alarmNum, out alarmNo, out alarmData);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetAlarmCode returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetAlarmStatus(out short status)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetAlarmStatus(out status);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetAlarmStatus returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Control group must be 0..39; as a uint it cannot be negative.
		/// </summary>
		public int YppGetCartPos(uint ControlGroup, out int[] pos, out short config)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40!");
			}
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetCartPos(ControlGroup, out pos, out config);
			} //lock
			
			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetCartPos returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// robotNo 0..7, frame 0..65 and toolNo 0..63 are checked here, and GetCurPosCart relies on
		/// these checks for its own inputs.
		/// </summary>
		public int YppGetCartPosEx(short robotNo, short frame, short toolNo,
			out int[] pos, out short config)
		{
			if (robotNo < 0 || robotNo > 7)
			{
				throw new ArgumentOutOfRangeException("robotNo must be >=0 and <8!");
			}

			if (frame < 0 || frame > 65)
			{
				throw new ArgumentOutOfRangeException("frame must be >=0 and <66!");
			}
			if (toolNo < 0 || toolNo > 63)
			{
				throw new ArgumentOutOfRangeException("toolNo must be >=0 and <64!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetCartPosEx(robotNo, frame, toolNo, out pos, out config);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetCartPosEx returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Task numbers 0..15 are accepted.
		/// </summary>
		public int YppGetCurrentJob(short taskNo, out ushort lineNo, out ushort stepNo,
			out string jobName)
		{
			if (taskNo < 0 || taskNo > 15)
			{
				throw new System.ArgumentOutOfRangeException("taskNo must be >=0 and <16!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetCurrentJob(taskNo, out lineNo, out stepNo, out jobName);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetCurrentJob returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetCycle(out short cycle)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetCycle(out cycle);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetCycle returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetFBPulsePos(uint ControlGroup, out int[] pos)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetFBPulsePos(ControlGroup, out pos);
			} //lock

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetFBPulsePos returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetFBSpeed(uint ControlGroup, out int[] speed)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetFBSpeed(ControlGroup, out speed);
			} //lock
			
			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetFBSpeed returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Unlike the other wrappers, this returns the controller's count; only a negative value
		/// counts as failure, so 0 means an empty list.
		/// </summary>
		public int YppGetFileCount()
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetFileCount();
			}

			if (retVal < 0)
			{
				throw new System.InvalidOperationException("YppGetFileCount returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetFileName(int index, out string jobName)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetFileName(index,out jobName);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetFileName returned "
					+retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Calls the controller's YppGetJobData for the job's time fields; DateSort compares the
		/// first six of them.
		/// </summary>
		public int YppGetJobDate(string jobName, out short[] sysTimeData)
		{
			if (jobName.Length > 32)
			{
				throw new System.ArgumentOutOfRangeException(
					"jobName can be 32 characters maximum!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetJobData(jobName, out sysTimeData);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetJobData returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetJogCoord(out short jogCoord)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetJogCoord(out jogCoord);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetJogCoord returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetJogSpeed(out short jogSpeed)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetJogSpeed(out jogSpeed);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetJogSpeed returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetMasterJob(short taskNo, out string jobName)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetMasterJob(taskNo, out jobName);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetMasterJob returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetMode(out short mode, out short remote)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetMode(out mode, out remote);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetMode returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetPlayStatus(out short start, out short hold)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetPlayStatus(out start, out hold);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetPlayStatus returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetPosVarData(ushort dataType, ushort dataIndex, out int[] rData)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetPosVarData(dataType, dataIndex, out rData);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetPosVarData returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetPulsePos(uint ControlGroup, out int[] pos)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetPulsePos(ControlGroup, out pos);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetPulsePos returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetServoPower(out short power)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetServoPower(out power);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetServoPower returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetServoSpeed(uint ControlGroup, out int[] Speed)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be >=0 and <40!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetServoSpeed(ControlGroup, out Speed);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetServoSpeed returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetSpecialOpStatus(out short SpecialOpStatus)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetSpecialOpStatus(out SpecialOpStatus);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetSpecialOpStatus returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetSystemTime(short TimeType, out short[] SysTimeData, out int ElapsedTime)
		{
			if (TimeType < 0 || TimeType > 4)
			{
				throw new System.ArgumentOutOfRangeException("TimeType must be >=0 and <5");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetSystemTime(TimeType, out SysTimeData, out ElapsedTime);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetSystemTime returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetSVarInfo(ushort index, out string data)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetSVarInfo(index, out data);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetSVarInfo returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppGetTorque(uint ControlGroup, out int[] TorquePercent)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be >=0 and <40!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetTorque(ControlGroup, out TorquePercent);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetTorque returned "
					+ retVal.ToString());
			}

			return retVal;
		}
	
		public int YppGetVarData(ushort dataType, ushort dataIndex, out int rData)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppGetVarData(dataType, dataIndex, out rData);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppGetVarData returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// hold must be 0 or 1.
		/// </summary>
		public int YppHold(short hold, out ushort errorNo)
		{
			if (hold < 0 || hold > 1)
			{
				throw new System.ArgumentOutOfRangeException("Hold must be 0 or 1!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppHold(hold, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppHold returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Checks control group 0..39, vType 0..1, frame 0..65 and toolNo 0..63; speed and pos are
		/// passed through as given.
		/// </summary>
		public int YppIMOV(uint ControlGroup, int speed, short vType, short frame,
			short toolNo, int[] pos, out ushort errorNo)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40");
			}
			if (vType < 0 || vType > 1)
			{
				throw new System.ArgumentOutOfRangeException("vType must be 0 or 1!");
			}
			if (frame < 0 || frame > 65)
			{
				throw new System.ArgumentOutOfRangeException("frame must be >=0 and <66!");
			}
			if (toolNo < 0 || toolNo > 63)
			{
				throw new System.ArgumentOutOfRangeException("toolNo must be >=0 and <64!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppIMOV(ControlGroup, speed, vType, frame, toolNo, pos, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppIMOV returned " + retVal.ToString());
			}

			return retVal;
		}
		
		/// <summary>
		/// Upper-cases the file name first. Status 0 returns 0 and status 2040 returns -1; every
		/// other status throws.
		/// </summary>
		public int YppLoadFile(int media, string path, string fileName)
		{
			if (media < 0 || media > 2)
			{
				throw new System.ArgumentOutOfRangeException("media must be >=0 and <3!");
			}

			fileName = fileName.ToUpper();
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppLoadFile(media, path, fileName);
			}

			switch (retVal)
			{
				case 0:
				case 2040:
					// 2040 == file not found, load pseudo file instead
					if (retVal == 2040)
					{
						retVal = -1;
					}

					return retVal;
			}
			throw new System.InvalidOperationException("YppLoadFile returned "
				+ retVal.ToString());
		}

		/// <summary>
		/// speed is accepted from 0 to 10000 inclusive, frame 0..65 and toolNo 0..63; config is
		/// passed through as given.
		/// </summary>
		public int YppMOVJ(uint ControlGroup, int speed, short frame, short config,
			short toolNo, int[] pos, out ushort errorNo)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40");
			}
			if (speed < 0 || speed > 10000)
			{
				throw new System.ArgumentOutOfRangeException("speed must be >=0 and <10000!");
			}
			if (frame < 0 || frame > 65)
			{
				throw new System.ArgumentOutOfRangeException("frame must be >=0 and <66!");
			}
			if (toolNo < 0 || toolNo > 63)
			{
				throw new System.ArgumentOutOfRangeException("toolNo must be >=0 and <64!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppMOVJ(ControlGroup, speed, frame, config, toolNo, pos, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppMOVJ returned " + retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Checks group, vType, frame and toolNo; unlike YppMOVJ, speed has no range check here.
		/// </summary>
		public int YppMOVL(uint ControlGroup, int speed, short vType, short frame,
			short config, short toolNo, int[] pos, out ushort errorNo)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40");
			}
			if (vType < 0 || vType > 1)
			{
				throw new System.ArgumentOutOfRangeException("vType must be 0 or 1!");
			}
			if (frame < 0 || frame > 65)
			{
				throw new System.ArgumentOutOfRangeException("frame must be >=0 and <66!");
			}
			if (toolNo < 0 || toolNo > 63)
			{
				throw new System.ArgumentOutOfRangeException("toolNo must be >=0 and <64!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppMOVL(ControlGroup, speed, vType, frame, config, toolNo, pos, out errorNo);
			}
			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppMOVL returned " + retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Checks group 0..39, speed 0..10000 and toolNo 0..63 before the pulse-space joint move.
		/// </summary>
		public int YppPulseMOVJ(uint ControlGroup, int speed, short toolNo,
			int[] pos, out ushort errorNo)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40");
			}
			if (speed < 0 || speed > 10000)
			{
				throw new System.ArgumentOutOfRangeException("speed must be >=0 and <10000!");
			}
			if (toolNo < 0 || toolNo > 63)
			{
				throw new System.ArgumentOutOfRangeException("toolNo must be >=0 and <64!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppPulseMOVJ(ControlGroup, speed, toolNo, pos, out errorNo);
			}
			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppPulseMOVJ returned "
					+ retVal.ToString());
			}
			return retVal;
		}

		/// <summary>
		/// Checks group, vType and toolNo; speed is passed through as given.
		/// </summary>
		public int YppPulseMOVL(uint ControlGroup, int speed, short vType,
			short toolNo, int[] pos, out ushort errorNo)
		{
			if (ControlGroup > 39)
			{
				throw new System.ArgumentOutOfRangeException("ControlGroup must be <40");
			}
			if (vType < 0 || vType > 1)
			{
				throw new System.ArgumentOutOfRangeException("vType must be 0 or 1!");
			}
			if (toolNo < 0 || toolNo > 63)
			{
				throw new System.ArgumentOutOfRangeException("toolNo must be >=0 and <64!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppPulseMOVL(ControlGroup, speed, vType, toolNo, pos, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppPulseMOVL returned " + retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Only 1 and 2 are accepted, the same two values GetJobList uses for its two lists.
		/// </summary>
		public int YppRefreshFileList(short extension)
		{
			if (extension < 1 || extension > 2)
			{
				throw new System.ArgumentOutOfRangeException("extension must be 1 or 2!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppRefreshFileList(extension);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppRefreshFileList returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppReadIO(uint address,out ushort value)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppReadIO(address, out value);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppReadIO returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppResetAlarm(out ushort errorNo)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppResetAlarm(out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppResetAlarm returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Upper-cases the file name before saving, as YppLoadFile does.
		/// </summary>
		public int YppSaveFile(int media, string path, string fileName)
		{
			if (media < 0 || media > 2)
			{
				throw new System.ArgumentOutOfRangeException("media must be >=0 and <3!");
			}

			fileName = fileName.ToUpper();
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSaveFile(media, path, fileName);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSaveFile returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// The 32-character limit is checked on the name as passed. After that the name is
		/// upper-cased and a .JBI suffix removed, so job.jbi goes to the controller as JOB.
		/// </summary>
		public int YppSetCurrentJob(ushort lineNo, string jobName, out ushort errorNo)
		{
			if (jobName.Length > 32)
			{
				throw new System.ArgumentOutOfRangeException(
					"jobName can be 32 characters maximum!");
			}

			jobName = jobName.ToUpper();      // OI #16263
			if (jobName.EndsWith(".JBI"))
			{
				jobName = jobName.Substring(0, jobName.Length-4);	// YppSetCurrentJob also searches .JBR
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetCurrentJob(lineNo, jobName, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetCurrentJob returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// cycle must be 1, 2 or 3.
		/// </summary>
		public int YppSetCycle(short cycle, out ushort errorNo)
		{
			if (cycle < 1 || cycle > 3)
			{
				throw new System.ArgumentOutOfRangeException("cycle must be 1, 2 or 3!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetCycle(cycle, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetCycle returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Checks taskNo 0..15 and a name of at most 32 characters; unlike YppSetCurrentJob, the
		/// name is not upper-cased.
		/// </summary>
		public int YppSetMasterJob(short taskNo, string jobName, out ushort errorNo)
		{
			if (taskNo < 0 || taskNo > 15)
			{
				throw new System.ArgumentOutOfRangeException("taskNo must be >=0 and <16!");
			}
			if (jobName.Length > 32)
			{
				throw new System.ArgumentOutOfRangeException(
					"jobName can be 32 characters maximum!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetMasterJob(taskNo, jobName, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetMasterJob returned "
					+ retVal.ToString());
			}

			return retVal;
		}
		
		public int YppSetPosVarData(ushort dataType, ushort dataIndex, int[] sData)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetPosVarData(dataType, dataIndex, sData);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetPosVarData returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// power must be 0 or 1.
		/// </summary>
		public int YppSetServoPower(short power, out ushort errorNo)
		{
			if (power < 0 || power > 1)
			{
				throw new System.ArgumentOutOfRangeException("power must be 0 or 1!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetServoPower(power, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetServoPower returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Data of up to 16 characters passes the check.
		/// </summary>
		public int YppSetSVarInfo(ushort index, string data)
		{
			if (data.Length > 16)
			{
				throw new System.ArgumentOutOfRangeException(
					"PP_API.YppSetSVarInfo: Length of data must be less than 16 characters!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetSVarInfo(index, data);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetSVarInfo returned "
					+ retVal.ToString());
			}

			return retVal;
		}
		
		public int YppSetVarData(ushort dataType, ushort dataIndex, int sData)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppSetVarData(dataType, dataIndex, sData);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppSetVarData returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Checks taskNo 0..15 and a name of at most 32 characters.
		/// </summary>
		public int YppStartJob(short taskNo, string jobName, out ushort errorNo)
		{
			if (taskNo < 0 || taskNo > 15)
			{
				throw new System.ArgumentOutOfRangeException("taskNo must be >=0 and <16!");
			}
			if (jobName.Length > 32)
			{
				throw new System.ArgumentOutOfRangeException(
					"jobName can be can be 32 characters maximum!");
			}
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppStartJob(taskNo, jobName, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppStartJob returned "
					+ retVal.ToString());
			}

			return retVal;
		}
		
		/// <summary>
		/// waitTime may be -1 or any non-negative value. The call holds m_lock for as long as the
		/// controller takes to return, so controller calls from other threads wait that long too.
		/// </summary>
		public int YppWaitForJobEnd(short taskNo, short waitTime, out ushort errorNo)
		{
			if (taskNo < 0 || taskNo > 15)
			{
				throw new System.ArgumentOutOfRangeException("taskNo must be >=0 and <16!");
			}
			if (waitTime < -1)
			{
				throw new System.ArgumentOutOfRangeException("waitTime cannot be less than -1!");
			}

			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppWaitForJobEnd(taskNo, waitTime, out errorNo);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppWaitForJobEnd returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		public int YppWriteIO(uint address,uint value)
		{
			int retVal;
			lock (m_lock)
			{
				retVal = robot.YppWriteIO(address, value);
			}

			if (retVal != 0)
			{
				throw new System.InvalidOperationException("YppWriteIO returned "
					+ retVal.ToString());
			}

			return retVal;
		}

		/// <summary>
		/// Parses command line, stores language code and handle in the appropriate
		/// method parameters.
		/// </summary>
		/// <param name="cmdLine"></param>
		/// <param name="langCode"></param>
		/// <param name="handle"></param>
		public static void ParseCmdLine(string[] cmdLine, out int langCode, out IntPtr handle)
		{
			if (cmdLine == null)
			{
				throw new ArgumentNullException("Command line to parse is empty!");
			}
			// Arguments are read from the start and stop at the first one that begins with neither
			// /L nor /H. Example: {"/L49", "/H1234", "x", "/L7"} gives langCode 49 and handle
			// 1234, and the trailing /L7 is never seen. Without /L, langCode stays int.MaxValue
			// and without /H handle stays IntPtr.Zero; a non-numeric value makes int.Parse throw.
			langCode = int.MaxValue;
			handle = IntPtr.Zero;
			for (int i=0; i< cmdLine.Length; i++)
			{
				if (cmdLine[i].StartsWith("/L"))
				{
					string code = cmdLine[i].Remove(0,2);
					langCode = int.Parse(code);
				}
				else if (cmdLine[i].StartsWith("/H"))
				{
					string h = cmdLine[i].Remove(0,2);
					handle = new IntPtr(int.Parse(h));
				}
				else break;
			}
		}

        /// <summary>
        /// Raised on the window's thread once for each WM_COPYDATA from the host that decodes
        /// without error.
        /// </summary>
        public event ReceivedMsgDelegate ReceivedMsg;

		/// <summary>
		/// WM_COPYDATA is decoded and answered with Result 1. Focus, activation, enable and show
		/// messages are passed on to the main form, and WM_CLOSE closes the main form before
		/// running the default handling.
		/// </summary>
		protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message msg)
		{
			switch (msg.Msg)
			{
				case Win32Defs.WM_COPYDATA:
					// The payload is copied out here, while the host is still waiting in
					// SendMessage, because lpData belongs to the sender.
					m_recvData = (CopyDataStruct) Marshal.PtrToStructure
						(msg.LParam, typeof (CopyDataStruct));
					SendToInputModule(m_recvData);
					msg.Result = (IntPtr)1;
					break;
				case Win32Defs.WM_SETFOCUS:
					m_mainFrame.Focus();
					break;
				case Win32Defs.WM_ACTIVATE:
					// Only the low word of wParam holds the activation state, and any nonzero
					// state activates the form.
					UInt16 WAFlags = (UInt16)((int)msg.WParam & 0xffff);
					if (WAFlags != 0)
					{
						m_mainFrame.Activate();
					}
					break;
				case Win32Defs.WM_ENABLE:
					// Only wParam 1 is acted on; a disable message is consumed without changing
					// the form.
					if (msg.WParam == (IntPtr)1)
					{
						m_mainFrame.Enabled = true;
					}
					break;
				case Win32Defs.WM_SHOWWINDOW:
					// Only wParam 1 shows the form; a hide message is consumed without changing
					// it.
					if (msg.WParam == (IntPtr)1)
					{
						m_mainFrame.Show();
					}
					break;
				case Win32Defs.WM_CLOSE:
					m_mainFrame.Close();
					base.WndProc(ref msg);
					break;
				default:
					base.WndProc(ref msg);
					break;
			}
		}

		/// <summary>
		/// Picks the payload layout by dwData, copies the payload into managed arrays and strings,
		/// and raises ReceivedMsg once. An unknown code or a short payload throws before the event
		/// fires.
		/// </summary>
		private unsafe void SendToInputModule(CopyDataStruct data)
		{
			// structure for event with received message from PP
			MessageDataFromPP  msgData = new MessageDataFromPP();
			msgData.code = data.dwData;

			switch (msgData.code)
			{
				case (uint)Win32Defs.PP2UIFCommand.KEY_CODE_SEND:
					// KEY_CODE_SEND carries a single 16-bit value.
					CheckPayloadSize(data, 2);
					msgData.numeric = new ushort[1];
					msgData.numeric[0] = (ushort)Marshal.ReadInt16(data.lpData);
					break;

				case (uint)Win32Defs.PP2UIFCommand.NUMERIC_VALUE_BUFFER_COPY:
					// Needs 64 bytes: 32 consecutive 16-bit values, read two bytes apart.
					CheckPayloadSize(data, 32 * 2);
					msgData.numeric = new ushort[32];
					int offset = 0;
					for(int i=0; i<32; i++)
					{
						msgData.numeric[i] = (ushort)(Marshal.ReadInt16(data.lpData, offset));
						offset += 2;	// size of ushort
					}
					break;

				case (uint)Win32Defs.PP2UIFCommand.STRING_TABLE_SEND:
					// 1. int: No. of list items contained
					CheckPayloadSize(data, 2);
					msgData.numeric = new ushort[1];
					msgData.numeric[0] = (ushort)Marshal.ReadInt16(data.lpData);

					// 2. in a list of structures (Msg): message code pairs with strings
					msgData.msg = new List<Msg>((int)msgData.numeric[0]);	// dynamic capacity
					// After the 2-byte count, each item takes sizeof(UnmMsg) bytes: a 16-bit code
					// plus 128 UTF-16 characters, 258 bytes in all. Example: count 2 with cbData
					// 518 reads items at offsets 2 and 260.
					byte* bp = (byte*)(data.lpData).ToPointer();
					byte* bpEnd = bp + data.cbData;
					bp = bp +2;		// offset 2 bytes
					for (int i=0; i<(int)msgData.numeric[0]; i++)
					{
						if (bp + 2 > bpEnd)
						{
							throw new ArgumentException("WM_COPYDATA payload too short.");
						}
						Msg currMsg = new Msg();
						currMsg.code = *(ushort*)bp;
						char* cp = (char*)(bp+2);
						// (bpEnd - (bp+2)) / 2 is the number of whole characters left, so text
						// stops at its terminator, at 128 characters, or at the payload end,
						// whichever comes first; a truncated last item gives a shorter string.
						currMsg.text = ReadString(cp, (int)Math.Min(128L, (long)(bpEnd - (bp+2)) / 2));
						msgData.msg.Add(currMsg);
						bp = bp + sizeof(UnmMsg);	// turn to next list item with offset
					}
					break;
				
				case (uint)Win32Defs.PP2UIFCommand.STRING_MESSAGE_SEND:
					// The first 16-bit value goes to numeric[0], and the text after it runs to a
					// terminator or to the end of the payload; no message code is set.
					CheckPayloadSize(data, 2);
					msgData.numeric = new ushort[1];
					msgData.numeric[0] = (ushort)Marshal.ReadInt16(data.lpData);

					msgData.msg = new List<Msg>(1);
					Msg currentMsg = new Msg();
					byte* bpp = (byte*)(data.lpData).ToPointer();
					char* cpp = (char*)(bpp+2);
					// CheckPayloadSize has ensured cbData is at least 2, so this unsigned
					// subtraction cannot wrap.
					currentMsg.text = ReadString(cpp, (int)((data.cbData - 2) / 2));
					msgData.msg.Add(currentMsg);
					break;

				case (uint)Win32Defs.PP2UIFCommand.VARIABLE_DATA_COPY:
				case (uint)Win32Defs.PP2UIFCommand.KEYPAD_DATA_COPY:
					// A 32-bit value is read and only its low 16 bits are kept, so 70000 arrives
					// as 4464.
					CheckPayloadSize(data, 4);
					msgData.numeric = new ushort[1];
					msgData.numeric[0] = (ushort)Marshal.ReadInt32(data.lpData);
					break;

				// The whole payload is text. With cbData 0 or 1 the character limit is 0, so the
				// result is an empty string and lpData is not read.
				case (uint)Win32Defs.PP2UIFCommand.HOLD_STRING_SEND:
					msgData.msg = new List<Msg>(1);
					Msg curMsg = new Msg();
					cpp = (char*)(data.lpData).ToPointer();
					curMsg.text = ReadString(cpp, (int)(data.cbData / 2));
					msgData.msg.Add(curMsg);
					break;

				default:
					throw new ArgumentException("Unknown command code inside WM_COPYDATA message.");

			}	// switch (code)
			
								
			if (ReceivedMsg != null)
				ReceivedMsg(msgData);	// send the event

		}

		/// <summary>
		/// Throws ArgumentException when fewer than the required bytes arrived or the pointer is
		/// null; WndProc then exits without setting Result.
		/// </summary>
		private static void CheckPayloadSize(CopyDataStruct data, uint required)
		{
			if (data.cbData < required || data.lpData == IntPtr.Zero)
			{
				throw new ArgumentException("WM_COPYDATA payload too short.");
			}
		}

		/// <summary>
		/// Copies characters until a NUL or maxChars, whichever comes first. For the characters A,
		/// B, NUL, maxChars 5 gives AB and maxChars 1 gives A; maxChars 0 gives an empty string
		/// without reading memory.
		/// </summary>
		private static unsafe string ReadString(char* start, int maxChars)
		{
			int len = 0;
			while (len < maxChars && start[len] != '\0')
			{
				len++;
			}
			char[] chars = new char[len];
			for (int i = 0; i < len; i++)
			{
				chars[i] = start[i];
			}
			return new string(chars);
		}

		/// <summary>
		/// Copies length bytes starting at start into a new array, one byte at a time.
		/// </summary>
		unsafe private void ShowMem(out byte[] bytes, IntPtr start, int length)
		{
			// this method is only for debugging purposes
			byte* addr = (byte*)start.ToPointer();
			bytes = new byte[length];
			for(int i=0; i<length; i++)
			{
				bytes[i] = *addr;
				addr++;
			}
		}

		/// <summary>
		/// Announces this window to the host with its IntPtr-sized handle as the payload.
		/// SendMessage returns only after the receiver has handled the message, so the buffer can
		/// be freed right after.
		/// </summary>
		private void SendCreateCommand()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.CREATE;
			// hWnd header
			IntPtr temp = base.Hwnd;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			// int : size of hWnd
			m_sendData.cbData = (uint)Marshal.SizeOf(base.Hwnd);

			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}

		/// <summary>
		/// Sends CONTROL with the IntPtr-sized value 1 as payload.
		/// </summary>
		public void SendControlCommand()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.CONTROL;
			// 1, if user operations has been allowed on PP (default: 0)
			IntPtr temp = (IntPtr)1;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			// int : size of on/off value
			m_sendData.cbData = (uint)Marshal.SizeOf(temp);

			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}

		/// <summary>
		/// Sends the same CONTROL command with the value 2.
		/// </summary>
		public void SendControlCommandCustApp()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.CONTROL;
			IntPtr temp = (IntPtr)2;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			// int : size of on/off value
			m_sendData.cbData = (uint)Marshal.SizeOf(temp);

			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}


		/// <summary>
		/// CLOSE carries no data: cbData is 0, although an IntPtr-sized zeroed buffer is still
		/// allocated and freed.
		/// </summary>
		public void SendCloseCommand()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.CLOSE;
			// zero data
			m_sendData.cbData = 0;
			IntPtr temp = IntPtr.Zero;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}

		/// <summary>
		/// AUTO_STATUS carries the 32-bit mask exactly as given.
		/// </summary>
		public void SendAutoStatusConfig(uint bitMaskConfig)
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.AUTO_STATUS;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(bitMaskConfig));
			Marshal.StructureToPtr(bitMaskConfig, m_sendData.lpData, false);
			// single int value
			m_sendData.cbData = (uint) Marshal.SizeOf(bitMaskConfig);

			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}

		/// <summary>
		/// STATUS_REQUEST carries no data; cbData is 0.
		/// </summary>
		public void SendStatusRequest()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.STATUS_REQUEST;
			// zero data
			m_sendData.cbData = 0;
			IntPtr temp = IntPtr.Zero;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}

		/// <summary>
		/// VERSION_REQUEST carries no data; cbData is 0.
		/// </summary>
		public void SendVersionRequest()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.VERSION_REQUEST;
			// zero data
			m_sendData.cbData = 0;
			IntPtr temp = IntPtr.Zero;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}
		
		/// <summary>
		/// CONTROL_REQUEST carries no data; cbData is 0.
		/// </summary>
		public void SendControlRequest()
		{
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.CONTROL_REQUEST;
			// zero data
			m_sendData.cbData = 0;
			IntPtr temp = IntPtr.Zero;
			m_sendData.lpData = Marshal.AllocHGlobal(Marshal.SizeOf(temp));
			Marshal.StructureToPtr(temp, m_sendData.lpData, false);
			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}


		/// <summary>
		/// Exactly eight bytes are required; they are copied one at a time into unmanaged memory
		/// and sent with cbData 8.
		/// </summary>
		public void SendKeyMask(byte[] mask)
		{
			if (mask.Length != 8)
			{
				throw new ArgumentOutOfRangeException("\"mask\" must be array of 8 elements.");
			}

			m_sendData.dwData = (uint) Win32Defs.UIF2PPCommand.KEY_MASK;
				// array of 8 byte: 0=enable (default), 1=disabled
			m_sendData.lpData = Marshal.AllocHGlobal(8);
			for(int i=0; i<8; i++)
			{
				Marshal.WriteByte(m_sendData.lpData, i, mask[i]);
			}
			m_sendData.cbData = 8;

			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}

		/// <summary>
		/// The payload is 264 bytes: type at offset 0, maxLen at offset 4, then 128 UTF-16 slots
		/// from offset 8. preset may have at most 127 characters so the terminator always fits; a
		/// 2-character preset fills slots 0 and 1, puts 0 in slot 2 and leaves the rest as
		/// allocated.
		/// </summary>
		unsafe public void SendKeypadActivation(ushort type, ushort maxLen, string preset)
		{
			if ((type > 3) || (preset.Length > 127))
			{
				throw new ArgumentOutOfRangeException(
					"\"type\" >3 or length of \"preset\" >128");
			}
			m_sendData.dwData = (uint)Win32Defs.UIF2PPCommand.KEYPAD_CALL;
			//1. int type of keypad (0, 1, 2, 3)
			//2. int max. length
			//3. string* preset value (127 2 byte characters + \0)
			m_sendData.cbData = (uint)(2*sizeof(int) + 128 * sizeof(ushort));
			m_sendData.lpData = Marshal.AllocHGlobal((int)m_sendData.cbData);
			Marshal.WriteInt32(m_sendData.lpData, (int)type);
			Marshal.WriteInt32(m_sendData.lpData, 4, (int)maxLen);
			byte* bp = (byte*)(m_sendData.lpData).ToPointer();
			bp = bp + 8;  // starting after the 2 ints
			ushort *wp = (ushort*)bp;
			// transfer unicode chars
			for (int i=0; i<preset.Length; i++)
			{
				*wp = (ushort)preset[i];
				wp++;
			}
			*wp = 0;		// string termination

			SendMessageCopyDataStruct(m_sendData);
			Marshal.FreeHGlobal(m_sendData.lpData);
		}


		/// <summary>
		/// Copies m_sendData, which each caller has just filled, into unmanaged memory and passes
		/// its address as lParam, with this window's handle as wParam. The copy is freed once the
		/// synchronous SendMessage returns.
		/// </summary>
		private void SendMessageCopyDataStruct(CopyDataStruct cdsSend)
		{
            // we need to send the cdsSend by pointer
            IntPtr ppCdsData = Marshal.AllocHGlobal(Marshal.SizeOf(m_sendData));

            Marshal.StructureToPtr(m_sendData, ppCdsData, false);
			SendMessage(m_handleYppWnd, Win32Defs.WM_COPYDATA, base.Hwnd, ppCdsData);
			Marshal.FreeHGlobal(ppCdsData);
		}

		/// <summary>
		/// The single instance created by the initialising Exemplar overloads.
		/// </summary>
		private static PP_Interface m_exemplar = null;
		/// <summary>
		/// Exclusive upper index limit per variable type, indexed by (int)PollType. All nine
		/// entries start at 0 and must be set by the caller before Read or Write accept any I, B, D
		/// or R index.
		/// </summary>
		public static ushort[] noOfVar = new ushort[9];

		/// <summary>
		/// Runs a licence query once at construction and then on every tick of a Forms timer,
		/// reports a state through Checked, and calls Application.Exit whenever the query result is
		/// zero or negative.
		/// </summary>
		private class LicenseCheck
		{
			// access key for the licence server (placeholder)
			private const int LicenseServerKey = 0;

			/// <summary>
			/// Gets a delegate from the licence server and invokes it through a new Control with
			/// the product ID, the name and a default DateTime. Any exception becomes result -666,
			/// which counts as negative. expDate is taken from args[2] afterwards; if the call
			/// threw, that slot still holds the default value it was given.
			/// </summary>
			private int CheckLicense(string productID, string productName, out DateTime expDate)
			{
				int result;
				Delegate checkMethod = (Delegate)licServ.CheckLicense(LicenseServerKey);
				object[] args = new object[] { productID, productName, new DateTime() };
				System.Windows.Forms.Control invoker = new System.Windows.Forms.Control();
				try
				{
					result = (int)invoker.Invoke(checkMethod, args);
				}
				catch
				{
					result = -666;
				}
				expDate = (DateTime)args[2];
				return result;
			}

			private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			private ILicServer licServ = LicenseServer.Exemplar();
			private DateTime accessTime = DateTime.Now;

			/// <summary>
			/// The interval is in milliseconds, so 60 seconds becomes 60000. The handler is
			/// attached before the first check, so it also receives that first result.
			/// </summary>
			public LicenseCheck(int intervalSeconds, LicenseCheckedDelegate checkedEventHandler)
			{
				timer.Interval = intervalSeconds * 1000;
				timer.Tick += new EventHandler(timer_Tick);
				Checked += checkedEventHandler;
				timer_Tick(this, new EventArgs());
				timer.Enabled = true;
			}

			public event LicenseCheckedDelegate Checked;

			/// <summary>
			/// Maps the query result to a state: negative gives 0, positive gives 1 and zero gives
			/// 2. Example: result 5 reports state 1 and the program keeps running, while result 0
			/// reports state 2 and then calls Application.Exit, as any negative result does.
			/// </summary>
			private void timer_Tick(object sender, EventArgs e)
			{
				DateTime expDate;
				string productID = "PRODUCT_ID_PLACEHOLDER";
				string productName = "SEPP";
				int result = CheckLicense(productID, productName, out expDate);
				int state;
				if (result < 0)
				{
					state = 0;
				}
				else if (result > 0)
				{
					state = 1;
				}
				else
				{
					state = 2;
				}

				if (Checked != null)
				{
					Checked(this, new LicenseCheckEventArgs(productName, state, expDate));
				}

				if (result <= 0)
				{
					Application.Exit();
				}
			}
		}

		/// <summary>
		/// Field order follows the Win32 COPYDATASTRUCT used with WM_COPYDATA: an application
		/// value, a byte count, and a pointer to the bytes.
		/// </summary>
		public struct CopyDataStruct
		{
			public uint dwData;
			public uint cbData;
			public IntPtr lpData;
		}

		/// <summary>
		/// Signature of ReceivedMsg handlers; each receives one decoded host message.
		/// </summary>
		public delegate void ReceivedMsgDelegate(MessageDataFromPP data);

		/// <summary>
		/// Layout of one STRING_TABLE_SEND item: a 16-bit code at offset 0 and 128 UTF-16
		/// characters from offset 2. Only its size is used, as the step between items.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		private unsafe struct UnmMsg
		{
			[FieldOffset(0)]
			public ushort code;
			[FieldOffset(2)]
			public fixed char text[128];
		}
	}
}

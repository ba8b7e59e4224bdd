using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CyriBex;
using Stubs;
using NorbeVel.PP_SDK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in the SDK collection run one at a time and share one Sdk, so each test must leave the
    /// controller usable for the next.
    /// </summary>
    [Collection("SDK")]
    public class ControllerTests
    {
        private readonly Sdk sdk;
        private readonly PP_Interface pp;

        public ControllerTests(Sdk sdk)
        {
            this.sdk = sdk;
            pp = sdk.Pp;
        }

        private static string PendantFolder()
        {
            // Callers join file names straight onto this folder, so it must end in a backslash.
            return Sdk.PendantFolder() + "\\";
        }

        [Fact]
        public void VariablesAndIoAreWrittenAndReadBack()
        {
            pp.Write(PollType.B, 1, 200);
            pp.Write(PollType.I, 2, -300);
            pp.Write(PollType.D, 3, -100000);
            // 2.5 is exact in a float, so the exact comparison below holds.
            pp.Write(PollType.R, 4, 2.5f);
            pp.Write(PollType.IO, 1001, 1);
            Assert.Equal(200, pp.Read(PollType.B, 1));
            Assert.Equal(-300, pp.Read(PollType.I, 2));
            Assert.Equal(-100000, pp.Read(PollType.D, 3));
            Assert.Equal(2.5f, pp.Read(PollType.R, 4));
            Assert.Equal(1, pp.Read(PollType.IO, 1001));
            // Clearing the output as well shows that a 0 is read back, not only a set bit.
            pp.Write(PollType.IO, 1001, 0);
            Assert.Equal(0, pp.Read(PollType.IO, 1001));
        }

        [Fact]
        public void WriteTheControllerDoesNotTakeThrows()
        {
            // With the controller gone, nothing answers the write.
            sdk.Controller.Dispose();
            try
            {
                Assert.Throws<InvalidOperationException>(() => pp.Write(PollType.D, 3, 1));
            }
            finally
            {
                // The next tests in the collection need a controller again, whether or not the
                // assertion passed.
                sdk.Controller = new RobotController();
            }
        }

        [Fact]
        public void ReplyToAnotherCommandIsPassedOverForTheRightOne()
        {
            using (UdpClient controller = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.2"), RobotController.Port)))
            {
                Task.Run(() =>
                {
                    IPEndPoint sender = null;
                    byte[] reply = new byte[20];
                    // The reply starts with the first six bytes of the request; the value 42 is
                    // put in byte 19.
                    Array.Copy(controller.Receive(ref sender), reply, 6);
                    reply[11] = 8;
                    reply[19] = 42;
                    byte[] other = (byte[])reply.Clone();
                    // Byte 1 differs from the request, so this first datagram answers some other
                    // command and must be skipped; only the second one carries the 42.
                    other[1]++;
                    controller.Send(other, other.Length, sender);
                    controller.Send(reply, reply.Length, sender);
                });
                int value;
                Assert.Equal(0, new ZalleVo(true, "127.0.0.2", "127.0.0.1").YppGetVarData(4, 1, out value));
                Assert.Equal(42, value);
            }
        }

        [Fact]
        public void VariableIndexAndValueOutOfRangeAreRefused()
        {
            // Index 100 is past the range. 256 is one above a byte's 255, and 32768 is one above a
            // short's 32767. A fraction is not an IO state.
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.Read(PollType.B, 100));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.Write(PollType.D, 100, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.Write(PollType.B, 5, 256));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.Write(PollType.I, 5, 32768));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.Write(PollType.IO, 5, 0.5f));
            // Position variables go through WritePosition and ReadPosition, not through Write or
            // Read.
            Assert.Throws<NotSupportedException>(() => pp.Write(PollType.P, 5, 1));
            Assert.Throws<NotImplementedException>(() => pp.Read(PollType.Position, 5));
            // B 5 reads 0, so the refused 256 left nothing behind.
            Assert.Equal(0, pp.Read(PollType.B, 5));
        }

        [Fact]
        public void PositionVariableIsWrittenAndReadBack()
        {
            RobotPosition position = new RobotPosition(RobotPosition.CoordSys.Base);
            position.data = new[] { 1, 5, 10, -20, 30, 40, 50, 60, -70, 3 };
            pp.WritePosition(PollType.P, 2, position);
            Assert.Equal(position.data, pp.ReadPosition(PollType.P, 2).data);
            // BP 2 is a separate variable from P 2, and it still holds ten zeros.
            Assert.Equal(new int[10], pp.ReadPosition(PollType.BP, 2).data);
            // Only position types are accepted here.
            Assert.Throws<ArgumentException>(() => pp.WritePosition(PollType.D, 2, position));
            Assert.Throws<ArgumentException>(() => pp.ReadPosition(PollType.B, 2));
        }

        [Fact]
        public void CurrentPositionFollowsTheLastMove()
        {
            ushort errorNo;
            pp.YppPulseMOVJ(1, 100, 2, new[] { 1, 2, 3, 4, 5, 6, 7 }, out errorNo);
            RobotPosition current;
            pp.GetCurPosPulse(1, out current, 3);
            Assert.Equal(RobotPosition.CoordSys.Pulse, current.CoordSystem);
            // The seven pulses fill indexes 2 to 8, and the last element is 3.
            Assert.Equal(new[] { 0, 0, 1, 2, 3, 4, 5, 6, 7, 3 }, current.data);

            int[] target = { 100, 200, 300, 400, 500, 600, 700, 0, 800, 900, 1000, 0 };
            // The target has twelve entries. The first seven come back as data[2..8] and the next
            // three as the external axes, while the zeros at target[7] and target[11] do not come
            // back at all.
            pp.YppMOVL(2, 100, 0, 0, 0x45, 1, target, out errorNo);
            int[] extAxes;
            pp.GetCurPosCart(2, RobotPosition.CoordSys.User, 3, 1, out current, out extAxes);
            Assert.Equal(new[] { (int)RobotPosition.CoordSys.User, 0x45, 100, 200, 300, 400, 500, 600, 700, 1 }, current.data);
            Assert.Equal(new[] { 800, 900, 1000 }, extAxes);
            Assert.Equal(3, current.UsrCoordNo);
            pp.GetCurPosCart(2, RobotPosition.CoordSys.Robot, 0, 4, out current);
            Assert.Equal(RobotPosition.CoordSys.Robot, current.CoordSystem);
            Assert.Equal(4, current.ToolNo);
            // Pulse is not a Cartesian frame, so it is refused here.
            Assert.Throws<NotSupportedException>(() => pp.GetCurPosCart(2, RobotPosition.CoordSys.Pulse, 0, 4, out current));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.GetCurPosPulse(40, out current, 0));
        }

        [Fact]
        public void MovesSetOrAddThePosition()
        {
            ushort errorNo;
            int[] pos;
            // MOVJ sets the position and IMOV adds to it. For example 10+1=11, 20-2=18, 30+3=33
            // and 70+5=75, while the zero offsets keep 40, 50 and 60.
            pp.YppMOVJ(3, 500, 0, 0, 0, new[] { 10, 20, 30, 40, 50, 60, 70 }, out errorNo);
            pp.YppIMOV(3, 100, 1, 0, 0, new[] { 1, -2, 3, 0, 0, 0, 5 }, out errorNo);
            pp.YppGetPulsePos(3, out pos);
            Assert.Equal(new[] { 11, 18, 33, 40, 50, 60, 75 }, pos.Take(7));
            pp.YppPulseMOVL(3, 100, 0, 0, new[] { 9, 9, 9, 9, 9, 9, 9 }, out errorNo);
            pp.YppGetFBPulsePos(3, out pos);
            Assert.Equal(Enumerable.Repeat(9, 7), pos.Take(7));
            short config;
            pp.YppGetCartPos(3, out pos, out config);
            // Both the feedback pulses and the Cartesian read report the 9s of the last move.
            Assert.Equal(Enumerable.Repeat(9, 7), pos.Take(7));
            // This errorNo is the one set by PulseMOVL, since GetCartPos returns none.
            Assert.Equal(0, errorNo);
        }

        [Fact]
        public void MoveArgumentsOutOfRangeAreRefusedBeforeSending()
        {
            ushort errorNo;
            int[] p = new int[7];
            // The known all-4 position shows at the end that no refused move reached the
            // controller.
            pp.YppPulseMOVJ(4, 100, 0, new[] { 4, 4, 4, 4, 4, 4, 4 }, out errorNo);
            // Each call breaks exactly one argument, so each exception can be traced to that one
            // value.
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppMOVJ(40, 100, 0, 0, 0, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppMOVJ(4, 10001, 0, 0, 0, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppMOVJ(4, 100, 66, 0, 0, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppMOVJ(4, 100, 0, 0, 64, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppMOVL(4, 100, 2, 0, 0, 0, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppIMOV(4, 100, 0, -1, 0, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppPulseMOVJ(4, -1, 0, p, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppPulseMOVL(4, 100, 0, 64, p, out errorNo));
            int[] pos;
            pp.YppGetPulsePos(4, out pos);
            Assert.Equal(Enumerable.Repeat(4, 7), pos.Take(7));
        }

        private void DeleteAllJobs()
        {
            string[] jobs;
            ushort errorNo;
            // Type 0 lists every job, whatever its extension.
            pp.GetJobList(out jobs, 0);
            foreach (string job in jobs)
                pp.YppDeleteJob(job, out errorNo);
        }

        [Fact]
        public void JobFilesAreLoadedListedSortedSavedAndDeleted()
        {
            DeleteAllJobs();
            string dir = PendantFolder();
            foreach (string name in new[] { "C.JBR", "A.JBI", "B.JBI" })
            {
                // Each job is written and loaded over a second apart, so the time sorts below see
                // the strict order C, A, B. A lower-case name loads the upper-case file.
                File.WriteAllText(dir + name, "/JOB " + name);
                Assert.Equal(0, pp.YppLoadFile(0, dir, name.ToLower()));
                Thread.Sleep(1100);
            }
            // A missing file gives -1 rather than an exception.
            Assert.Equal(-1, pp.YppLoadFile(0, dir, "MISSING.JBI"));

            string[] jobs, sorted;
            pp.GetJobList(out jobs, 0);
            Assert.Equal(new[] { "A.JBI", "B.JBI", "C.JBR" }, jobs);
            // Type 1 lists only .JBI jobs and type 2 only .JBR jobs; type 3 is refused.
            pp.GetJobList(out jobs, 1);
            Assert.Equal(new[] { "A.JBI", "B.JBI" }, jobs);
            pp.GetJobList(out jobs, 2);
            Assert.Equal(new[] { "C.JBR" }, jobs);
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.GetJobList(out jobs, 3));

            pp.GetJobList(out jobs, 0);
            pp.SortJobList(jobs, out sorted, 1);
            // Mode 1 sorts by name descending and mode 0 ascending. Mode 2 sorts by load time
            // oldest first (C, A, B), and mode 3 newest first.
            Assert.Equal(new[] { "C.JBR", "B.JBI", "A.JBI" }, sorted);
            pp.SortJobList(jobs, out sorted, 0);
            Assert.Equal(new[] { "A.JBI", "B.JBI", "C.JBR" }, sorted);
            pp.SortJobList(jobs, out sorted, 2);
            Assert.Equal(new[] { "C.JBR", "A.JBI", "B.JBI" }, sorted);
            pp.SortJobList(jobs, out sorted, 3);
            Assert.Equal(new[] { "B.JBI", "A.JBI", "C.JBR" }, sorted);

            string saveDir = PendantFolder();
            // The job is saved under its upper-case name with the text it was loaded with.
            pp.YppSaveFile(0, saveDir, "a.jbi");
            Assert.Equal("/JOB A.JBI", File.ReadAllText(saveDir + "A.JBI"));
            ushort errorNo;
            pp.YppDeleteJob("A.JBI", out errorNo);
            pp.GetJobList(out jobs, 1);
            Assert.Equal(new[] { "B.JBI" }, jobs);
        }

        [Fact]
        public void JobsAreChosenStartedHeldAndEnded()
        {
            string dir = PendantFolder();
            File.WriteAllText(dir + "MAIN.JBI", "/JOB");
            pp.YppLoadFile(0, dir, "MAIN.JBI");
            ushort errorNo, lineNo, stepNo;
            string name;
            // The job can be named with or without extension and in any case; it always reads back
            // as "MAIN".
            pp.YppSetMasterJob(1, "MAIN", out errorNo);
            pp.YppGetMasterJob(1, out name);
            Assert.Equal("MAIN", name);
            pp.YppSetCurrentJob(5, "main.jbi", out errorNo);
            pp.YppGetCurrentJob(0, out lineNo, out stepNo, out name);
            Assert.Equal(5, lineNo);
            Assert.Equal("MAIN", name);
            pp.YppSetCurrentJob(7, "MAIN", out errorNo);
            pp.YppGetCurrentJob(0, out lineNo, out stepNo, out name);
            Assert.Equal(7, lineNo);

            short start, hold;
            pp.YppStartJob(2, "MAIN", out errorNo);
            pp.YppGetPlayStatus(out start, out hold);
            // Start gives (1, 0), a hold gives (1, 1), and waiting for the end clears the start
            // flag. -1 is an accepted wait value, but -2 and hold value 2 are refused.
            Assert.Equal(new short[] { 1, 0 }, new[] { start, hold });
            pp.YppHold(1, out errorNo);
            pp.YppGetPlayStatus(out start, out hold);
            Assert.Equal(new short[] { 1, 1 }, new[] { start, hold });
            pp.YppWaitForJobEnd(2, -1, out errorNo);
            pp.YppGetPlayStatus(out start, out hold);
            Assert.Equal(0, start);
            Assert.Equal(0, errorNo);
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppHold(2, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppWaitForJobEnd(2, -2, out errorNo));
        }

        [Fact]
        public void StatusValuesComeFromTheController()
        {
            ushort errorNo;
            short value, remote;
            pp.YppSetServoPower(1, out errorNo);
            pp.YppGetServoPower(out value);
            Assert.Equal(1, value);
            pp.YppSetCycle((short)CycModeCH2.CYCLE, out errorNo);
            pp.YppGetCycle(out value);
            Assert.Equal((short)CycModeCH2.CYCLE, value);
            pp.YppGetMode(out value, out remote);
            // The test expects the untouched mode and remote values to add up to 0.
            Assert.Equal(0, value + remote);
            pp.YppGetJogCoord(out value);
            Assert.Equal(0, value);
            pp.YppGetJogSpeed(out value);
            Assert.Equal(0, value);
            pp.YppGetSpecialOpStatus(out value);
            Assert.Equal(0, value);

            short[] time;
            int elapsed;
            pp.YppGetSystemTime(0, out time, out elapsed);
            Assert.Equal(DateTime.Now.Year, time[0]);
            Assert.Equal(DateTime.Now.Month, time[1]);
            // The elapsed value lies between 0 and 3600.
            Assert.InRange(elapsed, 0, 3600);
            int[] values;
            pp.YppGetFBSpeed(0, out values);
            Assert.Equal(new int[12], values);
            pp.YppGetServoSpeed(0, out values);
            Assert.Equal(new int[12], values);
            pp.YppGetTorque(0, out values);
            Assert.Equal(new int[12], values);
            // Power 2, cycle 4 and time kind 5 are each one step past what these calls take.
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppSetServoPower(2, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppSetCycle(4, out errorNo));
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppGetSystemTime(5, out time, out elapsed));
        }

        [Fact]
        public void ErrorsAndAlarmsAreReportedUntilCleared()
        {
            ushort errorNo;
            short status;
            // Clear old errors and alarms first, so the counts below start from nothing.
            pp.YppCancelError(out errorNo);
            pp.YppResetAlarm(out errorNo);
            // Starting an unknown job throws, and it leaves error 2040 pending.
            Assert.Throws<InvalidOperationException>(() => pp.YppStartJob(0, "NOSUCHJOB", out errorNo));
            pp.YppGetAlarmStatus(out status);
            Assert.Equal(1, status);
            sdk.Controller.RaiseAlarm(4100, 7);

            byte occurred;
            ErrAlarmCode error;
            List<ErrAlarmCode> alarms;
            pp.GetErrAlInfo(out occurred, out error, out alarms);
            Assert.Equal(3, occurred);
            Assert.Equal(2040, error.code);
            Assert.Equal(new ErrAlarmCode { code = 4100, subCode = 7 }, Assert.Single(alarms));

            // A VARIABLE_DATA_COPY from the host makes the SDK report pending alarms and errors as
            // events, the alarm first.
            List<GeneralEventData> events = sdk.Collect(() =>
                sdk.Host.Send(PP_Controls.Win32Defs.PP2UIFCommand.VARIABLE_DATA_COPY, new byte[4]));
            Assert.Equal(new[] { Priority.super, Priority.hoch }, events.Select(e => e.priority).ToArray());
            Assert.Equal(new float[] { 4100, 7 }, events[0].data);
            Assert.Equal(new float[] { 2040, 0 }, events[1].data);

            // Cancelling the error leaves the alarm, so the status changes from 1 to 2. Only the
            // reset clears everything, after which no more events come.
            pp.YppCancelError(out errorNo);
            pp.YppGetAlarmStatus(out status);
            Assert.Equal(2, status);
            pp.YppResetAlarm(out errorNo);
            pp.GetErrAlInfo(out occurred, out error, out alarms);
            Assert.Equal(0, occurred);
            Assert.Empty(alarms);
            Assert.Empty(sdk.Collect(() => sdk.Host.Send(PP_Controls.Win32Defs.PP2UIFCommand.VARIABLE_DATA_COPY, new byte[4])));
        }

        [Fact]
        public void StringVariableIsWrittenAndReadBack()
        {
            string text;
            // "SIXTEEN CHARS OK" is exactly 16 characters. The 17-character text is refused and
            // leaves the stored one as it was.
            pp.YppSetSVarInfo(3, "SIXTEEN CHARS OK");
            pp.YppGetSVarInfo(3, out text);
            Assert.Equal("SIXTEEN CHARS OK", text);
            Assert.Throws<ArgumentOutOfRangeException>(() => pp.YppSetSVarInfo(3, "SEVENTEEN CHARS !"));
            pp.YppGetSVarInfo(3, out text);
            Assert.Equal("SIXTEEN CHARS OK", text);
        }
    }
}

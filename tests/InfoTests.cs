/*
 * Checks the SDK version lookup, the password levels kept in a text file and the alarm description
 * lookup, each against files written into a fresh temporary folder. NewFolder gives every test a
 * folder of its own. DefaultPasswords writes the default password file through one UserLevel and
 * reads it back through another, so each password test starts from the same file. The password
 * tests follow SwitchLevel and ChangePwd through their return codes and curLevel, and reopen the
 * file to show what was written.
 */
using System;
using System.IO;
using NorbeVel.PP_SDK;
using Xunit;

namespace Tests
{
    public class InfoTests
    {
        private static string NewFolder()
        {
            // The GUID without dashes keeps the tests' folders apart; the trailing separator lets
            // callers append a bare file name, as in NewFolder() + "pwd.txt".
            string dir = Path.Combine(Path.GetTempPath(), "pp_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static UserLevel DefaultPasswords(out string file)
        {
            file = NewFolder() + "pwd.txt";
            // A throwaway UserLevel only writes the file; the returned one reads it, so its state
            // reflects the file as written.
            new UserLevel().CreateDefaultPasswordFile(file);
            return new UserLevel(file);
        }

        [Fact]
        public void VersionIsTheSdkAssemblysVersion()
        {
            // The version string must be the one of the assembly that holds PP_Interface.
            Assert.Equal(typeof(PP_Interface).Assembly.GetName().Version.ToString(), VersionInfo.GetVersion());
        }

        [Fact]
        public void SwitchLevelChecksThePasswordsOfTheDefaultFile()
        {
            string file;
            UserLevel user = DefaultPasswords(out file);
            Assert.True(user.passwordsFound);
            // SwitchLevel returns 0 and takes the level when the password fits, or -1 with
            // curLevel unchanged; the Programmer password does not open Manager, and the Manager
            // password is refused for Maker.
            Assert.Equal(0, user.SwitchLevel(UserLevel.Level.Programmer, "11111111"));
            Assert.Equal(UserLevel.Level.Programmer, user.curLevel);
            Assert.Equal(-1, user.SwitchLevel(UserLevel.Level.Manager, "11111111"));
            Assert.Equal(UserLevel.Level.Programmer, user.curLevel);
            Assert.Equal(0, user.SwitchLevel(UserLevel.Level.Manager, "99999999"));
            Assert.Equal(-1, user.SwitchLevel(UserLevel.Level.Maker, "99999999"));
            // Operator is reached with an empty password.
            Assert.Equal(0, user.SwitchLevel(UserLevel.Level.Operator, ""));
            Assert.Equal(UserLevel.Level.Operator, user.curLevel);
        }

        [Fact]
        public void WithoutPasswordEntryOnlyOperatorAndMakerCanBeReached()
        {
            string file = NewFolder() + "empty.txt";
            File.WriteAllText(file, "no passwords here\n");
            UserLevel user = new UserLevel(file);
            Assert.False(user.passwordsFound);
            // Without a password entry a guarded level gives -2, yet Maker is still reached with a
            // text that is no password of the default file.
            Assert.Equal(-2, user.SwitchLevel(UserLevel.Level.Programmer, "11111111"));
            Assert.Equal(0, user.SwitchLevel(UserLevel.Level.Maker, "99.88.77"));
            Assert.Equal(UserLevel.Level.Maker, user.curLevel);
        }

        [Fact]
        public void ChangedPasswordSurvivesReadingTheFileAgain()
        {
            string file;
            UserLevel user = DefaultPasswords(out file);
            // ChangePwd is only tried after switching to Manager; this switch's result is not
            // checked.
            user.SwitchLevel(UserLevel.Level.Manager, "99999999");
            Assert.Equal(0, user.ChangePwd(UserLevel.Level.Programmer, "12345678"));
            Assert.Equal(0, user.ChangePwd(UserLevel.Level.Manager, "87654321"));

            // A new UserLevel on the same file shows the new passwords were written: the old
            // Programmer password now gives -1.
            UserLevel again = new UserLevel(file);
            Assert.Equal(-1, again.SwitchLevel(UserLevel.Level.Programmer, "11111111"));
            Assert.Equal(0, again.SwitchLevel(UserLevel.Level.Programmer, "12345678"));
            Assert.Equal(0, again.SwitchLevel(UserLevel.Level.Manager, "87654321"));

            // The entry need not be the file's last line; the lines after it stay.
            user = DefaultPasswords(out file);
            // A line after the entry checks that ChangePwd rewrites its entry and keeps the
            // following lines, newline included.
            File.AppendAllText(file, "NEXT" + Environment.NewLine);
            user.SwitchLevel(UserLevel.Level.Manager, "99999999");
            Assert.Equal(0, user.ChangePwd(UserLevel.Level.Programmer, "12345678"));
            Assert.Equal(0, new UserLevel(file).SwitchLevel(UserLevel.Level.Programmer, "12345678"));
            Assert.EndsWith(Environment.NewLine + "NEXT" + Environment.NewLine, File.ReadAllText(file));
        }

        [Fact]
        public void ChangePwdRefusesLowLevelWrongTargetAndWrongLength()
        {
            string file;
            UserLevel user = DefaultPasswords(out file);
            // Before any switch, -10 refuses the change.
            Assert.Equal(-10, user.ChangePwd(UserLevel.Level.Programmer, "12345678"));
            user.SwitchLevel(UserLevel.Level.Manager, "99999999");
            // Even at Manager level, -11 refuses changes to the Operator and Maker passwords.
            Assert.Equal(-11, user.ChangePwd(UserLevel.Level.Operator, "12345678"));
            Assert.Equal(-11, user.ChangePwd(UserLevel.Level.Maker, "12345678"));
            // -12 refuses seven characters; every password accepted in these tests has eight.
            Assert.Equal(-12, user.ChangePwd(UserLevel.Level.Programmer, "1234567"));
            // None of the refused changes reached the file: the default Programmer password still
            // works.
            Assert.Equal(0, new UserLevel(file).SwitchLevel(UserLevel.Level.Programmer, "11111111"));
        }

        [Fact]
        public void AlarmDescriptionIsFoundInTheFileOfItsCodeRange()
        {
            string dir = NewFolder();
            // ALARM0000.csv has a header and a comment row before its data, and the row "0123"
            // must still match code 123.
            File.WriteAllText(dir + "ALARM0000.csv", "Code,Text,\n,comment,\n0123,Low battery,x\n");
            File.WriteAllText(dir + "ALARM1000.csv", "1000,Overrun,\n1234,Overtravel,y\n");
            File.WriteAllText(dir + "ALARM4000.csv", "4100,Servo fault,z\n");
            // Each code is expected from the file of its range: 123 from ALARM0000, 1234 from
            // ALARM1000, 4100 from ALARM4000; the description is the second column.
            Assert.Equal("Low battery", CPPAlarmDescription.ParseAlarmDescriptionFile(dir, 123));
            Assert.Equal("Overtravel", CPPAlarmDescription.ParseAlarmDescriptionFile(dir, 1234));
            Assert.Equal("Servo fault", CPPAlarmDescription.ParseAlarmDescriptionFile(dir, 4100));
            // 1001 lies in ALARM1000's range but has no row there, so null comes back.
            Assert.Null(CPPAlarmDescription.ParseAlarmDescriptionFile(dir, 1001));
        }
    }
}

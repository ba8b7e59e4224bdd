using System;
using System.Configuration;
using System.IO;

namespace NorbeVel.PP_SDK
{
    public class UserLevel
    {
        public UserLevel() {}

        public UserLevel(string file)
        {
            this.m_file = file;
            try 
            {
                ReadPasswords(file);
                m_passwordsFound = true;
            }
            catch (MissingFieldException)
            {
                m_passwordsFound = false;
            }
        }

        public string file
        {
            get { return m_file; }
        }

        public bool passwordsFound
        {
            get { return m_passwordsFound; }
        }

        public UserLevel.Level curLevel
        {
            get { return m_curLevel; }
        }

        public int SwitchLevel(UserLevel.Level lvl, string pwd)
        {
            if ((lvl == Level.Programmer) || (lvl == Level.Manager)) 
            { 
                if (!m_passwordsFound) return -2;
            }

            int ret = 0;

            switch (lvl) 
            {
                case Level.Operator: m_curLevel = Level.Operator; break;

                case Level.Programmer: 
                    if (pwd.GetHashCode() == m_pwdPrg) 
                    {
                        m_curLevel = Level.Programmer;
                    }    
                    else ret = -1;
                    break;

                case Level.Manager: 
                    if (pwd.GetHashCode() == m_pwdMng) 
                    {
                        m_curLevel = Level.Manager;
                    }
                    else ret = -1;
                    break;

                case Level.Maker: 
                    if (m_pwdMaker != null && pwd == m_pwdMaker) 
                    {
                        m_curLevel = Level.Maker;
                    }
                    else ret = -1;
                    break;
            }
            return ret;
        }

        public int ChangePwd(UserLevel.Level lvl, string newPwd)
        {
            int ret = 0;
            if (m_curLevel < Level.Manager) ret = -10;
            else if (lvl == Level.Operator || lvl == Level.Maker) ret = -11;
            else if (newPwd.Length != passwdLength) ret = -12;
            else WriteNewPwd(lvl, newPwd.GetHashCode());

            // Change internally stored Passwords to given value
            if (ret == 0) {
                switch(lvl) {
                    case Level.Manager: m_pwdMng = newPwd.GetHashCode(); break;
                    case Level.Programmer: m_pwdPrg = newPwd.GetHashCode(); break;
                }
            }

            return ret;
        }

        private void WriteNewPwd(Level lvl, int newPwd)
        {
            if (lvl == Level.Operator || lvl == Level.Maker) 
                throw new ArgumentException("\nLevel must be Programmer or Manager");

            // Create File Streams
            FileStream fs;
            StreamReader sr;
            StreamWriter sw;
            try {
                fs = new FileStream(m_file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                sr = new StreamReader(fs);
                sw = new StreamWriter(fs);
            }
            catch
            {
                throw new FileNotFoundException("Password file \"" + m_file.ToString() + "\" not found!");
            }

            if (!m_passwordsFound && m_curLevel == Level.Maker) {
                // If there was no passwordfile found before, but we are in Maker-Level,
                // we asume that we are managed to create a new passwordfile
                // with default passwords. :

                // Set filestream to end of file
                // - if file already exists: like FileMode.Append - But only using ReadWrite
                fs.Seek(0, System.IO.SeekOrigin.End);

                //Write initial two lines - without one of them, the file can't be read next time
                string knownPassword;
                if (lvl == Level.Programmer) 
                    knownPassword = string.Format("{0}{1,11:D},{2,11:D}",m_pwIdentifier, newPwd, m_pwdMng);
                else 
                    knownPassword = string.Format("{0}{1,11:D},{2,11:D}",m_pwIdentifier, m_pwdPrg, newPwd);

                sw.WriteLine("");
                sw.WriteLine(knownPassword);

            }
            else
            {
                string line;
                while ((line = sr.ReadLine()) != null) {
                    if (line != "")
                        if (line.StartsWith(m_pwIdentifier)) {
                            // Set the stream to the beginning of the current line; the reader
                            // has read ahead, so the line is looked for in the file's text
                            fs.Seek(0, System.IO.SeekOrigin.Begin);
                            byte[] content = new byte[fs.Length];
                            fs.Read(content, 0, content.Length);
                            string text = sr.CurrentEncoding.GetString(content);
                            fs.Seek(sr.CurrentEncoding.GetByteCount(text.Substring(0, text.IndexOf(line, StringComparison.Ordinal))), System.IO.SeekOrigin.Begin);

                            string knownPassword;
                            if (lvl == Level.Programmer ) 
                                knownPassword = string.Format("{0}{1,11:D},{2,11:D}",m_pwIdentifier, newPwd, m_pwdMng);
                            else 
                                knownPassword = string.Format("{0}{1,11:D},{2,11:D}",m_pwIdentifier, m_pwdPrg, newPwd);

                            sw.WriteLine(knownPassword);
                            break;
                        }  
                }

            }
            // Make sure all written data really is in the file (?)
            sw.Flush();

            fs.Close();

            
        }

        public void CreateDefaultPasswordFile(string filename)
        {
            // Create File Streams
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            StreamWriter sw = new StreamWriter(fs);

            // Set filestream to end of file
            // - like FileMode.Append - But only using ReadWrite
            fs.Seek(0, System.IO.SeekOrigin.End);

            //Write initial two lines - without one of them, the file can't be read next time
            string knownPassword = string.Format("{0}{1,11:D},{2,11:D}", UserLevel.m_pwIdentifier, "11111111".GetHashCode(), "99999999".GetHashCode());

            sw.WriteLine("");
            sw.WriteLine(knownPassword);

            // Make sure all written data really is in the file (?)
            sw.Flush();

            fs.Close();
        }

        public void ReadPasswords(string fileName)
        {
            StreamReader sr;
            try {
                sr = new StreamReader(fileName);
            }
            catch {
                throw new FileNotFoundException("Password file \"" + fileName.ToString() + "\" not found!");
            }

            string line;
            bool foundPasswds = false;
            while( (line = sr.ReadLine()) != null )
            {
                if (line != "")
                    if (line.StartsWith(m_pwIdentifier)) {
                        foundPasswds = true;
                        break;
                    }
            }
            if (foundPasswds) 
            {
                try 
                {
                    string[] pwdsRead = line.Substring(m_pwIdentifier.Length).Split(',');
                    m_pwdPrg = Convert.ToInt32(pwdsRead[0].Trim());
                    m_pwdMng = Convert.ToInt32(pwdsRead[1].Trim());
                } 
                catch 
                {
                    foundPasswds = false;
                }
            }
            sr.Close();

            if (!foundPasswds) 
            {
                throw new MissingFieldException("\nNo correct password entry in \"" + fileName.ToString() + "\"!");                
            }
            m_file = fileName;
            m_passwordsFound = true;
        }

        public int SwitchLevelAuto(Level lvl)
        {
            if (lvl != Level.Maker) {
                m_curLevel = lvl;
                return 0;
            }
            return -1;
        }  

        public enum Level 
        {
            Operator,
            Programmer,
            Manager,
            Maker
        }

        // The application's setting MakerPassword; without it the Maker level cannot be reached.
        private static readonly string m_pwdMaker = ConfigurationManager.AppSettings["MakerPassword"];
        public int passwdLength = 8;
        private const string m_pwIdentifier = @"PWD:";

        private string m_file;
        private bool m_passwordsFound = false;

        private UserLevel.Level m_curLevel = Level.Operator;

        //standard password for programmer level - change this as appropriate
        private int m_pwdPrg = "11111111".GetHashCode();
        //standard password for manager level - change this as appropriate
        private int m_pwdMng = "99999999".GetHashCode();
    }
}

/*
 * Looks up the description text for a numeric alarm code in one of three CSV files, chosen by the
 * code's range. It reads the file line by line, skipping any line that does not have a comma at
 * index 4. It returns the field after the first comma of the first line whose four-character
 * prefix is accepted by VelronixHelper.TryParse with a value equal to the code. It returns null if
 * no line matches.
 */
using System;
using System.Text;

namespace NorbeVel.PP_SDK
{
    public class CPPAlarmDescription
    {
        public static string ParseAlarmDescriptionFile(string path, UInt16 alarmcode)
        {
            string line;
            int code = -1;
            string descriptionFile = "";
            // Codes of 4000 and up use ALARM4000.csv, 1000 to 3999 use ALARM1000.csv, and lower
            // codes use ALARM0000.csv; for example, 1234 reads ALARM1000.csv. path is joined to
            // the file name with no separator, so it must already end with one.
            if (alarmcode >= 4000)
                descriptionFile = path + "ALARM4000.csv";
            else if (alarmcode >= 1000)
                descriptionFile = path + "ALARM1000.csv";
            else
                descriptionFile = path + "ALARM0000.csv";

            System.IO.StreamReader sr = new System.IO.StreamReader(descriptionFile, Encoding.ASCII);
            do
            {
                line = sr.ReadLine();
                if (line.Length == 0 || line.Substring(0, 1) == ",")
                    continue;
                if (line.IndexOf(",") != 4)
                    continue;
                bool test = VelronixHelper.TryParse(line.Substring(0, 4), out code);
                if (test && code == alarmcode)
                {
                    sr.Close();
                    // The description is the text between the comma at index 4 and the next comma,
                    // so "1234,Door open,x" returns "Door open".
                    return line.Substring(5, line.IndexOf(",", 5) - 5);
                }
            } while (sr.EndOfStream == false);

            sr.Close();
            return null;
        }
    }
}

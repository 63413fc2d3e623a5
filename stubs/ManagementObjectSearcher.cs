// Stand-in for WMI: "select … from CLASS where KEY='VALUE'" gives the lines of CLASS.txt beside
// the program, "Name=value|Name=value", whose KEY is VALUE.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        Match match;

        public ManagementObjectSearcher(string query)
        {
            // Only the "from CLASS where KEY='VALUE'" form is read here, unlike WMI, which takes
            // any WQL. Any other query fails to match, and Get then looks for a file named just
            // ".txt".
            match = Regex.Match(query, @"from (\w+) where (\w+)='(.*)'");
        }

        public ManagementObjectCollection Get()
        {
            string file = AppDomain.CurrentDomain.BaseDirectory + match.Groups[1] + ".txt";
            ManagementObjectCollection col = new ManagementObjectCollection();
            foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                if (("|" + line + "|").Contains("|" + match.Groups[2] + "=" + match.Groups[3] + "|"))
                {
                    ManagementBaseObject obj = new ManagementBaseObject();
                    foreach (Match pair in Regex.Matches(line, "([^|=]+)=([^|]*)"))
                    {
                        obj[pair.Groups[1].Value] = pair.Groups[2].Value;
                    }
                    col.Add(obj);
                }
            }
            return col;
        }
    }

    public class ManagementObjectCollection : List<ManagementBaseObject>
    {
    }

    public class ManagementBaseObject : Dictionary<string, object>
    {
    }
}

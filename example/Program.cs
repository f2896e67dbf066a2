using System;
using System.Data;

namespace mama
{
    /// <summary>
    /// Reads [mysql] ConnStr from the INI file of the first argument, runs the query of the second and
    /// prints each row, values separated by tabs.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            IniFile.Path = System.IO.Path.GetFullPath(args[0]);
            DataTable table = MySqlClass.Get_DataTable(args[1], IniFile.ReadString("mysql", "ConnStr"), "rows");
            foreach (DataRow row in table.Rows)
            {
                Console.WriteLine(string.Join("\t", row.ItemArray));
            }
        }
    }
}

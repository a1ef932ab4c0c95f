using System;
using System.Collections.Generic;

namespace AutoRunCard.Example
{
    /// <summary>
    /// A test station's part: records a pass with its measured values for the serial given on the
    /// command line, then reads the values back.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example.exe <10-character serial>");
                return 2;
            }
            RunCard card = new RunCard();
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["VOLT"] = "4.2";
            values["IR"] = "20";
            string message;
            bool saved = card.SaveTestLog("P1", "FT-L1", 5, 101, args[0], true, "", values, out message);
            Console.WriteLine("SaveTestLog: " + saved + " " + message);

            Dictionary<string, string> read;
            bool found = card.FindTestLog(5, args[0], out read, out message);
            Console.WriteLine("FindTestLog: " + found + " " + message);
            foreach (KeyValuePair<string, string> value in read)
                Console.WriteLine("  " + value.Key + " = " + value.Value);
            return saved && found ? 0 : 1;
        }
    }
}

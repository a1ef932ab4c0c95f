using System;
using System.Data;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace AutoRunCard.Tests
{
    /// <summary>
    /// Jobs 23, 24: the station PC's name, addresses and MAC, and the week of a picker's date.
    /// </summary>
    public class StationPcTests
    {
        [Fact]
        public void StationPcIsRecordedWithItsMacAddress()
        {
            Assert.Equal("True", new RunCard().GetDNSinfo("PC-L1", "N-PC-01"));
            DataRow row = Db.Query("SELECT * FROM SFCS_PROGRAM_PCWORKINFO WHERE subline = :p0", "PC-L1").Rows[0];
            Assert.Equal("N-PC-01", row["sitename"]);
            Assert.Equal("API2014111701", row["workid"]);
            Assert.Equal(Dns.GetHostName(), row["computername"]);
            Assert.NotEqual("", row["localip"]);
            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", (string)row["macaddress"]);
        }

        private static int Week(int year, int month, int day)
        {
            DateTimePicker picker = new DateTimePicker();
            picker.Value = new DateTime(year, month, day);
            return RunCard.GetWeekOfYear(picker);
        }

        [Fact]
        public void WeekOneEndsOnTheFirstSaturday()
        {
            // 1 January 2026 is a Thursday: the 3rd is in week 1, Sunday the 4th starts week 2.
            Assert.Equal(1, Week(2026, 1, 1));
            Assert.Equal(1, Week(2026, 1, 3));
            Assert.Equal(2, Week(2026, 1, 4));
            Assert.Equal(51, Week(2026, 12, 14));
            Assert.Equal(53, Week(2026, 12, 31));
        }
    }
}

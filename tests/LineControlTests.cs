/*
 * These tests cover three line-control calls of RunCard against rows that the static constructor
 * seeds once: the stop-line flag, the one-time pass of a B serial, and label-printer serials
 * numbered per work order. Lines, sites and serials all start with KIT, which keeps these rows
 * apart from those of the other test classes sharing the database. Within a test, later asserts
 * depend on rows written by earlier calls.
 */
using System;
using Xunit;

namespace AutoRunCard.Tests
{
    /// <summary>
    /// Jobs 14, 15, 20: the stop-line check, the B-serial limit and the label printer serial.
    /// </summary>
    public class LineControlTests
    {
        static LineControlTests()
        {
            Db.Station("KIT-L1", 401, "N-KIT-01", 21, "KIT");
            Db.Station("KIT-L2", 402, "N-KIT-02", 21, "KIT");
            // Db.Station registers each line as "line,wsId"; these rows add "line,site name", the
            // form that the unregistered-line message in FlaggedLineMustStop is built from.
            Db.Execute("INSERT INTO JJ_PROGRAM_VERSIONCONTROL (program_name, version, description) VALUES (:p0, :p1, :p2)", "AutoApi", "2014111701", "KIT-L1,N-KIT-01");
            Db.Execute("INSERT INTO JJ_PROGRAM_VERSIONCONTROL (program_name, version, description) VALUES (:p0, :p1, :p2)", "AutoApi", "2014111701", "KIT-L2,N-KIT-02");
            // Only KIT-L1 is flagged; KIT-L2 has no row, and that is expected to give a successful
            // call with no stop.
            Db.Execute("INSERT INTO AUTO_STOP_LINE (subline, site_name, stop_flag) VALUES (:p0, :p1, :p2)", "KIT-L1", "N-KIT-01", "Y");
            Db.Execute("INSERT INTO SFCS_HOLD_DETAIL (sn, locked) VALUES (:p0, :p1)", "KITH0001", "Y");
        }

        [Fact]
        public void FlaggedLineMustStop()
        {
            RunCard card = new RunCard();
            bool stop;
            string message;
            Assert.True(card.NeedStopLine("KIT-L1", "N-KIT-01", out stop, out message), message);
            Assert.True(stop);
            Assert.Equal("NG", card.CheckSnHold("KITH0001"));
            Assert.True(card.NeedStopLine("KIT-L2", "N-KIT-02", out stop, out message), message);
            Assert.False(stop);
            Assert.False(card.NeedStopLine("KIT-L9", "N-KIT-09", out stop, out message));
            Assert.Equal("AutoApi->KIT-L9,N-KIT-09->版本未維護！", message);
        }

        [Fact]
        public void BSerialPassesOnce()
        {
            RunCard card = new RunCard();
            Assert.Equal("OK", card.InsertTemp("KITB0001"));
            Assert.Equal("NG", card.CheckSnHold("KITH0001"));
            Assert.Equal("NG", card.InsertTemp("KITB0001"));
        }

        [Fact]
        public void LabelPrinterSerialsCountPerWorkOrder()
        {
            Db.Execute("INSERT INTO WIP_WO (wo_no, part_no, org_id, wo_key) VALUES (:p0, :p1, :p2, :p3)", "WO-PRT", "PN-PRT-12345", 51, 88);
            RunCard card = new RunCard();
            DateTime today = DateTime.Today;
            const string Table = "123456789BCDFGHJKLMNPQRSTUVWXYZ";
            // Table has 31 characters, one per day, and year uses its last two digits. On 4 March
            // 2026 this gives Table[25] = 'U', month '3' and day '4', so the prefix is
            // OB12345ABCDEU34L4.
            string prefix = "OB12345ABCDE" + Table[today.Year % 100 - 1] + "123456789ABC"[today.Month - 1] + Table[today.Day - 1] + "L4";
            string sn, message;

            // The first print ends in 001, and its range row carries wo_key 88 from the WIP_WO row
            // above.
            Assert.True(card.Get_PrintBarCode("N-KIT-01", "KIT-L1", "WO-PRT", "ABCDE99999", "OB", "L4", 0, out sn, out message), message);
            Assert.Equal(prefix + "001", sn);
            Assert.Equal(88, Convert.ToInt32(Db.Query("SELECT wo_key FROM WIP_RUNCARD_RANGER WHERE sn_begin = :p0", sn).Rows[0][0]));
            Assert.Equal("ABCDE99999", Db.Query("SELECT sn2d FROM SFCS_1DPRINTER_LOG WHERE sn = :p0", sn).Rows[0][0]);
            Assert.True(card.Get_PrintBarCode("N-KIT-01", "KIT-L1", "WO-PRT", "ABCDE99999", "OB", "L4", 0, out sn, out message), message);
            Assert.Equal(prefix + "002", sn);

            // With 003 already logged, the third call fails and names that serial instead of
            // moving on to 004.
            Db.Execute("INSERT INTO SFCS_1DPRINTER_LOG (org_id, sn) VALUES (:p0, :p1)", 51, prefix + "003");
            Assert.False(card.Get_PrintBarCode("N-KIT-01", "KIT-L1", "WO-PRT", "ABCDE99999", "OB", "L4", 0, out sn, out message));
            Assert.Equal("系統已存在此SN:" + prefix + "003", message);
            Assert.False(card.Get_PrintBarCode("N-KIT-01", "KIT-L1", "WO-NONE", "ABCDE99999", "OB", "L4", 0, out sn, out message));
            Assert.Equal("料號不存在", message);
        }
    }
}

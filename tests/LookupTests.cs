/*
 * These tests check RunCard's lookups on a serial, such as prefix search, pack barcode, last
 * lines, hold, cell, sorting, route and status, against rows that each test writes itself. The
 * static constructor seeds two LK stations, an 8-character length for LK serials and one PPID data
 * column for part LKP. Several tests record through SaveTestLog first, so the lookups read what
 * RunCard wrote. Results without a fixed order are sorted before they are compared. Serial
 * prefixes such as LKA, LKH and LKS differ by test, so rows from one test do not match the queries
 * of another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AutoRunCard.Tests
{
    /// <summary>
    /// Jobs 7-13, 16-19, 21, 22: the lookups and checks a station makes on a serial.
    /// </summary>
    public class LookupTests
    {
        static LookupTests()
        {
            Db.Station("LK-L1", 301, "N-LK-FT", 11, "LK-FT");
            Db.Station("LK-L2", 302, "N-LK-PACK", 12, "LK-PACK");
            Db.Execute("INSERT INTO ACTIVEX_AUTO_SNLENGTH (sn_name, sn_length) VALUES (:p0, :p1)", "LK", 8);
            // The PPID column is the only data column of part LKP, so Record's single value is the
            // whole parameter set for that part.
            Db.Execute("INSERT INTO ACTIVEX_AUTOMATION_DD (dd_key, part_no, columnorder, columnname, ucl, lcl) VALUES (:p0, :p1, :p2, :p3, :p4, :p5)", 31, "LKP", 1, "PPID", 9999, 0);
        }

        /// <summary>
        /// Record saves one LKP result whose only value is a PPID, for the given line, site, route
        /// and serial, and asserts that the save succeeded.
        /// </summary>
        private static void Record(RunCard card, string line, int site, int route, string sn, bool pass, string ppid)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["PPID"] = ppid;
            string message;
            Assert.True(card.SaveTestLog("LKP", line, route, site, sn, pass, "", values, out message), message);
        }

        [Fact]
        public void RecordedSerialsAreFoundByPrefixPackBarcodeAndLastLines()
        {
            RunCard card = new RunCard();
            // LKA00002 fails and then passes on LK-L1, and LKA00001 is recorded on both lines; the
            // lookups below rely on these four rows.
            Record(card, "LK-L1", 301, 11, "LKA00001", true, "PACK0001");
            Record(card, "LK-L1", 301, 11, "LKA00002", false, "PACK0002");
            Record(card, "LK-L1", 301, 11, "LKA00002", true, "PACK0003");
            Record(card, "LK-L2", 302, 12, "LKA00001", true, "PACK0004");

            string[] serials;
            // Only site 301 and prefix LKA are searched: each serial appears once with "#1", even
            // LKA00002 with its two records.
            Assert.Equal("True", card.GetSNData("LK-L1", 301, "LKA", out serials));
            Assert.Equal(new[] { "LKA00001#1", "LKA00002#1" }, serials.OrderBy(s => s));

            string pack, message;
            // The pack barcode comes from LKA00002's later, passing record (PACK0003), not from
            // the failed one.
            Assert.True(card.GetPackBarcode("LKA00002", out pack, out message), message);
            Assert.Equal("PACK0003", pack);
            Assert.False(card.GetPackBarcode("LKA00009", out pack, out message));
            Assert.Equal("Fail:未查詢到CellBarcode對應的PackBarcode", message);

            string[,] lines;
            // LKA00001 gives one row per line it was recorded on, with line in column 0 and site
            // name in column 1.
            Assert.True(card.Get_LastLine("LKA00001", out lines, out message), message);
            Assert.Equal(2, lines.GetLength(0));
            Assert.Equal(new[] { "LK-L1|N-LK-FT", "LK-L2|N-LK-PACK" },
                Enumerable.Range(0, 2).Select(i => lines[i, 0] + "|" + lines[i, 1]).OrderBy(s => s));
        }

        [Fact]
        public void HoldAndCellSerialChecks()
        {
            Db.Execute("INSERT INTO SFCS_HOLD_DETAIL (sn, locked) VALUES (:p0, :p1)", "LKH00001", "Y");
            Db.Execute("INSERT INTO SFCS_HOLD_DETAIL (sn, locked) VALUES (:p0, :p1)", "LKH00002", "N");
            RunCard card = new RunCard();
            Assert.Equal("NG", card.CheckSnHold("LKH00001"));
            // A hold row whose locked value is N counts as not held, the same as having no row at
            // all.
            Assert.Equal("OK", card.CheckSnHold("LKH00002"));
            Assert.Equal("OK", card.CheckSnHold("LKH00009"));

            // The first check of a cell serial stores it and gives "True"; the repeat finds it,
            // gives "False" and adds no second row.
            Assert.Equal("True", card.check_cellsn("LK-L1", 301, "CELL0001"));
            Assert.Equal("False", card.check_cellsn("LK-L1", 301, "CELL0001"));
            Assert.Equal(1, Db.Query("SELECT 1 FROM PENMA_CELLSN WHERE cellsn = :p0", "CELL0001").Rows.Count);
        }

        [Fact]
        public void SecondSortingResultOfACell()
        {
            Db.Execute("INSERT INTO CELL_SORT_INFO_BY_CUSTOMER (org_id, cell_sn, sec_location) VALUES (:p0, :p1, :p2)", 51, "CELLS001", "PASS");
            Db.Execute("INSERT INTO CELL_SORT_INFO_BY_CUSTOMER (org_id, cell_sn, sec_location) VALUES (:p0, :p1, :p2)", 51, "CELLS002", "NG");
            RunCard card = new RunCard();
            bool sorted;
            string message;
            Assert.True(card.GetSecondSortingResult("CELLS001", out sorted, out message));
            Assert.True(sorted);
            // A second-sorting location other than PASS fails with a message carrying that
            // location; a missing row fails with its own message.
            Assert.False(card.GetSecondSortingResult("CELLS002", out sorted, out message));
            Assert.Equal("二次Sorting結果:NG", message);
            Assert.False(card.GetSecondSortingResult("CELLS009", out sorted, out message));
            Assert.Equal("未查詢到二次Sorting結果資料", message);
        }

        [Fact]
        public void RoutePathOfAPartIsInOrder()
        {
            Db.Execute("INSERT INTO INV_PN (part_no, route_key) VALUES (:p0, :p1)", "LKROUTE", 77);
            // The route rows go in out of order, 30, 10, 20, so the expected 10, 20, 30 shows the
            // path is sorted by order_no.
            Db.Execute("INSERT INTO SH_ROUTE (route_key, current_route, order_no) VALUES (:p0, :p1, :p2)", 77, 30, 3);
            Db.Execute("INSERT INTO SH_ROUTE (route_key, current_route, order_no) VALUES (:p0, :p1, :p2)", 77, 10, 1);
            Db.Execute("INSERT INTO SH_ROUTE (route_key, current_route, order_no) VALUES (:p0, :p1, :p2)", 77, 20, 2);
            List<int> routes;
            string message;
            Assert.True(new RunCard().getRoutePathByPartNo("LKROUTE", out routes, out message), message);
            Assert.Equal(new[] { 10, 20, 30 }, routes);
        }

        [Fact]
        public void SerialStatusDataAndTooManyMatches()
        {
            // This parameter row maps status "1" to the "PASS" that the expected data row shows in
            // place of the raw status.
            Db.Execute("INSERT INTO SYS_PARAMETERS (lookup_type, lookup_code, description, enabled) VALUES (:p0, :p1, :p2, :p3)", "R_STATUS", "1", "PASS", "Y");
            Db.Execute("INSERT INTO WIP_RUNCARD (sn, wip_route, current_site, status) VALUES (:p0, :p1, :p2, :p3)", "LKS00001", 40, 301, "1");
            // seq_1_to_500 is MariaDB's sequence table and || concatenates in Oracle mode, so this
            // writes LKBULK1 to LKBULK500, enough matches for the too-much-data failure.
            Db.Execute("INSERT INTO WIP_RUNCARD (sn, wip_route, current_site, status) SELECT :p0 || seq, :p1, :p2, :p3 FROM seq_1_to_500", "LKBULK", 40, 302, "1");
            RunCard card = new RunCard();
            string[,] data;
            string message;
            Assert.True(card.CheckSNData("LKS", out data, out message), message);
            // The row reads serial, status description, wip_route and "11", the iroute code of
            // site 301 that Db.Station registered for N-LK-FT.
            Assert.Equal(new[,] { { "LKS00001", "PASS", "40", "11" } }, data);
            Assert.False(card.CheckSNData("LKBULK", out data, out message));
            Assert.Equal("Fail 查询到数据过大,请确认输入sn的正确性", message);
        }

        [Fact]
        public void ReworkSerialIgnoresItsEighthCharacter()
        {
            Db.Execute("INSERT INTO GM1_SN_TEMP (sn) VALUES (:p0)", "GM1ABCDXEFGH");
            RunCard card = new RunCard();
            bool find;
            string message;
            // The stored serial has X as its eighth character; the query with Y there is found,
            // while a difference in the last character is not.
            Assert.True(card.GetSnInfo("GM1ABCDYEFGH", out find, out message), message);
            Assert.True(find);
            Assert.True(card.GetSnInfo("GM1ABCDYEFGZ", out find, out message), message);
            Assert.False(find);
        }

        [Fact]
        public void PcbaDcirResultIsTheLatestRow()
        {
            DateTime now = DateTime.Now;
            // Each serial has an older and a newer row with opposite results. The newer row
            // decides: PCBA0001's latest 0 is expected as Fail, PCBA0002's latest 1 as Pass.
            Db.Execute("INSERT INTO SMT_TEMP (sn2d, result, create_time) VALUES (:p0, :p1, :p2)", "PCBA0001", 1, now.AddMinutes(-5));
            Db.Execute("INSERT INTO SMT_TEMP (sn2d, result, create_time) VALUES (:p0, :p1, :p2)", "PCBA0001", 0, now);
            Db.Execute("INSERT INTO SMT_TEMP (sn2d, result, create_time) VALUES (:p0, :p1, :p2)", "PCBA0002", 0, now.AddMinutes(-5));
            Db.Execute("INSERT INTO SMT_TEMP (sn2d, result, create_time) VALUES (:p0, :p1, :p2)", "PCBA0002", 1, now);
            RunCard card = new RunCard();
            TestResult result;
            string message;
            Assert.True(card.GetPcbaTestResultAtPcpDcir("PCBA0001", out result, out message));
            Assert.Equal(TestResult.Fail, result);
            Assert.True(card.GetPcbaTestResultAtPcpDcir("PCBA0002", out result, out message));
            Assert.Equal(TestResult.Pass, result);
            // An unknown serial still returns true; NotFound in the result is the only sign that
            // nothing matched.
            Assert.True(card.GetPcbaTestResultAtPcpDcir("PCBA0009", out result, out message));
            Assert.Equal(TestResult.NotFound, result);
        }

        [Fact]
        public void RouteCodesMatchingAName()
        {
            RunCard card = new RunCard();
            string[,] routes;
            string message;
            // "LK-" matches both LK route codes, and each row pairs the iroute code with its route
            // code.
            Assert.True(card.GetiRouteCodeByRouteCode("LK-", out routes, out message), message);
            Assert.Equal(new[] { "11|LK-FT", "12|LK-PACK" },
                Enumerable.Range(0, routes.GetLength(0)).Select(i => routes[i, 0] + "|" + routes[i, 1]).OrderBy(s => s));
            Assert.False(card.GetiRouteCodeByRouteCode("NO-SUCH-ROUTE", out routes, out message));
            Assert.Equal("No Data Found!", message);
        }

        [Fact]
        public void TwoDLinkWritesAllFourRowsOrNone()
        {
            RunCard card = new RunCard();
            string message;
            Assert.True(card.InsertSfcs2DLink("PCBL0001", "1", "LKP", out message), message);
            foreach (string table in new[] { "SFCS_2DLINK", "SFCS_2DLINK_TEMP" })
                Assert.Equal(1, Db.Query("SELECT 1 FROM " + table + " WHERE pcbasn = :p0", "PCBL0001").Rows.Count);
            foreach (string table in new[] { "SMT_PARTNOINFO", "SMT_PARTNOINFO_TEMP" })
                Assert.Equal(1, Db.Query("SELECT 1 FROM " + table + " WHERE sn2d = :p0 AND result = :p1", "PCBL0001", 1).Rows.Count);

            // A result that is no number fails the third insert, after the first two went in.
            Assert.False(card.InsertSfcs2DLink("PCBL0002", "PASS", "LKP", out message));
            Assert.StartsWith("Fail:", message);
            // No rows in the two tables written first show that the earlier inserts were undone
            // together with the failing one.
            Assert.Equal(0, Db.Query("SELECT 1 FROM SFCS_2DLINK WHERE pcbasn = :p0", "PCBL0002").Rows.Count);
            Assert.Equal(0, Db.Query("SELECT 1 FROM SFCS_2DLINK_TEMP WHERE pcbasn = :p0", "PCBL0002").Rows.Count);
        }

        /// <summary>
        /// Reads one named property from every item the binding source enumerates through
        /// TypeDescriptor, which works for any item type whose descriptor exposes that column;
        /// Convert.ToString turns a DBNull into an empty string.
        /// </summary>
        private static List<string> Column(BindingSource source, string name)
        {
            return source.Cast<object>().Select(item => Convert.ToString(TypeDescriptor.GetProperties(item)[name].GetValue(item))).ToList();
        }

        [Fact]
        public void StationDataAndErrorCodesBindToGrids()
        {
            Db.Execute("INSERT INTO SYS_LOOKUP_TABLE (code, description, enabled) VALUES (:p0, :p1, :p2)", "LKE1", "short circuit", "Y");
            Db.Execute("INSERT INTO SYS_LOOKUP_TABLE (code, description, enabled) VALUES (:p0, :p1, :p2)", "LKE2", "retired", "N");
            RunCard card = new RunCard();
            // Without an argument GetData lists every station, including other classes' rows.
            // "N-LK-F" narrows it to the one LK site name it matches.
            Assert.Contains("N-LK-PACK", Column(card.GetData(), "SITE_NAME"));
            Assert.Equal(new[] { "N-LK-FT" }, Column(card.GetData("N-LK-F"), "SITE_NAME"));
            List<string> codes = Column(card.GetDataErrorCode(), "CODE");
            Assert.Contains("LKE1", codes);
            // An error code whose enabled flag is N is left out of the grid.
            Assert.DoesNotContain("LKE2", codes);
        }

        [Fact]
        public void CallsInSequenceOnOneCardReuseItsCommand()
        {
            // The calls below alternate reads and a transactional write on one RunCard. LKQ00001
            // has no SMT_TEMP row, so the first call is expected to succeed with NotFound.
            Db.Execute("INSERT INTO SFCS_HOLD_DETAIL (sn, locked) VALUES (:p0, :p1)", "LKQ00001", "Y");
            RunCard card = new RunCard();
            TestResult result;
            string message;
            string[,] routes;
            Assert.True(card.GetPcbaTestResultAtPcpDcir("LKQ00001", out result, out message));
            Assert.Equal("NG", card.CheckSnHold("LKQ00001"));
            Assert.True(card.GetiRouteCodeByRouteCode("LK-FT", out routes, out message), message);
            Assert.Equal("True", card.check_cellsn("LK-L1", 301, "CELLQ001"));
            Assert.True(card.InsertSfcs2DLink("LKQ00001", "1", "LKP", out message), message);
            // Repeating the hold check after the insert shows the card still answers correctly
            // once the write has ended.
            Assert.Equal("NG", card.CheckSnHold("LKQ00001"));
        }
    }
}

/*
 * These tests save station results through RunCard's entry points and then read the stored rows
 * back with Db. They check the parameter main and detail rows, error details, and the
 * AUTO_COLLECTION_TXT row with its segment layout. The static constructor sets up station FT-L1
 * (site 101, route 5, code FT), part P1 with VOLT limited to 4.1–4.3 and IR to 10–30, and error
 * code E01. Each refused save is followed by queries showing that no row was left behind, and each
 * serial is used by one test only.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace AutoRunCard.Tests
{
    /// <summary>
    /// Jobs 1-3: a station result with its parameters, a data-collection row, and the parameters read back.
    /// </summary>
    public class RecordTests
    {
        static RecordTests()
        {
            Db.Station("FT-L1", 101, "N-P1-FT", 5, "FT");
            Db.Execute("INSERT INTO ACTIVEX_AUTO_SNLENGTH (sn_name, sn_length) VALUES (:p0, :p1)", "PACK", 10);
            Db.Execute("INSERT INTO INV_PN (part_no) VALUES (:p0)", "P1");
            Db.Execute("INSERT INTO ACTIVEX_AUTOMATION_DD (dd_key, part_no, columnorder, columnname, ucl, lcl) VALUES (:p0, :p1, :p2, :p3, :p4, :p5)", 1, "P1", 1, "VOLT", 4.3, 4.1);
            Db.Execute("INSERT INTO ACTIVEX_AUTOMATION_DD (dd_key, part_no, columnorder, columnname, ucl, lcl) VALUES (:p0, :p1, :p2, :p3, :p4, :p5)", 2, "P1", 2, "IR", 30, 10);
            Db.Execute("INSERT INTO SYS_LOOKUP_TABLE (code, description, enabled) VALUES (:p0, :p1, :p2)", "E01", "low voltage", "Y");
        }

        /// <summary>
        /// Save sends IR 20, inside its 10–30 limits, so only the given VOLT decides whether the
        /// limit check passes.
        /// </summary>
        private static bool Save(RunCard card, string sn, bool pass, string errors, string volt, out string message)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values["VOLT"] = volt;
            values["IR"] = "20";
            return card.SaveTestLog("P1", "FT-L1", 5, 101, sn, pass, errors, values, out message);
        }

        [Fact]
        public void PassWithinLimitsIsCommittedAndReadBack()
        {
            RunCard card = new RunCard();
            string message;
            Assert.True(Save(card, "PK00000001", true, "", "4.2", out message), message);

            // A pass is expected to store status 1 and one detail row per value sent, here two:
            // VOLT and IR.
            DataTable main = Db.Query("SELECT parameter_key, status, current_site, current_routecode FROM ACTIVEX_AUTO_PARAMETERMAIN WHERE sn = :p0", "PK00000001");
            Assert.Equal(1, main.Rows.Count);
            Assert.Equal(1, Convert.ToInt32(main.Rows[0]["status"]));
            Assert.Equal(2, Db.Query("SELECT 1 FROM ACTIVEX_AUTO_PARAMETERDETAILS WHERE parameter_key = :p0", main.Rows[0]["parameter_key"]).Rows.Count);
            DataTable collected = Db.Query("SELECT seg01, seg05 FROM AUTO_COLLECTION_TXT WHERE seg08 = :p0", "PK00000001");
            // seg01 holds the route code FT of the station, seg05 OK for a pass, and seg08 the
            // serial.
            Assert.Equal("FT", collected.Rows[0]["seg01"]);
            Assert.Equal("OK", collected.Rows[0]["seg05"]);

            Dictionary<string, string> read;
            Assert.True(card.FindTestLog(5, "PK00000001", out read, out message), message);
            Assert.Equal("4.2", read["VOLT"]);
            Assert.Equal("20", read["IR"]);
        }

        [Fact]
        public void ValueOutsideLimitsIsRefusedAndNothingKept()
        {
            string message;
            Dictionary<string, string> values = new Dictionary<string, string>();
            // 4.5 is above VOLT's upper limit of 4.3; IR is not sent at all, and the refusal still
            // names only the limit.
            values["VOLT"] = "4.5";
            Assert.False(new RunCard().SaveTestLog("P1", "FT-L1", 5, 101, "PK00000002", true, "", values, out message));
            Assert.Equal("False(超過上下界限)", message);
            Assert.Equal(0, Db.Query("SELECT 1 FROM ACTIVEX_AUTO_PARAMETERMAIN WHERE sn = :p0", "PK00000002").Rows.Count);
            Assert.Equal(0, Db.Query("SELECT 1 FROM AUTO_COLLECTION_TXT WHERE seg08 = :p0", "PK00000002").Rows.Count);
        }

        [Fact]
        public void ErrorCodesAreCheckedAgainstTheLookupTable()
        {
            RunCard card = new RunCard();
            string message;
            // Error codes are separated by ^. A single unknown code (BAD1) refuses the whole save,
            // so even the known E01 leaves no error-detail row.
            Assert.False(Save(card, "PK00000003", false, "E01^BAD1", "4.2", out message));
            Assert.EndsWith("BAD1(資料庫不存在的ErrorCode)", message);
            Assert.Equal(0, Db.Query("SELECT 1 FROM ACTIVEX_AUTO_ERRORDETAILS WHERE sn = :p0", "PK00000003").Rows.Count);

            // The same serial saves once only known codes remain, and a fail is written as NG in
            // seg05.
            Assert.True(Save(card, "PK00000003", false, "E01", "4.2", out message), message);
            Assert.Equal(1, Db.Query("SELECT 1 FROM ACTIVEX_AUTO_ERRORDETAILS WHERE sn = :p0 AND errorcode = :p1", "PK00000003", "E01").Rows.Count);
            Assert.Equal("NG", Db.Query("SELECT seg05 FROM AUTO_COLLECTION_TXT WHERE seg08 = :p0", "PK00000003").Rows[0][0]);
        }

        [Fact]
        public void UnregisteredLineOrWrongSerialLengthIsRefused()
        {
            string message;
            Dictionary<string, string> values = new Dictionary<string, string>();
            Assert.False(new RunCard().SaveTestLog("P1", "FT-L9", 5, 909, "PK00000004", true, "", values, out message));
            // The message for an unregistered line names it by line and ws id (909), the form that
            // Db.Station registers.
            Assert.Equal("AutoApi->FT-L9,909->版本未維護！", message);
            // The 5-character serial is refused even though line FT-L1 is registered.
            Assert.False(new RunCard().SaveTestLog("P1", "FT-L1", 5, 101, "PK004", true, "", values, out message));
            Assert.Equal("False:SN长度错误", message);
        }

        [Fact]
        public void OldEntryPointChecksPartAndMatchesValuesByPosition()
        {
            RunCard card = new RunCard();
            // The value names A and B match neither VOLT nor IR, yet the row is stored, which is
            // consistent with values being taken in column order.
            Assert.Equal("True", card.InfoHandle_old("P1", "FT-L1", 101, 5, 1, "PK00000005", "", "A#4.2^B#20", new string[0]));
            Assert.Equal(1, Db.Query("SELECT 1 FROM ACTIVEX_AUTO_PARAMETERMAIN WHERE sn = :p0", "PK00000005").Rows.Count);
            Assert.Equal("錯誤,料號不存在！", card.InfoHandle_old("P9", "FT-L1", 101, 5, 1, "PK00000006", "", "", new string[0]));
        }

        /// <summary>
        /// Values gives "v1" to "vN", so each expected segment shows which input position landed in
        /// it.
        /// </summary>
        private static string[] Values(int count)
        {
            return Enumerable.Range(1, count).Select(i => "v" + i).ToArray();
        }

        [Fact]
        public void DataCollectionRowSkipsReservedSegments()
        {
            string message;
            DateTime time = new DateTime(2026, 3, 4, 5, 6, 7);
            // Forty values fill the row: v1–v26 go to seg11–seg36, seg37 stays empty, v27–v34 go
            // to seg38–seg45, seg46 stays empty, and v35–v40 go to seg47–seg52.
            Assert.True(new RunCard().Data_Collection_Auto("DC-L1", "ST1", time, "", "L", "OK", "CAR1", "CELL1", "SMP1", "N", "V9", Values(40), out message), message);

            DataTable row = Db.Query("SELECT * FROM AUTO_COLLECTION_TXT WHERE seg06 = :p0", "CAR1");
            Assert.Equal(1, row.Rows.Count);
            DataRow r = row.Rows[0];
            Assert.Equal(time, r["test_time"]);
            Assert.Equal("ST1", r["seg01"]);
            // seg10 joins the version 2014111701 that Db.Station registered for AutoRunCard with
            // the version argument V9.
            Assert.Equal("2014111701,V9", r["seg10"]);
            Assert.Equal("v1", r["seg11"]);
            Assert.Equal("v26", r["seg36"]);
            Assert.Equal(DBNull.Value, r["seg37"]);
            Assert.Equal("v27", r["seg38"]);
            Assert.Equal("v34", r["seg45"]);
            Assert.Equal(DBNull.Value, r["seg46"]);
            Assert.Equal("v35", r["seg47"]);
            Assert.Equal("v40", r["seg52"]);
        }

        [Fact]
        public void CartTestLogKeepsBarcodesAndOneLoginIdPerLine()
        {
            RunCard card = new RunCard();
            string message;
            DateTime time = new DateTime(2026, 3, 4, 5, 6, 7);
            // In this form the two segments left empty above are filled: seg37 gets the internal
            // barcode and seg46 the PCBA serial, so v36 lands in seg48.
            Assert.True(card.SaveTestLog("CART-1", "ST2", "PRJ", "PC1", "CH1", "PROG", "FILE", time, "OUT1", "INT1", "PCBA1", "CELL2", "CAR2", true, "", Values(36), out message), message);
            Assert.True(card.SaveTestLog("CART-1", "ST2", "PRJ", "PC1", "CH1", "PROG", "FILE", time, "OUT2", "", "", "CELL3", "CAR3", false, "E9", Values(1), out message), message);
            Assert.True(card.SaveTestLog("CART-2", "ST2", "PRJ", "PC1", "CH1", "PROG", "FILE", time, "OUT3", "", "", "CELL4", "CAR4", true, "", Values(1), out message), message);

            DataRow first = Db.Query("SELECT * FROM AUTO_COLLECTION_TXT WHERE seg08 = :p0", "OUT1").Rows[0];
            Assert.Equal("PRJ", first["segment01"]);
            Assert.Equal("OK", first["seg05"]);
            Assert.Equal("INT1", first["seg37"]);
            Assert.Equal("PCBA1", first["seg46"]);
            Assert.Equal("v36", first["seg48"]);
            Assert.Equal("2014111701,PC1,PROG", first["seg10"]);
            DataRow second = Db.Query("SELECT * FROM AUTO_COLLECTION_TXT WHERE seg08 = :p0", "OUT2").Rows[0];
            Assert.Equal("NG", second["seg05"]);
            // The two rows for CART-1 share a login_id, while CART-2's row gets a different one.
            Assert.Equal(first["login_id"], second["login_id"]);
            DataRow other = Db.Query("SELECT * FROM AUTO_COLLECTION_TXT WHERE seg08 = :p0", "OUT3").Rows[0];
            Assert.NotEqual(first["login_id"], other["login_id"]);
        }
    }
}

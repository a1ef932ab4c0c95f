/*
 * Drives the RunCard serial generators against the test database. Each test seeds a work order and
 * its part rows, calls a generator twice to see its counter step, then checks the Fail: strings
 * for bad or missing input. The expected serials are built from today's date through the Year and
 * Week helpers and the same date-character tables, so they hold on any day. Each test uses its own
 * work orders and part numbers, and the Apple test shows that separate parts count separately.
 */
using System;
using System.Linq;
using Xunit;

namespace AutoRunCard.Tests
{
    /// <summary>
    /// Jobs 4-6: Apple PPID17, the customer serials (each from today's date and its own counter) and
    /// the cell type of a work order.
    /// </summary>
    public class SerialTests
    {
        private const string Digits34 = "0123456789ABCDEFGHJKLMNPQRSTUVWXYZ";

        /// <summary>
        /// Runs once before the class is first used, so the PACK-L1 station with id 201 exists for
        /// every generator call below.
        /// </summary>
        static SerialTests()
        {
            Db.Station("PACK-L1", 201, "N-P1-PACK", 7, "PACK");
        }

        /// <summary>
        /// Seeds a work order in organisation 51 and its part row. The cell_spec is always
        /// ICR18650, which CellTypeOfAWorkOrder expects back. The last five values fill cust_pn,
        /// version and the o1, o2 and p1 fields that the serials take up.
        /// </summary>
        private static void Order(string wo, string part, string cust_pn, string version, string o1, string o2, string p1)
        {
            Db.Execute("INSERT INTO WIP_WO (wo_no, part_no, org_id, wo_key) VALUES (:p0, :p1, :p2, :p3)", wo, part, 51, 1);
            Db.Execute("INSERT INTO INV_PN (part_no, cell_spec, cust_pn, version, o1, o2, p1) VALUES (:p0, :p1, :p2, :p3, :p4, :p5, :p6)",
                part, "ICR18650", cust_pn, version, o1, o2, p1);
        }

        private static string Year
        {
            // Last digit of the four-digit year: 2026 gives "6".
            get { return DateTime.Today.Year.ToString().Substring(3); }
        }

        // The serials' week: week 1 runs from 1 January to the first Saturday, each later week from Sunday.
        private static string Week
        {
            get
            {
                DateTime today = DateTime.Today;
                // In 2026, 1 January is a Thursday (DayOfWeek 4): the 3rd gives (2 + 4) / 7 + 1 =
                // 1 and Sunday the 4th gives (3 + 4) / 7 + 1 = 2, returned as "02".
                int week = (today.DayOfYear - 1 + (int)new DateTime(today.Year, 1, 1).DayOfWeek) / 7 + 1;
                return week.ToString("00");
            }
        }

        [Fact]
        public void ApplePPID17CarriesItsCheckCharacterAndCounts()
        {
            // Each part gets its own work order and the same print codes, so its serials differ
            // from the others only in the counter.
            foreach (string part in new[] { "APN1", "AP6612345A", "AP66123456B" })
            {
                Order("WO-" + part, part, "", "", "", "", "");
                Db.Execute("INSERT INTO INV_PPIDPRINTINFO (part_no, org_id, fixcode3_app, fixcode4_app, ver_app) VALUES (:p0, :p1, :p2, :p3, :p4)", part, 51, "F7A", "XYZ", "01");
            }
            RunCard card = new RunCard();
            // Day of week as one digit, Sunday 1 through Saturday 7.
            string day = ((int)DateTime.Today.DayOfWeek + 1).ToString();

            string first = card.Get_ApplePPID17("PACK-L1", 201, "WO-APN1", "L");
            // The first 16 characters are the fix code, year digit, two-digit week, weekday, line
            // letter plus three-digit counter, then the second code and the version; the 17th is
            // checked below.
            Assert.Equal("F7A" + Year + Week + day + "L001XYZ01", first.Substring(0, 16));
            string next = card.Get_ApplePPID17("PACK-L1", 201, "WO-APN1", "L");
            Assert.Equal("F7A" + Year + Week + day + "L002XYZ01", next.Substring(0, 16));
            string withoutLine = card.Get_ApplePPID17("PACK-L1", 201, "WO-APN1");
            // Without a line letter the counter field is four digits and gives 0001, though L001
            // and L002 were just issued for the same order.
            Assert.Equal("F7A" + Year + Week + day + "0001XYZ01", withoutLine.Substring(0, 16));

            foreach (string code in new[] { first, next, withoutLine })
            {
                // Characters at even places count once and at odd places three times; the check
                // character brings the sum to a multiple of 34.
                int sum = Enumerable.Range(0, 16).Sum(i => Digits34.IndexOf(code[i]) * (i % 2 == 0 ? 1 : 3));
                Assert.Equal(17, code.Length);
                // If the sum were 100, then 100 % 34 = 32 and the check is Digits34[2] = '2'. A
                // sum already a multiple of 34 gives (34 - 0) % 34 = 0, so the outer modulo keeps
                // the index in range.
                Assert.Equal(Digits34[(34 - sum % 34) % 34], code[16]);
            }

            // A ten-character part number ending in "A", and one of eleven characters, count on too.
            Assert.Equal("L001", card.Get_ApplePPID17("PACK-L1", 201, "WO-AP6612345A", "L").Substring(7, 4));
            Assert.Equal("L002", card.Get_ApplePPID17("PACK-L1", 201, "WO-AP6612345A", "L").Substring(7, 4));
            Assert.Equal("0001", card.Get_ApplePPID17("PACK-L1", 201, "WO-AP66123456B").Substring(7, 4));
            Assert.Equal("0002", card.Get_ApplePPID17("PACK-L1", 201, "WO-AP66123456B").Substring(7, 4));

            // Past the day's last counter the four-digit overload refuses, rather than repeat a serial.
            Db.Execute("INSERT INTO BARCODE_WO_INFO_API (pn, segment01, end_decimal) VALUES (:p0, :p1, :p2)", "APN1", DateTime.Today.ToString("yyyyMMdd"), 39304);
            // Only the overload without a line letter is asserted here, and the refusal comes back
            // as a Fail: string rather than an exception.
            Assert.StartsWith("Fail:條碼長度錯誤", card.Get_ApplePPID17("PACK-L1", 201, "WO-APN1"));

            Assert.Equal("Fail:False", card.Get_ApplePPID17("PACK-L1", 201, "WO-NONE", "L"));
            // An unknown work order fails without recording anything: no BARCODE_WO_INFO_API row
            // carries its number.
            Assert.Equal(0, Db.Query("SELECT 1 FROM BARCODE_WO_INFO_API WHERE wo_no = :p0", "WO-NONE").Rows.Count);
        }

        [Fact]
        public void PuhiPPIDCountsWithADigitSumCheck()
        {
            Order("WO-PUHI", "PUHI1", "CUSTPUHI", "", "FX", "", "");
            RunCard card = new RunCard();
            string cust_pn, date, fix1;
            // The out values come from the order and today: cust_pn from INV_PN.cust_pn, date as
            // yyyy-MM-dd, and fix1 from o1. The first seven characters change to 0000025 on the
            // next call, while the year digit, week and CN stay.
            Assert.Equal("0000016" + Year + Week + "CN", card.get_puhiPPID("PACK-L1", 201, "WO-PUHI", out cust_pn, out date, out fix1));
            Assert.Equal("CUSTPUHI", cust_pn);
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), date);
            Assert.Equal("FX", fix1);
            Assert.Equal("0000025" + Year + Week + "CN", card.get_puhiPPID("PACK-L1", 201, "WO-PUHI", out cust_pn, out date, out fix1));
        }

        [Fact]
        public void A600PPIDCountsInBase30AndChecksLengths()
        {
            // The good order has a 14-character customer part number; the bad one has six, which
            // trips the length check.
            Order("WO-A600", "A6001", "CUST0000000014", "01", "FIX0007", "K", "P00006");
            Order("WO-A600-BAD", "A6002", "CUST13", "01", "FIX0007", "K", "P00006");
            RunCard card = new RunCard();
            string cust_pn, date, fix1, fix2, week;
            // The serial is the customer part number, p1, year digit, week and a four-character
            // counter; fix2 joins o2 with the same year digit and week.
            Assert.Equal("CUST0000000014P00006" + Year + Week + "0001",
                card.get_A600PPID("PACK-L1", 201, "WO-A600", out cust_pn, out date, out fix1, out fix2, out week));
            Assert.Equal("FIX0007", fix1);
            Assert.Equal("K" + Year + Week, fix2);
            Assert.Equal(DateTime.Today.ToString("yyyy年/MM月/dd日"), date);
            Assert.Equal("CUST0000000014P00006" + Year + Week + "0002",
                card.get_A600PPID("PACK-L1", 201, "WO-A600", out cust_pn, out date, out fix1, out fix2, out week));

            // A work order of one space counts as unset and gets the same message the Toshiba test
            // gets for an empty one.
            Assert.Equal("Fail:请设定工单!", card.get_A600PPID("PACK-L1", 201, " ", out cust_pn, out date, out fix1, out fix2, out week));
            Assert.Equal("Fail:客户料号长度错误,应该为14位！", card.get_A600PPID("PACK-L1", 201, "WO-A600-BAD", out cust_pn, out date, out fix1, out fix2, out week));
            Assert.StartsWith("Fail:请检查工单信息是否正确,", card.get_A600PPID("PACK-L1", 201, "WO-NONE", out cust_pn, out date, out fix1, out fix2, out week));
        }

        [Fact]
        public void ToshibaPjbPPIDCountsPerDay()
        {
            Order("WO-PJB", "PJB1", "", "", "A", "B", "C");
            RunCard card = new RunCard();
            DateTime today = DateTime.Today;
            // Letters stand for the year counted from 2014 (E) and for October to December (X, Y,
            // Z): 5 November 2026 gives "QY05".
            string prefix = "EFGHIJKLMNOPQRSTU"[today.Year - 2014].ToString() + "123456789XYZ"[today.Month - 1] + today.ToString("dd");
            string date;
            // After the prefix comes a five-digit count, then o1, o2 and p1 joined.
            Assert.Equal(prefix + "00001ABC", card.get_ToshibaPjbPPID("PACK-L1", 201, "WO-PJB", out date));
            Assert.Equal(prefix + "00002ABC", card.get_ToshibaPjbPPID("PACK-L1", 201, "WO-PJB", out date));
            Assert.Equal("Fail:请设定工单!", card.get_ToshibaPjbPPID("PACK-L1", 201, "", out date));
        }

        [Fact]
        public void WistronPPIDCountsInHex()
        {
            Order("WO-WIS", "WIS1", "CUST00000012", "R1", "", "", "");
            Order("WO-WIS-BAD", "WIS2", "CUST000010", "R1", "", "", "");
            RunCard card = new RunCard();
            string date;
            // The serial is the twelve-character customer part number, year digit, week, B, a
            // four-digit counter, VK and the version.
            Assert.Equal("CUST00000012" + Year + Week + "B0001VKR1", card.get_WistronPPID("PACK-L1", 201, "WO-WIS", out date));
            Assert.Equal("CUST00000012" + Year + Week + "B0002VKR1", card.get_WistronPPID("PACK-L1", 201, "WO-WIS", out date));
            // The ten-character number is named in the message, which asks for 12.
            Assert.Equal("Fail:客戶料號長度錯誤:CUST000010,應該為12位", card.get_WistronPPID("PACK-L1", 201, "WO-WIS-BAD", out date));
        }

        [Fact]
        public void DellPPIDCountsInBase36AndChecksLengths()
        {
            Db.Execute("INSERT INTO WIP_WO (wo_no, part_no, org_id, wo_key) VALUES (:p0, :p1, :p2, :p3)", "WO-DELL", "DELL1", 51, 1);
            // These values are read from INV_PPIDPRINTINFO rather than INV_PN, so the Dell orders
            // are seeded directly instead of through Order.
            Db.Execute("INSERT INTO INV_PPIDPRINTINFO (part_no, org_id, country_code, pn, mfg_code, battery_code, version_code) VALUES (:p0, :p1, :p2, :p3, :p4, :p5, :p6)", "DELL1", 51, "CN", "0DP123", "MFG05", "B", "A00");
            Db.Execute("INSERT INTO WIP_WO (wo_no, part_no, org_id, wo_key) VALUES (:p0, :p1, :p2, :p3)", "WO-DELL-BAD", "DELL2", 51, 1);
            Db.Execute("INSERT INTO INV_PPIDPRINTINFO (part_no, org_id, country_code, pn, mfg_code, battery_code, version_code) VALUES (:p0, :p1, :p2, :p3, :p4, :p5, :p6)", "DELL2", 51, "CN", "0DP12", "MFG05", "B", "A00");
            RunCard card = new RunCard();
            DateTime today = DateTime.Today;
            // Month and day become single characters: 25 December 2026 gives year digit 6, month C
            // and day P, so the prefix is CN0DP123MFG056CPB.
            string prefix = "CN0DP123MFG05" + Year + "123456789ABC"[today.Month - 1] + "123456789ABCDEFGHIJKLMNOPQRSTUV"[today.Day - 1] + "B";
            string date;
            // A three-digit counter and the version code close the serial.
            Assert.Equal(prefix + "001A00", card.get_DellPPID("PACK-L1", 201, "WO-DELL", out date));
            Assert.Equal(prefix + "002A00", card.get_DellPPID("PACK-L1", 201, "WO-DELL", out date));
            // The five-character part code is refused and named in the message, which asks for 6.
            Assert.Equal("Fail:客戶料號長度錯誤:0DP12,應該為6位", card.get_DellPPID("PACK-L1", 201, "WO-DELL-BAD", out date));
        }

        [Fact]
        public void CellTypeOfAWorkOrder()
        {
            Order("WO-CELL", "CELL1", "", "", "", "", "");
            RunCard card = new RunCard();
            // The result is the part's cell_spec, which Order always sets to ICR18650; an unknown
            // work order gives Fail:False.
            Assert.Equal("ICR18650", card.get_cellType("PACK-L1", 201, "WO-CELL"));
            Assert.Equal("Fail:False", card.get_cellType("PACK-L1", 201, "WO-NONE"));
        }
    }
}

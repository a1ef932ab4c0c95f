/*
 * Declares the enum and interface through which callers reach a run-card service: station data
 * collection, per-customer PPID retrieval, serial and cell checks, test-log storage and lookup,
 * route queries, barcode printing, and WinForms binding sources. Most members report success as a
 * bool and return error text through an out string, while the lookup members return their result
 * as a string. No state or call order is defined here; each implementation supplies both.
 */
using System;
using System.Collections.Generic;

namespace AutoRunCard
{
    /// <summary>
    /// A three-way outcome, so a caller can tell a missing result apart from Pass and Fail instead
    /// of squeezing it into a bool.
    /// </summary>
    public enum TestResult
    { 
            /// <summary>
            /// Values are implicitly numbered from zero in declared order, so inserting a member
            /// ahead of an existing one shifts any stored integer values.
            /// </summary>
            Pass,
            Fail,
            /// <summary>
            /// Numeric value 2 under the implicit numbering.
            /// </summary>
            NotFound
    }

    /// <summary>
    /// Any class that implements this must supply every member below, including each overload
    /// separately.
    /// </summary>
    public interface IRunCard
    {
        #region  处理工号卡

        /// <summary>
        /// Takes both fixed named arguments and a free string array for extra values. It returns a
        /// string and has no separate out message, so a caller must read any failure from the
        /// returned text.
        /// </summary>
        string InfoHandle(string strPartNO, string strSubLine, Int32 isite, Int32 iRoute, Int32 iStatus, string strSn, string strErrorCode, string strParam, string[] ArryParams);
        ////处理工票号
        bool Data_Collection_Auto(string strSubLine, string sStationCode, DateTime sRecordingTime, string sErrorCode,
             string sLeftRight, string sTestResult, string sCarrierBarcode, string sCellBarcode, string sSmpCode, string sReworkable, string sProVer, string[] ArryParams, out string StrMessage);
        // 无线性能测试需要调用的参数文件
        string Get_ApplePPID17(string strSubLine, Int32 isite, string strWO, string strLineCode);

        /// <summary>
        /// Overload of the member above without the line-code argument. Implementers must provide
        /// both, and a caller picks one by whether it passes a line code.
        /// </summary>
        string Get_ApplePPID17(string strSubLine, Int32 isite, string strWO);
        /// <summary>
        /// Returns the PPID string and also fills three out values. C# makes every implementation
        /// assign each out parameter on any normal return, so callers always get them set, even if
        /// empty.
        /// </summary>
        string get_puhiPPID(string strSubLine, Int32 isite, string strWO, out string strCust_PN, out string strDate, out string strFix1);

        /// <summary>
        /// Same pattern with six out values. A caller must declare all of them even when it only
        /// needs the returned string.
        /// </summary>
        string get_A600PPID(string strSubLine, Int32 isite, string strWO, out string strCust_PN, out string strDate, out string strFix1, out string strFix2, out string strWeek);

        /// <summary>
        /// Shares its signature with the next two members and differs only in name, so the compiler
        /// will not catch a caller invoking the wrong customer's variant.
        /// </summary>
        string get_ToshibaPjbPPID(string strSubLine, Int32 isite, string strWO, out string strDate);

        string get_WistronPPID(string strSubLine, Int32 isite, string strWO, out string strDate);

        string get_DellPPID(string strSubLine, Int32 isite, string strWO, out string strDate);

        /// <summary>
        /// Uses the same sub-line, site and work-order arguments as the PPID members but returns
        /// only a string.
        /// </summary>
        string get_cellType(string strSubLine, Int32 isite, string strWO);

        /// <summary>
        /// Returns a string and also outputs a string array, whose length and layout are left to
        /// the implementation.
        /// </summary>
        string GetSNData(string strSubLine, Int32 isite, string strSN, out string[] arraysn);

        //验证SN是否被HOLD
        string CheckSnHold(string strSn);

        //验证cellsn是否被HOLD
        string check_cellsn(string strSubLine, Int32 isite, string strcellsn);

            //验证cellsn被异常切板
        bool GetPackBarcode(string sCellBarcode, out string sPackBarcode, out string sErrMsg);

        #endregion

        #region SaveTestLog
        //保存测试结果
        bool SaveTestLog(string sPartNumber, string sLineName, int iRouteId, int iSiteId, string sSerialNumber, bool bPass, string sErrorCode, Dictionary<string, string> DicTestValue, out string sErrorMessage);

        //小车的测试结果
        bool SaveTestLog(string sLineName, string sStationName, string sProjectName, string sComputerName, string sTestingChannel, string sTestingProgramName, string sTestingFileName, DateTime testingTime, string sOuterBarCode, string sInternalBarcode, string sPcbaBarcode,
         string sCellBarcode, string sCarrierBarcode, bool isPass, string sErrorCode, string[] testValues, out string sErrorMessage);

        //读取测试结果
        bool FindTestLog(int iRouteId, string sSerialNumber, out Dictionary<string, string> DicTestValue, out string sErrorMessage);

        //读取CELL二选结果
        bool GetSecondSortingResult(string sCellSN, out bool bSortingResult, out string sErrorMessage);

        //获取工单的ROUTE
        bool getRoutePathByPartNo(string part_no, out List<Int32> Routes, out string sErrorMessage);

        //读取SN的属性值
        bool CheckSNData(string strSn, out string[,] arraysn, out string sErrMsg);

        //套料线是否停线
        bool NeedStopLine(string strSubLine, string strSite, out bool bNeedStopLine, out string strErrMsg);

        /// <summary>
        /// 限制B-SN过站
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        string InsertTemp(string sn);
       
        //---获取PhysCell对应的SN的信息
        bool GetSnInfo(string str_sn, out bool find, out string str_Mesage);
        /// <summary>
        /// The bool reports whether the lookup itself ran, while testResult carries the outcome,
        /// including NotFound.
        /// </summary>
        bool GetPcbaTestResultAtPcpDcir(string sn, out TestResult testResult, out string errMsg);
        //----根据Route_Code获取对应的iRoute
        bool GetiRouteCodeByRouteCode(string Route_Code, out string[,] arrayiroute, out string strMessage);

        /// <summary>
        /// 焊接打印SN插入到SFCS2D_LINK
        /// </summary>
        /// <param name="Sn"></param>
        /// <param name="Result"></param>
        /// <param name="Pn"></param>
        /// <param name="strMessage"></param>
        /// <returns></returns>
        bool InsertSfcs2DLink(string Sn, string Result, string Pn, out string strMessage);

        /// <summary>
        /// 包裝線打印BarCode,前提條件没有跑過PACK下線站.
        /// </summary>
        /// <param name="strSiteName">SiteName：N-PUMA2-FT, N-A1278-FT, ...</param>
        /// <param name="strLineName">LineName：PUMA2-SMT-TOP-CHIP, A1278-FA, ...</param>
        /// <param name="wo_no">Wo</param>
        /// <param name="Barcode">输入条码 OuterBarCode 或是, \CstSn\LpnSn\... </param>
        /// <param name="Stage">输入 Br：BarCodeRelation, OB：OuterBarCode, CstSn, LpnSn,CarrierSn,CellSn, ... </param>
        /// <param name="Vender_Code">输入 厂外代码 L4, L10...</param>
        /// <param name="Type">Resverd</param>
        /// <param name="Sn">返回值</param>
        /// <param name="StrMessage">错误返回</param>
        /// <returns></returns>
        bool Get_PrintBarCode(string strSiteName, string strLineName, string wo_no, string Barcode, string Stage, string Vender_Code, Int32 Type, out string Sn, out string StrMessage);

        /// <summary>
        /// 判斷産品是否跑過下線站
        /// </summary>
        /// <param name="sn">Sn</param>
        /// <param name="list">返回值</param>
        /// <param name="str_Message">错误消息返回值</param>
        /// <returns></returns>
        bool Get_LastLine(string sn, out string[,] list, out string str_Message);

        
        #endregion

        #region 测试交換數據

        /// <summary>
        /// Returning BindingSource ties this interface to System.Windows.Forms, so every
        /// implementing assembly must reference it.
        /// </summary>
        System.Windows.Forms.BindingSource GetData();

        /// <summary>
        /// Overload restricted by site name. Implementers must provide both this and the
        /// parameterless form above.
        /// </summary>
        System.Windows.Forms.BindingSource GetData(string strSiteName);

        System.Windows.Forms.BindingSource GetDataErrorCode();

        #endregion
    }
}

/*
 * Shop-floor gateway that does all its work over one Oracle connection. Each public entry point
 * opens conMain and usually starts tranMain. Most then run a version check against
 * JJ_PROGRAM_VERSIONCONTROL and call private helpers that all share the one cmdMain. Helpers
 * report success as the exact string "True" and failure as a message, so each step runs only when
 * the one before it returned "True". At the end the entry point commits on "True", otherwise rolls
 * back, and closes the connection in finally. The flows cover station passes with parameter limit
 * checks, free-form test logs in AUTO_COLLECTION_TXT, serial-number generators that read the last
 * counter from BARCODE_WO_INFO tables and store the next one, and read-only lookups; since
 * conMain, cmdMain and tranMain are instance fields, calls on one instance have to run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.Data.OracleClient;
using System.Management;
using System.Net;

namespace AutoRunCard
{
    /// <summary>
    /// 条码自动比对
    /// </summary>
    public class RunCard : IRunCard
    {
        /// <summary>
        /// Version this library reports. CheckVersion requires it to appear in the comma list
        /// stored for the line and site, and CheckVersion1 needs a row with exactly this value. It
        /// is written to dllVersion, SEGMENT02 and seg10 of collection rows. InsertSfcs2DLink also
        /// parses it with Convert.ToInt32 as a user id, so it has to stay all digits.
        /// </summary>
        private string strVersion = "2014111701";
        /// <summary>
        /// Only the length of this string (10) is read. A part number of exactly that length ending
        /// in "A" has the "A" dropped both when the API counter is read and when it is stored, so
        /// both spellings share one counter.
        /// </summary>
        private string strLength = "0123456789";
        /// <summary>
        /// Shared connection. Every entry point opens it and closes it in finally, so it is closed
        /// again between calls.
        /// </summary>
        private OracleConnection conMain = new OracleConnection("Data Source=EZSHOPFLOOR;User=<user>;Password=<password>");
        /// <summary>
        /// Transactional entry points replace this with conMain.CreateCommand(); read-only ones
        /// reuse the held instance and only set its Connection. That is why NeedStopLine and
        /// InsertTemp set CommandType back to Text in finally before later callers send plain SQL.
        /// </summary>
        private OracleCommand cmdMain = new OracleCommand();
        private const string digits = "0123456789ABCDEFGHJKLMNPQRSTUVWXYZ";
        /// <summary>
        /// Transaction of the running entry point, created right after Open. GetYYMMD and
        /// GetCodeSequence use this field directly instead of getting it as a parameter, so they
        /// only work inside an entry point that has set it.
        /// </summary>
        private OracleTransaction tranMain;
        /// <summary>
        /// 错误代码处理 
        /// </summary>
        /// <param name="cmdErrorDetails">OracleCommand</param>
        /// <param name="iProcessKey">iProcessKey</param>
        /// <param name="strSubLine">strSubLine</param>
        /// <param name="strSn">strSn</param>
        /// <param name="strPartNo">strPartNo</param>
        /// <param name="iSite">iSite</param>
        /// <param name="iRoute">iRoute</param>
        /// <param name="strErrorCode">strErrorCode</param>
        /// <param name="iParameter_Key">iParameter_Key</param>
        /// <returns>string</returns>
        private string CheckErrorCode(OracleCommand cmdErrorDetails, long iProcessKey, string strSubLine, string strSn, string strPartNo, int iSite, int iRoute, string strErrorCode, int iParameter_Key)
        {
            // Checks a ^-separated list of error codes against sys_lookup_table and, only when
            // every code is known, inserts one ActiveX_Auto_ErrorDetails row per code inside the
            // caller's transaction. Returns "True" on success, otherwise a message. Example:
            // "E1^E2" runs two lookups and then two inserts, each row taking a new
            // AX_AUTO_PROCESSERRORKEY value.
            string strTempResult = "True";

            // An empty list counts as a pass and writes nothing. A null list passes this test and
            // then throws at Split below.
            if (strErrorCode == "")
                return strTempResult;

            // Split keeps empty segments, so "A^^B" gives three codes to check, the middle one
            // empty.
            string[] strSplitErrorCode = strErrorCode.Split('^');

            // The command text is set once; each pass of the loop only rebinds :code.
            cmdErrorDetails.CommandText = "SELECT 1 CODE FROM sys_lookup_table WHERE code=:code";

            for (int i = 0; i < strSplitErrorCode.Length; i++)
            {
                bool bIsError = false;

                // Parameters are cleared on every pass because the same command object carries
                // every statement of the transaction.
                cmdErrorDetails.Parameters.Clear();
                cmdErrorDetails.Parameters.Add(new OracleParameter("code", strSplitErrorCode[i]));

                // One reader per code. It is disposed in finally before the command runs again for
                // the next code.
                OracleDataReader dr = cmdErrorDetails.ExecuteReader();
                try
                {
                    // Any returned row marks the code as known; the row's content is never read.
                    while (dr.Read())
                    {
                        bIsError = true;//查询到错误代码
                    }
                    // Unknown codes are collected into strTempResult with ^ between them, and
                    // known codes leave it unchanged, so after the loop it differs from "True"
                    // exactly when some code was missing.
                    if (!bIsError)
                    {
                        //记录不到ErrorCode 
                        if (strTempResult.Length == 0)
                            strTempResult = strSplitErrorCode[i];//第一句就不存在
                        else
                            strTempResult = strTempResult + "^" + strSplitErrorCode[i];//第二句开始不存在
                    }
                }
                finally
                {
                    // Disposing in finally releases the reader even when Read throws, before the
                    // shared command is reused.
                    if (dr != null) dr.Dispose();
                }
            }

            // A single unknown code stops the method here, before any insert, so validation never
            // leaves part of a list in the details table.
            if (strTempResult != "True")
            {
                return strTempResult + "(資料庫不存在的ErrorCode)";
            }

            try
            {
                // Error_key is taken from a sequence inside the SQL, so each row gets a fresh key
                // without a separate query.
                cmdErrorDetails.CommandText = "INSERT INTO ActiveX_Auto_ErrorDetails " +
                                                 " (org_id,Process_key,Error_key,subline,part_no,sn,current_site,current_Routecode,ErrorCode,PARAMETER_KEY) " +
                                                 "VALUES " +
                                                 " (:org_id,:Process_key,AX_AUTO_PROCESSERRORKEY.nextval,:subline,:part_no,:sn,:current_site,:current_Routecode,:ErrorCode,:PARAMETER_KEY)";

                // Second pass over the same codes, now writing one row each. Duplicate codes such
                // as "E1^E1" give two rows.
                for (int i = 0; i < strSplitErrorCode.Length; i++)
                {
                    cmdErrorDetails.Parameters.Clear();
                    // org_id 51 is the same literal used by the other inserts and filters in this
                    // class.
                    cmdErrorDetails.Parameters.Add(new OracleParameter("org_id", 51));
                    // Callers pass 1 here as the process key.
                    cmdErrorDetails.Parameters.Add(new OracleParameter("Process_key", iProcessKey));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("subline", strSubLine));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("part_no", strPartNo));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("sn", strSn));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("current_site", iSite));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("current_Routecode", iRoute));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("ErrorCode", strSplitErrorCode[i]));
                    // PARAMETER_KEY ties each error row to the ActiveX_Auto_ParameterMain header
                    // written by the caller.
                    cmdErrorDetails.Parameters.Add(new OracleParameter("PARAMETER_KEY", iParameter_Key));
                    // A failure midway leaves the earlier rows in the transaction. The caller's
                    // rollback on any result other than "True" removes them.
                    cmdErrorDetails.ExecuteNonQuery();
                }
            }
            catch (OracleException ex)
            {
                // Insert failures become the exception text plus a suffix rather than an
                // exception, so the caller sees a result other than "True" and rolls back.
                strTempResult = ex.Message + "(ErrorCode寫入失敗)";
            }
            catch (Exception ex)
            {
                // Non-Oracle exceptions are reported the same way.
                strTempResult = ex.Message + "(ErrorCode寫入失敗)";
            }
            return strTempResult;
        }

        /// <summary>
        /// Records one station pass for the older flow. It draws a new parameter key, writes the
        /// ActiveX_Auto_ParameterMain header, and validates and stores the error codes through
        /// CheckErrorCode. It then checks each "name#value" item of strParam, by its position,
        /// against the part's limits in ActiveX_Automation_DD, and stores the values only when
        /// every item passed. Returns "True", a message, or a ^-joined list of per-item verdicts.
        /// </summary>
        public string CheckParameter2(OracleCommand cmdParamDetails, string strSubLine, string strSn, string strPartNo, int iSite, int iRoute, int iState, string strErrorCodeList, string strParam, string strVer, string[] ArryParams)
        {
            // Starts as "True" so that an empty strParam ends as success once the header and error
            // codes are written.
            string strTempResult = "True";

            //序列查詢
            cmdParamDetails.CommandText = "SELECT  AX_AUTO_ParameterKEY.nextval currkey FROM DUAL ";
            // Clearing drops parameters left from the previous statement; the sequence query takes
            // none.
            cmdParamDetails.Parameters.Clear();
            int currkey = 0;
            // nextval reserves the key before anything is inserted. Oracle sequences are not
            // rolled back, so a failed pass still uses up its key.
            OracleDataReader rdr = cmdParamDetails.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    // The key is read as a 32-bit int here; CheckParameter_Auto reads it as long.
                    currkey = rdr.GetInt32(rdr.GetOrdinal("currkey"));
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            try
            {
                // The header row goes in before any validation. Whether it stays depends only on
                // the caller committing on a final "True".
                cmdParamDetails.CommandText = " INSERT INTO ActiveX_Auto_ParameterMain " +
                                              "  (org_id,parameter_key,part_no,subline,sn,current_site,current_routecode,status,errorcodelist,dllVersion) " +
                                              "VALUES " +
                                              "(:org_id,:parameter_key,:part_no,:subline,:sn,:current_site,:current_routecode,:status,:errorcodelist,:dllVersion)";
                cmdParamDetails.Parameters.Clear();
                // Same fixed org_id as the other inserts.
                cmdParamDetails.Parameters.Add(new OracleParameter("org_id", 51));
                cmdParamDetails.Parameters.Add(new OracleParameter("parameter_key", currkey));
                cmdParamDetails.Parameters.Add(new OracleParameter("subline", strSubLine));
                cmdParamDetails.Parameters.Add(new OracleParameter("part_no", strPartNo));
                cmdParamDetails.Parameters.Add(new OracleParameter("sn", strSn));
                cmdParamDetails.Parameters.Add(new OracleParameter("current_site", iSite));
                cmdParamDetails.Parameters.Add(new OracleParameter("current_routecode", iRoute));
                // iState is the pass status supplied by the caller; the documentation of
                // InfoHandle_old gives 1 pass, 2 fail, 3 received.
                cmdParamDetails.Parameters.Add(new OracleParameter("status", iState));
                cmdParamDetails.Parameters.Add(new OracleParameter("errorcodelist", strErrorCodeList));
                cmdParamDetails.Parameters.Add(new OracleParameter("dllVersion", strVer));
                cmdParamDetails.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                // Returning here skips error codes and parameters, and the caller rolls back on
                // this message.
                return strTempResult = ex.Message + "(寫入參數主信息)";
            }
            catch (Exception ex)
            {
                return strTempResult = ex.Message + "(寫入參數主信息)";
            }
            //寫入paremeterMain
            strTempResult = CheckErrorCode(cmdParamDetails, 1, strSubLine, strSn, strPartNo, iSite, iRoute, strErrorCodeList, currkey);
            // A failed error-code step stops the method before any parameter is checked.
            if (strTempResult != "True") return strTempResult;

            // With no parameters, the result is the "True" returned by the error-code step.
            if (strParam == "")
                return strTempResult;

            // Items have the form "name#value" and are joined by ^. Here the name part is ignored:
            // item i is matched to the dictionary row with columnorder i + 1.
            string[] strSplitParam = strParam.Split('^');
            // Keyed by item index. Only items within limits are added, and they are written after
            // the loop only if every item passed.
            Dictionary<int, TeParam> listParame = new Dictionary<int, TeParam>();
            // Reassigned from Split on each pass; the initial array is only a starting value.
            string[] strgetParam = new string[2];
            string strvalue = "";
            bool bIsWork = true;
            for (int i = 0; i < strSplitParam.Length; i++)
            {
                // Reset per item, so one item's dictionary hit does not carry over to the next.
                bool bIsCheck = false;
                strgetParam = strSplitParam[i].Split('#');

                // An item without exactly one # ends the whole check with a fixed message, even
                // after earlier items were accepted. "a#b#c" is rejected as well as "a".
                if (strgetParam.Length == 2)
                {
                    strvalue = strgetParam[1];
                }
                else
                {
                    return strTempResult = "参数信息不正确";
                }

                // Lookup by position: the first item must be the part's columnorder 1, the second
                // columnorder 2, and so on.
                cmdParamDetails.CommandText = "SELECT dd_key,ucl,lcl FROM ActiveX_Automation_DD WHERE part_no=:part_no AND columnorder=:columnorder ";
                cmdParamDetails.Parameters.Clear();
                cmdParamDetails.Parameters.Add(new OracleParameter("part_no", strPartNo));
                cmdParamDetails.Parameters.Add(new OracleParameter("columnorder", i + 1));

                int dd_key = 0;
                double dbUcl = 0.0;
                double dbLcl = 0.0;
                // ExecuteReader runs inside the transaction, because the command was bound to
                // tranMain by the caller.
                OracleDataReader rdrParam = cmdParamDetails.ExecuteReader();
                try
                {
                    // If several rows match, the last row's key and limits are the ones used.
                    while (rdrParam.Read())
                    {
                        bIsCheck = true;
                        // dd_key is what the detail row stores to identify the parameter column.
                        dd_key = rdrParam.GetInt32(rdrParam.GetOrdinal("dd_key"));
                        // GetDouble throws on a NULL ucl or lcl. Nothing in this method catches
                        // it, so the entry point reports the message and rolls back.
                        dbUcl = rdrParam.GetDouble(rdrParam.GetOrdinal("ucl"));
                        dbLcl = rdrParam.GetDouble(rdrParam.GetOrdinal("lcl"));
                    }
                }
                finally
                {
                    if (rdrParam != null) rdrParam.Dispose();
                }
                // An unknown item does not throw. It adds an NG verdict and blocks the final
                // insert.
                if (bIsCheck)
                {
                    // double.Parse uses the current culture and throws on text that is not a
                    // number. The exception escapes to the entry point, which reports its message
                    // and rolls back.
                    double dbParam = double.Parse(strvalue);
                    // Both limits are inclusive. Example: with lcl 3.0 and ucl 4.2, the values 3.0
                    // and 4.2 are accepted and 4.21 is rejected.
                    if ((dbParam >= dbLcl && dbParam <= dbUcl))
                    {
                        // Verdicts are joined in item order, and the first item sets the string
                        // instead of appending. Example: items that pass, fail and pass give
                        // "True", then "^False(...)", then "^True".
                        if (i == 0)
                        {
                            strTempResult = "True";
                            TeParam objParam = new TeParam();
                            objParam.Key = dd_key;
                            objParam.Keyvalue = strvalue;
                            // Indexing with [i] instead of Add means each index is written once;
                            // items are stored in this same order later.
                            listParame[i] = objParam;
                        }
                        else
                        {
                            strTempResult = strTempResult + "^" + "True";
                            TeParam objParam = new TeParam();
                            objParam.Key = dd_key;
                            objParam.Keyvalue = strvalue;
                            listParame[i] = objParam;
                        }
                    }
                    else
                    {
                        if (i == 0)
                        {
                            // Out-of-range items keep their place in the verdict list, so the
                            // caller can see which position failed.
                            strTempResult = "False(超過上下界限)";
                        }
                        else
                        {
                            strTempResult = strTempResult + "^" + "False(超過上下界限)";
                        }

                        // One failed item leaves bIsWork false, so no detail rows are written and
                        // the verdict list is returned. The caller treats that list as failure.
                        bIsWork = false;
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        // A missing dictionary row also keeps its position in the verdict list.
                        strTempResult = "NG(數據字典沒有維護)";
                    }
                    else
                    {
                        strTempResult = strTempResult + "^" + "NG(數據字典沒有維護)";
                    }
                    // 不记录数据
                    bIsWork = false;//參數沒有登錄	所以要記錄錯誤
                }
            }
            // Reached with bIsWork true only when every item was known and within its limits.
            if (bIsWork)
            {
                // One detail row per accepted item, all under the same parameter_key as the
                // header.
                cmdParamDetails.CommandText = " INSERT INTO ActiveX_Auto_ParameterDetails " +
                                            "(org_id,parameter_key,dd_key,pvalue) " +
                                            "VALUES " +
                                            "(:org_id,:parameter_key,:dd_key,:pvalue)";

                // Each stored value is the original text of the item, not the parsed number.
                foreach (TeParam rowSaveParam in listParame.Values)
                {
                    try
                    {
                        int dd_key = rowSaveParam.Key;
                        string strValue = rowSaveParam.Keyvalue;
                        cmdParamDetails.Parameters.Clear();
                        cmdParamDetails.Parameters.Add(new OracleParameter("org_id", 51));
                        // currkey links the detail rows to the header inserted above.
                        cmdParamDetails.Parameters.Add(new OracleParameter("parameter_key", currkey));
                        cmdParamDetails.Parameters.Add(new OracleParameter("dd_key", dd_key));
                        cmdParamDetails.Parameters.Add(new OracleParameter("pvalue", strValue));
                        cmdParamDetails.ExecuteNonQuery();
                    }
                    catch (OracleException ex)
                    {
                        // A failure on one row returns at once; the caller's rollback removes the
                        // rows already inserted.
                        return strTempResult = ex.Message + "(寫入參數詳細信息)";
                    }
                    catch (Exception ex)
                    {
                        return strTempResult = ex.Message + "(寫入參數詳細信息)";
                    }
                }
                // The verdict list is replaced by a plain "True" once all rows are stored, so the
                // caller commits.
                strTempResult = "True";
            }
            return strTempResult;
        }
        /// <summary>
        /// 测试信息处理 
        /// </summary>
        /// <param name="strPartNO">part_no</param>
        /// <param name="strSubLine">subline</param>
        /// <param name="isite">site</param>
        /// <param name="iRoute">route</param>
        /// <param name="iStatus">status Pass=1|Fail=2|Received=3 </param>
        /// <param name="strSn">TLsn</param>
        /// <param name="strErrorCode">errorcode 用^分隔</param>
        /// <param name="strParam">参数code</param>
        /// <returns>string返回值</returns>
        public string InfoHandle_old(string strPartNO, string strSubLine, int isite, int iRoute, int iStatus, string strSn, string strErrorCode, string strParam, string[] ArryParams)
        {
            // Older station-pass entry point. In one transaction it checks the version for the
            // line and site, the part number, and the line/site/route combination, then runs
            // CheckParameter2. It commits only when the final string is exactly "True".
            string strTempResult = "False";

            try
            {
                // The connection is opened for this call and closed in finally.
                conMain.Open();

                // A fresh command is created and bound to the new transaction, so no command text
                // or parameters from earlier calls remain.
                cmdMain = conMain.CreateCommand();
                // Everything written by the helpers below belongs to this transaction until the
                // finally block decides.
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                //檢查Version
                CheckVersion(cmdMain, strVersion, strSubLine, isite);
                //檢查料號是否存在
                strTempResult = CheckPart_NO(cmdMain, strPartNO);
                // Each stage runs only when the previous one returned "True", so the first failure
                // message is what comes back.
                if (strTempResult == "True")
                {
                    //檢查站的對應corsite正確性
                    strTempResult = CheckLine(cmdMain, strSubLine, isite, iRoute);

                    if (strTempResult == "True")
                    {

                        //過站信息記錄 Pass=1|Fail=2|Received=3 
                        // 參數檢查 記錄1個返回信息
                        strTempResult = CheckParameter2(cmdMain, strSubLine, strSn, strPartNO, isite, iRoute, iStatus, strErrorCode, strParam, strVersion, ArryParams);

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from CheckVersion, CheckPart_NO, CheckLine or value parsing end up
                // here as the returned message.
                strTempResult = ex.Message;
            }
            finally
            {
                try
                {
                    // The exact string "True" is the only case that commits. Any verdict list or
                    // message rolls back everything written in this call.
                    if (strTempResult == "True")
                        tranMain.Commit();
                    else
                        tranMain.Rollback();
                }
                catch (Exception ex)
                {
                    // If commit or rollback itself throws, the exception text is replaced by a
                    // fixed message about reaching the server.
                    strTempResult = ex.Message;
                    strTempResult = "Fail:請確認 服務器 是否可以連接！";
                }
                // Close runs even after a failed commit or rollback.
                conMain.Close();
            }

            return strTempResult;
        }
        private string CheckErrorCode_Auto(OracleCommand cmdErrorDetails, long iProcessKey, string strSubLine, string strSn, string strPartNo, int iSite, int iRoute, string strErrorCode, long iParameter_Key)
        {
            #region
            // Automatic-flow version of CheckErrorCode. Besides the ActiveX_Auto_ErrorDetails rows
            // it writes AUTO_COLLECTION_TXT records: one "OK" record when there are no codes, or
            // one "NG" record per code. Each record carries the line's login id and the route code
            // of the site. The login and route lookups run through cmdMain, the rest through
            // cmdErrorDetails; InfoHandle passes cmdMain for both.
            string strTempResult = "";
            string strErrDesc = "";
            string strRowNo = "";
            string strMessage = "";
            // An empty array means the collection insert builds only seg01 to seg10 and binds no
            // extra values.
            string[] strUserProperty = new string[0] { };

            // Filled by Get_SEQ_COLLECTION_TXT with the ID of each collection row.
            long iMassDataTempK = 0;

            strTempResult = "True";

            //在Get Loing_Id 
            string strLoing_Id = Get_LoginIdByLine(cmdMain, strSubLine);
            // Only "Fail" is tested, because the helper's loop does not return "False".
            if (strLoing_Id == "Fail")
                return strTempResult = "False:生产Loing_Id失败";

            //在Get RouteCode By WsId
            string iRouteCode = Get_RouteCodeByWsId(cmdMain, iSite);
            // Get_RouteCodeByWsId returns "False" when the site has no row or the query fails.
            if (iRouteCode == "False")
                return strTempResult = "False:获取RouteCode失败";



            // With no error codes, one "OK" collection record is written and nothing goes to
            // ActiveX_Auto_ErrorDetails.
            if (strErrorCode == "")
            {
                // Reserves the ID for the collection row; a failure message is returned unchanged.
                strTempResult = Get_SEQ_COLLECTION_TXT(cmdErrorDetails, out iMassDataTempK);//在MASSDATATEMP出現異常；如過站數據記錄table不存在
                if (strTempResult == "True")
                {
                    // Arguments map by position. Three empty strings leave out the project,
                    // internal and PCBA columns. The route code goes to seg01 and the empty time
                    // to seg02, so Test_Time becomes the current client time. "OK" goes to seg05,
                    // the serial to seg08 and strVersion to seg10.
                    strTempResult = Insert_AUTO_COLLECTION_TXT(cmdErrorDetails, strErrDesc, strRowNo, strMessage, iRouteCode, iMassDataTempK, strMessage, "", "", "OK", "", "", strSn, "", strVersion, int.Parse(strLoing_Id), strUserProperty);
                }
                return strTempResult;
            }

            // Empty segments are kept by Split and are checked like any other code.
            string[] strSplitErrorCode = strErrorCode.Split('^');

            // Same validation as CheckErrorCode: an unknown code stops the method before any
            // insert.
            cmdErrorDetails.CommandText = "SELECT 1 CODE FROM sys_lookup_table WHERE code=:code";

            for (int i = 0; i < strSplitErrorCode.Length; i++)
            {
                bool bIsError = false;

                // Same reason as in CheckErrorCode: one command is reused, so parameters are
                // cleared on every pass.
                cmdErrorDetails.Parameters.Clear();
                cmdErrorDetails.Parameters.Add(new OracleParameter("code", strSplitErrorCode[i]));

                // The reader is disposed in finally before the next code is looked up.
                OracleDataReader dr = cmdErrorDetails.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        bIsError = true;//查询到错误代码
                    }
                    // Unknown codes are collected with ^ between them, so any missing code changes
                    // the result from "True".
                    if (!bIsError)
                    {
                        //记录不到ErrorCode 
                        if (strTempResult.Length == 0)
                            strTempResult = strSplitErrorCode[i];//第一句就不存在
                        else
                            strTempResult = strTempResult + "^" + strSplitErrorCode[i];//第二句开始不存在
                    }
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
            }

            // The collected unknown codes are returned with a suffix, and the caller's rollback
            // discards the collection rows already written.
            if (strTempResult != "True")
            {
                return strTempResult + "(資料庫不存在的ErrorCode)";
            }

            try
            {
                // Same detail insert as CheckErrorCode, but PARAMETER_KEY comes in as a long.
                cmdErrorDetails.CommandText = "INSERT INTO ActiveX_Auto_ErrorDetails " +
                                                 " (org_id,Process_key,Error_key,subline,part_no,sn,current_site,current_Routecode,ErrorCode,PARAMETER_KEY) " +
                                                 "VALUES " +
                                                 " (:org_id,:Process_key,AX_AUTO_PROCESSERRORKEY.nextval,:subline,:part_no,:sn,:current_site,:current_Routecode,:ErrorCode,:PARAMETER_KEY)";

                for (int i = 0; i < strSplitErrorCode.Length; i++)
                {
                    cmdErrorDetails.Parameters.Clear();
                    cmdErrorDetails.Parameters.Add(new OracleParameter("org_id", 51));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("Process_key", iProcessKey));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("subline", strSubLine));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("part_no", strPartNo));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("sn", strSn));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("current_site", iSite));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("current_Routecode", iRoute));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("ErrorCode", strSplitErrorCode[i]));
                    cmdErrorDetails.Parameters.Add(new OracleParameter("PARAMETER_KEY", iParameter_Key));
                    // The detail rows for all codes are inserted before any collection row, so a
                    // collection failure rolls them back together.
                    cmdErrorDetails.ExecuteNonQuery();
                }

                //插入過站數據到MASSDATATEMP
                for (int i = 0; i < strSplitErrorCode.Length; i++)
                {
                    //在MASSDATATEMP記錄; 
                    strTempResult = Get_SEQ_COLLECTION_TXT(cmdErrorDetails, out iMassDataTempK);//在MASSDATATEMP出現異常；如過站數據記錄table不存在
                    // Each code gets its own collection ID and row, with the code in seg03 and
                    // "NG" in seg05. The first failure returns its message, and the caller's
                    // rollback removes the earlier rows.
                    if (strTempResult == "True")
                    {
                        // The row has the same layout as the "OK" case above, except for seg03 and
                        // seg05.
                        strTempResult = Insert_AUTO_COLLECTION_TXT(cmdErrorDetails, strErrDesc, strRowNo, strMessage, iRouteCode, iMassDataTempK, "", strSplitErrorCode[i], "", "NG", "", "", strSn, "", strVersion, int.Parse(strLoing_Id), strUserProperty);
                        if (strTempResult != "True")
                        {
                            return strTempResult;
                        }
                    }
                    else
                    {
                        return strTempResult;
                    }
                }
            }
            catch (OracleException ex)
            {
                // Failures of the details insert or of a collection ID query that throws are
                // reported with the same suffix.
                strTempResult = ex.Message + "(ErrorCode寫入失敗)";
            }
            catch (Exception ex)
            {
                strTempResult = ex.Message + "(ErrorCode寫入失敗)";
            }
            // After the loop the result is the last insert's "True".
            return strTempResult;
            #endregion
        }
        /// <summary>
        /// Automatic-flow counterpart of CheckParameter2, with two differences. Each "name#value"
        /// item is matched to its dictionary row by column name, compared upper-case, instead of by
        /// position. A row whose ucl is 9999 marks a collected value, which is stored without a
        /// range check or numeric parsing. The parameter key is read as long, and the error codes
        /// go through CheckErrorCode_Auto, so collection rows are written too.
        /// </summary>
        public string CheckParameter_Auto(OracleCommand cmdParamDetails, string strSubLine, string strSn, string strPartNo, int iSite, int iRoute, int iState, string strErrorCodeList, string strParam, string strVer, string[] ArryParams)
        {
            string strTempResult = "True";

            //序列查詢
            cmdParamDetails.CommandText = "SELECT  AX_AUTO_ParameterKEY.nextval currkey FROM DUAL ";
            cmdParamDetails.Parameters.Clear();
            // Kept as long and passed on as long to the error-code and detail inserts.
            long currkey = 0;
            OracleDataReader rdr = cmdParamDetails.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    // GetInt64 leaves room for keys beyond the 32-bit range.
                    currkey = rdr.GetInt64(rdr.GetOrdinal("currkey"));
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            try
            {
                // As in CheckParameter2, the header row is inserted before validation; only the
                // caller's commit decides whether it stays.
                cmdParamDetails.CommandText = " INSERT INTO ActiveX_Auto_ParameterMain " +
                                              "  (org_id,parameter_key,part_no,subline,sn,current_site,current_routecode,status,errorcodelist,dllVersion) " +
                                              "VALUES " +
                                              "(:org_id,:parameter_key,:part_no,:subline,:sn,:current_site,:current_routecode,:status,:errorcodelist,:dllVersion)";
                cmdParamDetails.Parameters.Clear();
                cmdParamDetails.Parameters.Add(new OracleParameter("org_id", 51));
                cmdParamDetails.Parameters.Add(new OracleParameter("parameter_key", currkey));
                cmdParamDetails.Parameters.Add(new OracleParameter("subline", strSubLine));
                cmdParamDetails.Parameters.Add(new OracleParameter("part_no", strPartNo));
                cmdParamDetails.Parameters.Add(new OracleParameter("sn", strSn));
                cmdParamDetails.Parameters.Add(new OracleParameter("current_site", iSite));
                cmdParamDetails.Parameters.Add(new OracleParameter("current_routecode", iRoute));
                cmdParamDetails.Parameters.Add(new OracleParameter("status", iState));
                cmdParamDetails.Parameters.Add(new OracleParameter("errorcodelist", strErrorCodeList));
                cmdParamDetails.Parameters.Add(new OracleParameter("dllVersion", strVer));
                cmdParamDetails.ExecuteNonQuery();
            }
            catch (OracleException ex)
            {
                // Returning here skips the error-code and parameter steps, and the caller rolls
                // back.
                return strTempResult = ex.Message + "(寫入參數主信息)";
            }
            catch (Exception ex)
            {
                return strTempResult = ex.Message + "(寫入參數主信息)";
            }

            // When this returns "True", the detail and collection rows for the error codes are
            // already in the transaction. Anything else is returned as it is.
            strTempResult = CheckErrorCode_Auto(cmdParamDetails, 1, strSubLine, strSn, strPartNo, iSite, iRoute, strErrorCodeList, currkey);
            if (strTempResult != "True") return strTempResult;


            #region


            // Without parameters the result is the "True" returned by the error-code step.
            if (strParam == "")
                return strTempResult;

            // Items are "name#value" joined by ^, the format SaveTestLog builds from a dictionary.
            string[] strSplitParam = strParam.Split('^');
            // Keyed by item index, so a name given twice is checked and stored twice.
            Dictionary<int, TeParam> listParame = new Dictionary<int, TeParam>();
            string[] strgetParam = new string[2];
            string strColumnName = "";
            string strvalue = "";
            bool bIsWork = true;
            for (int i = 0; i < strSplitParam.Length; i++)
            {
                bool bIsCheck = false;
                strgetParam = strSplitParam[i].Split('#');
                // The name is read before the length check. Split always returns at least one
                // element, so this line itself never throws.
                strColumnName = strgetParam[0];
                // Exactly one # is required; any other shape ends the check with a fixed message.
                if (strgetParam.Length == 2)
                {
                    strvalue = strgetParam[1];
                }
                else
                {
                    return strTempResult = "参数信息不正确";
                }

                // Matching by name means the order of items in strParam does not matter, unlike
                // CheckParameter2.
                cmdParamDetails.CommandText = "SELECT dd_key,ucl,lcl FROM ActiveX_Automation_DD WHERE part_no=:part_no AND upper(columnname)=:columnname ";
                cmdParamDetails.Parameters.Clear();
                cmdParamDetails.Parameters.Add(new OracleParameter("part_no", strPartNo));
                // Both sides are compared upper-case, so "Volt" and "VOLT" find the same row.
                // ToUpper uses the current culture.
                cmdParamDetails.Parameters.Add(new OracleParameter("columnname", strColumnName.ToUpper()));

                int dd_key = 0;
                double dbUcl = 0.0;
                double dbLcl = 0.0;
                OracleDataReader rdrParam = cmdParamDetails.ExecuteReader();
                try
                {
                    // If several rows share the name for the part, the last one read supplies the
                    // key and limits.
                    while (rdrParam.Read())
                    {
                        bIsCheck = true;
                        dd_key = rdrParam.GetInt32(rdrParam.GetOrdinal("dd_key"));
                        dbUcl = rdrParam.GetDouble(rdrParam.GetOrdinal("ucl"));
                        dbLcl = rdrParam.GetDouble(rdrParam.GetOrdinal("lcl"));
                    }
                }
                finally
                {
                    if (rdrParam != null) rdrParam.Dispose();
                }
                if (bIsCheck)
                {
                    //是否是采集數據
                    if (dbUcl == 9999)
                    {
                        if (i == 0)
                        {
                            strTempResult = "True";
                            TeParam objParam = new TeParam();
                            objParam.Key = dd_key;
                            objParam.Keyvalue = strvalue;
                            // Collected values still enter the dictionary, so they are written
                            // with the range-checked ones.
                            listParame[i] = objParam;
                        }
                        else
                        {
                            strTempResult = strTempResult + "^" + "True";
                            TeParam objParam = new TeParam();
                            objParam.Key = dd_key;
                            objParam.Keyvalue = strvalue;
                            listParame[i] = objParam;
                        }
                    }
                    else//PASS數據
                    {
                        // Range-checked values must parse as double. A parse failure escapes to
                        // InfoHandle, which reports it and rolls back.
                        double dbParam = double.Parse(strvalue);
                        // Both limits are inclusive, as in CheckParameter2.
                        if ((dbParam >= dbLcl && dbParam <= dbUcl))
                        {
                            if (i == 0)
                            {
                                strTempResult = "True";
                                TeParam objParam = new TeParam();
                                objParam.Key = dd_key;
                                objParam.Keyvalue = strvalue;
                                listParame[i] = objParam;
                            }
                            else
                            {
                                strTempResult = strTempResult + "^" + "True";
                                TeParam objParam = new TeParam();
                                objParam.Key = dd_key;
                                objParam.Keyvalue = strvalue;
                                listParame[i] = objParam;
                            }
                        }
                        else
                        {
                            if (i == 0)
                            {
                                // The first verdict replaces the string; later ones are appended
                                // with ^.
                                strTempResult = "False(超過上下界限)";
                            }
                            else
                            {
                                strTempResult = strTempResult + "^" + "False(超過上下界限)";
                            }

                            // A single out-of-range item blocks all detail inserts for this pass.
                            bIsWork = false;
                        }
                    }
                }
                else
                {
                    if (i == 0)
                    {
                        // No dictionary row for the name gives an NG verdict and blocks the
                        // insert.
                        strTempResult = "NG(數據字典沒有維護)";
                    }
                    else
                    {
                        strTempResult = strTempResult + "^" + "NG(數據字典沒有維護)";
                    }
                    // 不记录数据
                    bIsWork = false;//參數沒有登錄	所以要記錄錯誤
                }
            }


            #endregion

            // Reached with bIsWork true only when every item was known and either collected or
            // within limits.
            if (bIsWork)
            {
                cmdParamDetails.CommandText = " INSERT INTO ActiveX_Auto_ParameterDetails " +
                                            "(org_id,parameter_key,dd_key,pvalue) " +
                                            "VALUES " +
                                            "(:org_id,:parameter_key,:dd_key,:pvalue)";

                // Rows are written in item order, each with its dd_key and its raw text value.
                foreach (TeParam rowSaveParam in listParame.Values)
                {
                    try
                    {
                        int dd_key = rowSaveParam.Key;
                        string strValue = rowSaveParam.Keyvalue;
                        cmdParamDetails.Parameters.Clear();
                        cmdParamDetails.Parameters.Add(new OracleParameter("org_id", 51));
                        cmdParamDetails.Parameters.Add(new OracleParameter("parameter_key", currkey));
                        cmdParamDetails.Parameters.Add(new OracleParameter("dd_key", dd_key));
                        cmdParamDetails.Parameters.Add(new OracleParameter("pvalue", strValue));
                        cmdParamDetails.ExecuteNonQuery();
                    }
                    catch (OracleException ex)
                    {
                        // A failed detail insert returns at once, and the caller rolls back the
                        // whole pass.
                        return strTempResult = ex.Message + "(寫入參數詳細信息)";
                    }
                    catch (Exception ex)
                    {
                        return strTempResult = ex.Message + "(寫入參數詳細信息)";
                    }
                }
                // All rows are stored, so the verdict list becomes a plain "True" and the caller
                // commits.
                strTempResult = "True";
            }

            return strTempResult;
        }
        /// <summary>
        /// Current station-pass entry point. In one transaction it checks the version for the line
        /// and site, the line/site/route combination and the serial length, then runs
        /// CheckParameter_Auto. Returns "True" after a commit, otherwise the first failure message
        /// or verdict list after a rollback. The dictionary overload of SaveTestLog calls this.
        /// </summary>
        public string InfoHandle(string strPartNO, string strSubLine, int isite, int iRoute, int iStatus, string strSn, string strErrorCode, string strParam, string[] ArryParams)
        {
            string strTempResult = "False";

            try
            {
                // Opened here and closed in finally; a second open on the same instance would
                // throw into the catch.
                conMain.Open();

                // A new command bound to the new transaction is used by every helper below.
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;

                //檢查Version
                CheckVersion(cmdMain, strVersion, strSubLine, isite);
                // strTempResult is set to "True" right here, so the following if always enters; a
                // version failure arrives as an exception instead.
                strTempResult = "True";
                if (strTempResult == "True")
                {
                    //檢查站的對應corsite正確性
                    strTempResult = CheckLine(cmdMain, strSubLine, isite, iRoute);

                    // Line, site and route must share one row in SH_SITE_VIEW before anything is
                    // written.
                    if (strTempResult == "True")
                    {

                        //過站信息記錄 Pass=1|Fail=2|Received=3 
                        // 參數檢查 記錄1個返回信息
                        strTempResult = Get_SNLength(cmdMain, strSn.Length);
                        if (strTempResult == "True")
                        {
                            // The pass record, error codes and parameters are all written by this
                            // call within the transaction.
                            strTempResult = CheckParameter_Auto(cmdMain, strSubLine, strSn, strPartNO, isite, iRoute, iStatus, strErrorCode, strParam, strVersion, ArryParams);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the version check, parsing or any unguarded query become the
                // returned message.
                strTempResult = ex.Message;
            }
            finally
            {
                try
                {
                    // The exact string "True" is the only case that commits.
                    if (strTempResult == "True")
                        tranMain.Commit();
                    else
                        tranMain.Rollback();
                }
                catch (Exception ex)
                {
                    // If commit or rollback throws, the caller gets the fixed message about
                    // reaching the server.
                    strTempResult = ex.Message;
                    strTempResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strTempResult;
        }
        /// <summary>
        /// Checks whether a length is registered for a named serial type: "True" when
        /// ACTIVEX_AUTO_SNLENGTH has a row with both values, otherwise the fixed length message.
        /// </summary>
        private string Get_SNLength(OracleCommand cmdora, string strSNName, int iLength)
        {
            string strResult = "False:SN长度错误";
            try
            {
                //序列查詢
                cmdora.CommandText = " SELECT sn_length FROM ACTIVEX_AUTO_SNLENGTH WHERE sn_name=:sn_name  and sn_length=:sn_length";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("sn_name", strSNName));
                cmdora.Parameters.Add(new OracleParameter("sn_length", iLength));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception)
            {
                // Query errors give the same length message as a missing row.
                strResult = "False:SN长度错误";
            }
            return strResult;
        }
        /// <summary>
        /// Overload called by InfoHandle that ignores the serial type: any row with this sn_length
        /// passes.
        /// </summary>
        private string Get_SNLength(OracleCommand cmdora, int iLength)
        {
            string strResult = "False:SN长度错误";
            try
            {
                //序列查詢
                cmdora.CommandText = " SELECT sn_length FROM ACTIVEX_AUTO_SNLENGTH WHERE sn_length=:sn_length ";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("sn_length", iLength));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception)
            {
                // A database error is reported as the length message, not as the exception text.
                strResult = "False:SN长度错误";
            }
            return strResult;
        }
        /// <summary>
        /// Maps a workstation id to its ROUTE_CODE text from SH_SITE_VIEW. With several rows the
        /// last one read wins; with none, or on an error, it returns "False".
        /// </summary>
        private string Get_RouteCodeByWsId(OracleCommand cmdora, int iWs_Id)
        {
            string strResult = "False";
            try
            {
                //序列查詢
                cmdora.CommandText = " SELECT WS_ID,SITE_NAME,SUBLINE_NAME,IROUTE_CODE,ROUTE_CODE FROM SH_SITE_VIEW WHERE ws_id=:ws_id ";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("ws_id", iWs_Id));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        // A NULL ROUTE_CODE makes GetString throw, and the catch turns that into
                        // "False".
                        strResult = rdr.GetString(rdr.GetOrdinal("ROUTE_CODE"));
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception)
            {
                strResult = "False";
            }
            return strResult;
        }

        /// <summary>
        /// Returns the highest login id registered for the line with data_sort 1. If the line has
        /// none, it draws a new id from SEQ_COLLECTION_LOGIN and inserts it. The id comes back as
        /// text, or "Fail" if drawing or registering it failed.
        /// </summary>
        private string Get_LoginIdByLine(OracleCommand cmdora, string sLine)
        {
            string strResult = "False";
            int IdNow = 0;
            // After one pass the value is either an id or "Fail", so the loop body runs once.
            while (strResult == "False")
            {
                try
                {
                    // MAX over no rows still returns one NULL row, and GetInt32 on NULL throws.
                    // The catch maps that to "False", which is how a line without an id is
                    // detected.
                    cmdora.CommandText = " SELECT max(login_id) last_id FROM AUTO_COLLECTION_LOGIN2 WHERE data_login=:data_login AND data_sort=1";
                    cmdora.Parameters.Clear();
                    cmdora.Parameters.Add(new OracleParameter("data_login", sLine));
                    OracleDataReader rdr = cmdora.ExecuteReader();
                    try
                    {
                        while (rdr.Read())
                        {
                            // The id must fit an int, because callers parse it back with
                            // int.Parse.
                            strResult = rdr.GetInt32(rdr.GetOrdinal("last_id")).ToString();
                        }
                    }
                    finally
                    {
                        if (rdr != null) rdr.Dispose();
                    }
                }
                catch
                {
                    strResult = "False";
                }



                try
                {
                    if (strResult == "False")
                    {
                        // A new id is drawn only when the line has none.
                        cmdora.CommandText = " SELECT SEQ_COLLECTION_LOGIN.NEXTVAL  AS SEQ FROM DUAL";
                        cmdora.Parameters.Clear();

                        OracleDataReader rdr = cmdora.ExecuteReader();
                        try
                        {
                            while (rdr.Read())
                            {
                                IdNow = rdr.GetInt32(rdr.GetOrdinal("SEQ"));
                            }
                        }
                        finally
                        {
                            if (rdr != null) rdr.Dispose();
                        }
                        // "True" here means an id was drawn and still has to be registered.
                        strResult = "True";
                    }
                }
                catch (Exception)
                {
                    strResult = "Fail";
                }
                try
                {
                    if (strResult == "True")
                    {
                        // Registering the id under the line makes later calls find it through the
                        // MAX query. The insert is part of the caller's transaction, so a rollback
                        // removes it again.
                        cmdora.CommandText = " INSERT INTO AUTO_COLLECTION_LOGIN2(login_id,data_login,data_sort) VALUES(:login_id,:data_login,1) ";
                        cmdora.Parameters.Clear();
                        cmdora.Parameters.Add(new OracleParameter("login_id", IdNow));
                        cmdora.Parameters.Add(new OracleParameter("data_login", sLine));
                        cmdora.ExecuteNonQuery();
                        // The id is returned as text; callers turn it back into an int.
                        strResult = IdNow.ToString();
                    }
                }
                catch
                {
                    // A failed insert gives "Fail", which ends the loop and tells the caller that
                    // no id exists.
                    strResult = "Fail";
                }
            }
            return strResult;
        }

        /// <summary>
        /// Stores one free-form station record. It checks the program version with CheckVersion1,
        /// gets the line's login id, reserves a SEQ_COLLECTION_TXT id and inserts one
        /// AUTO_COLLECTION_TXT row, with the fixed fields in seg01 to seg10 and ArryParams from
        /// seg11 on. The return value is set true when the insert returned "True"; StrMessage gets
        /// "True" or the failure text.
        /// </summary>
        public bool Data_Collection_Auto(string strSubLine, string sStationCode, DateTime sRecordingTime, string sErrorCode, string sLeftRight, string sTestResult, string sCarrierBarcode, string sCellBarcode, string sSmpCode, string sReworkable, string sProVer, string[] ArryParams, out string StrMessage)
        {
            bool bResult = false;
            string strErrDesc = "";
            string strRowNo = "";
            string strMessage = "";
            string strResult = "True";
            long iMassDataTempK = 0;
            // The time is turned into text with the current culture here and parsed back with
            // Convert.ToDateTime in the insert, so both steps rely on the same culture.
            string strTTime = sRecordingTime.ToString();


            try
            {
                // Connection and transaction are opened per call, like the other entry points.
                conMain.Open();

                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;

                //檢查Version
                CheckVersion1(cmdMain, strVersion);

                // Set to "True" right here, so both ifs below always run.
                strResult = "True";
                if (strResult == "True")
                {
                    if (strResult == "True")
                    {
                        //在Get Loing_Id 
                        string strLoing_Id = Get_LoginIdByLine(cmdMain, strSubLine);
                        if (strLoing_Id == "Fail")
                        {
                            strResult = "False:生成Loing_Id失败";
                        }

                        // Reserves the ID of the new row inside the transaction.
                        strResult = Get_SEQ_COLLECTION_TXT(cmdMain, out iMassDataTempK);//在MASSDATATEMP出現異常；如過站數據記錄table不存在
                        if (strResult == "True")
                        {
                            // seg10 gets strVersion and the caller's program version joined by a
                            // comma. The three leading empty strings leave segment01, seg37 and
                            // seg46 out of the insert.
                            strResult = Insert_AUTO_COLLECTION_TXT(cmdMain, strErrDesc, strRowNo, strMessage, sStationCode, iMassDataTempK, strTTime, sErrorCode, sLeftRight, sTestResult, sCarrierBarcode, sCellBarcode, sSmpCode, sReworkable, strVersion + "," + sProVer, int.Parse(strLoing_Id), ArryParams);
                            if (strResult == "True")
                            {
                                bResult = true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions, including a failed int.Parse of the login id, become the message and
                // lead to a rollback.
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    // The exact string "True" is the only case that commits.
                    if (strResult == "True")
                        tranMain.Commit();
                    else
                        tranMain.Rollback();
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }
            // StrMessage carries the final text, including the fixed message when commit or
            // rollback throws.
            StrMessage = strResult;
            return bResult;
        }

        /// <summary>
        /// Tester log with named fields, stored the same way as Data_Collection_Auto. Pass or fail
        /// becomes "OK" or "NG", and each named field goes to a fixed column of the collection row.
        /// </summary>
        public bool SaveTestLog(string sLineName, string sStationName, string sProjectName,
            string sComputerName, string sTestingChannel, string sTestingProgramName, string sTestingFileName,
            DateTime testingTime, string sOuterBarCode, string sInternalBarcode, string sPcbaBarcode, string sCellBarcode, string sCarrierBarcode,
            bool isPass, string sErrorCode, string[] testValues, out string sErrorMessage)
        {
            // Set true only after the insert reports "True".
            bool bResult = false;
            string sStationCode = "";
            string strResult = "True";
            long iMassDataTempK = 0;
            // Current-culture text, parsed back by the insert; it also fills seg02 as given.
            string strTTime = testingTime.ToString();
            try
            {
                conMain.Open();

                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;

                // sStationCode holds the result text here, not a station, and it lands in seg05.
                if (isPass)
                {
                    sStationCode = "OK";
                }
                else
                {
                    sStationCode = "NG";
                }
                //檢查Version
                CheckVersion1(cmdMain, strVersion);

                // Set to "True" right here, so both ifs below always run.
                strResult = "True";
                if (strResult == "True")
                {

                    if (strResult == "True")
                    {
                        //在Get Loing_Id 
                        string strLoing_Id = Get_LoginIdByLine(cmdMain, sLineName);
                        if (strLoing_Id == "Fail")
                        {
                            strResult = "False:生成Loing_Id失败";
                        }

                        // Reserves the ID of the new row inside the transaction.
                        strResult = Get_SEQ_COLLECTION_TXT(cmdMain, out iMassDataTempK);//在MASSDATATEMP出現異常；如過站數據記錄table不存在
                        if (strResult == "True")
                        {
                            // Column map: project to segment01, internal barcode to seg37 and PCBA
                            // barcode to seg46 (each only when non-empty). Station to seg01, time
                            // to seg02, error code to seg03, channel to seg04, result to seg05,
                            // carrier to seg06, cell to seg07, outer barcode to seg08 and file
                            // name to seg09. Version, computer and program name, joined by commas,
                            // go to seg10, and testValues from seg11 on.
                            strResult = Insert_AUTO_COLLECTION_TXT(cmdMain, sProjectName, sInternalBarcode, sPcbaBarcode,
                                                                    sStationName, iMassDataTempK, strTTime, sErrorCode, sTestingChannel,
                                                                    sStationCode, sCarrierBarcode, sCellBarcode, sOuterBarCode,
                                                                    sTestingFileName, strVersion + "," + sComputerName + "," + sTestingProgramName, int.Parse(strLoing_Id), testValues);
                            if (strResult == "True")
                            {
                                bResult = true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions become the message and lead to a rollback in finally.
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    // The exact string "True" is the only case that commits.
                    if (strResult == "True")
                        tranMain.Commit();
                    else
                        tranMain.Rollback();
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }
            // The message is returned in every case; the bool tells whether the insert succeeded.
            sErrorMessage = strResult;
            return bResult;
        }

        /// <summary>
        /// Reserves the next SEQ_COLLECTION_TXT value as the ID of an AUTO_COLLECTION_TXT row.
        /// Returns "True" with the key, or a message with key 0.
        /// </summary>
        private string Get_SEQ_COLLECTION_TXT(OracleCommand cmdora, out long curr_key)
        {
            string strResult = "False";
            // An out parameter must be assigned on every path, so it starts at 0.
            curr_key = 0;
            try
            {
                cmdora.CommandText = "SELECT  SEQ_COLLECTION_TXT.nextval currkey FROM DUAL ";
                cmdora.Parameters.Clear();
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        curr_key = rdr.GetInt64(rdr.GetOrdinal("currkey"));
                        // "True" is set only when the sequence query returned a row.
                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception)
            {
                // Any query error gives this message, and curr_key stays 0.
                strResult = "False:获取SEQ_COLLECTION_TXT值失败";
            }
            return strResult;
        }
        /// <summary>
        /// 插入過站信息 
        /// </summary>
        /// <param name="sProjectName"></param>
        /// <param name="sInternalBarcode"></param>
        /// <param name="sPcbaBarcode"></param>
        /// <param name="sStationName"></param>
        /// <param name="icurr_key"></param>
        /// <param name="sRecordingTime">過站時間</param>
        /// <param name="sErrorCode">錯誤碼</param>
        /// <param name="sTestingChannel">測試通道</param>
        /// <param name="sTestResult">OK--合格；NG--不合格；Suspend--暫停</param>
        /// <param name="sCarrierBarcode">料盤號碼</param>
        /// <param name="sCellBarcode">包裝完成品號碼</param>
        /// <param name="sSmpCode">外箱條碼</param>
        /// <param name="sTestingFileName">測試檔名稱</param>
        /// <param name="sProVer">程式版本</param>
        /// <param name="iLoginId"></param>
        /// <param name="ArryParams"></param>
        /// <returns></returns>
        private string Insert_AUTO_COLLECTION_TXT(OracleCommand cmdora, string sProjectName, string sInternalBarcode, string sPcbaBarcode, string sStationName, long icurr_key, string sRecordingTime, string sErrorCode, string sTestingChannel, string sTestResult, string sCarrierBarcode, string sCellBarcode, string sSmpCode, string sTestingFileName, string sProVer, int iLoginId, string[] ArryParams)
        {
            // Builds and runs one AUTO_COLLECTION_TXT insert whose column list grows with
            // ArryParams. It starts with ID, Login_ID and Test_Time, then seg01 to seg10 for the
            // fixed fields, then one seg column per extra value, skipping seg37 and seg46. Those
            // two, plus segment01, are added only when the internal barcode, PCBA barcode or
            // project name is non-empty. Returns "True" or the exception text.
            string strResult = "False";
            int IPlus = 0;
            int ISeg = 0;
            try
            {
                // Ten fixed segments plus one per extra value; a null ArryParams throws here and
                // comes back as the exception text. Example: 30 extra values give 40.
                int iegment_count = 10 + ArryParams.Length;
                // More than 90 extra values are refused before any SQL is built.
                if (iegment_count > 100) { strResult = "AUTO_COLLECTION_TXT 参数长度超过100!"; return strResult; }
                //序列查詢
                string strcmdtext = " INSERT INTO AUTO_COLLECTION_TXT(ID,Login_ID,Test_Time,";
                string strcmdtextVALUE = " VALUES (:curr_key,:Login_ID,:Test_Time,";
                string iSeg = "";
                DateTime intTestTime;
                // An empty time means now. Other text is parsed with the current culture, and a
                // bad format throws into the catch; seg02 still receives the original text.
                if (sRecordingTime == "")
                {
                    intTestTime = System.DateTime.Now;
                }
                else
                {
                    intTestTime = System.Convert.ToDateTime(sRecordingTime);
                }

                // The bound is read again on every pass, so each skipped number adds one more pass
                // and the column count stays 10 plus the number of values. Example: 30 values
                // build seg01 to seg36 and seg38 to seg41.
                for (int i = 1; i <= iegment_count + ISeg; i++)
                {
                    // Reaching 37 or 46 moves i past it and raises ISeg, so those two names only
                    // come from the optional barcodes below.
                    if ((i == 37) || (i == 46))
                    {
                        ISeg = ISeg + 1;
                        i = i + 1;
                    }
                    // Numbers below 10 are zero-padded: seg01 to seg09, then seg10, seg11 and
                    // onward.
                    if (i < 10)
                    {
                        iSeg = "seg0" + i.ToString();
                    }
                    else {
                        iSeg = "seg" + i.ToString();
                    }
                    // Both branches append the same text, so every name ends with a comma that is
                    // trimmed after the optional columns.
                    if (i < iegment_count + ISeg)
                    {
                        strcmdtext = strcmdtext + iSeg + ",";
                        strcmdtextVALUE = strcmdtextVALUE + ":" + iSeg + ",";
                    }
                    else
                    {
                        strcmdtext = strcmdtext + iSeg + ",";
                        strcmdtextVALUE = strcmdtextVALUE + ":" + iSeg + ",";
                    }
                }
                // segment01 is a separate column from seg01; it gets the project name only when
                // one is given.
                if (sProjectName != "")
                {
                    strcmdtext += "segment01,";
                    strcmdtextVALUE += ":segment01,";
                }
                // seg37 is filled only from the internal barcode, never from ArryParams.
                if (sInternalBarcode != "")
                {
                    strcmdtext += "seg37,";
                    strcmdtextVALUE += ":seg37,";
                }
                // seg46 is filled only from the PCBA barcode, never from ArryParams.
                if (sPcbaBarcode != "")
                {
                    strcmdtext += "seg46,";
                    strcmdtextVALUE += ":seg46,";
                }

                // Removes the last comma from both lists and closes them. Example: "...seg10,"
                // becomes "...seg10)".
                strcmdtext = strcmdtext.Substring(0, strcmdtext.Length - 1) + ")";
                strcmdtextVALUE = strcmdtextVALUE.Substring(0, strcmdtextVALUE.Length - 1) + ")";
                // The column list and VALUES list are joined into one INSERT, names and
                // placeholders in the same order.
                string strcmd = strcmdtext + strcmdtextVALUE;
                cmdora.CommandText = strcmd;
                cmdora.Parameters.Clear();
                // Each placeholder in the statement gets a parameter of the same name; the fixed
                // ones are bound first.
                cmdora.Parameters.Add(new OracleParameter("Login_ID", iLoginId));
                cmdora.Parameters.Add(new OracleParameter("curr_key", icurr_key));
                cmdora.Parameters.Add(new OracleParameter("Test_Time", intTestTime));
                // seg01 to seg10 always receive these ten values, empty strings included.
                cmdora.Parameters.Add(new OracleParameter("seg01", sStationName));
                cmdora.Parameters.Add(new OracleParameter("seg02", sRecordingTime));
                cmdora.Parameters.Add(new OracleParameter("seg03", sErrorCode));
                cmdora.Parameters.Add(new OracleParameter("seg04", sTestingChannel));
                cmdora.Parameters.Add(new OracleParameter("seg05", sTestResult));
                cmdora.Parameters.Add(new OracleParameter("seg06", sCarrierBarcode));
                cmdora.Parameters.Add(new OracleParameter("seg07", sCellBarcode));
                cmdora.Parameters.Add(new OracleParameter("seg08", sSmpCode));
                cmdora.Parameters.Add(new OracleParameter("seg09", sTestingFileName));
                cmdora.Parameters.Add(new OracleParameter("seg10", sProVer));

                // Same skip as the column loop, offset by 10: the 27th value (index 26) goes to
                // seg38 and index 34 goes to seg47. So every seg column in the list receives
                // exactly one parameter.
                for (int i = 1; i <= ArryParams.Length + IPlus; i++)
                {
                    if ((i == 27) || (i == 36))
                    {
                        IPlus = IPlus + 1;
                        i = i + 1;
                    }
                    // The value index is i - 1 - IPlus. Example: after the skip at 27, i = 28
                    // gives seg38 and ArryParams[26].
                    string iSegs = "seg" + (10 + i).ToString();
                    cmdora.Parameters.Add(new OracleParameter(iSegs, ArryParams[i - 1 - IPlus]));
                }
                // Each optional parameter is added only when its column was added above, so names
                // and placeholders stay paired.
                if (sProjectName != "")
                {
                    cmdora.Parameters.Add(new OracleParameter("segment01", sProjectName));
                }
                if (sInternalBarcode != "")
                {
                    cmdora.Parameters.Add(new OracleParameter("seg37", sInternalBarcode));
                }
                if (sPcbaBarcode != "")
                {
                    cmdora.Parameters.Add(new OracleParameter("seg46", sPcbaBarcode));
                }
                // Runs inside the caller's transaction; nothing is committed here.
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                // Any failure, including a bad time text or a missing parameter, comes back as the
                // exception text.
                strResult = ex.Message;
            }
            return strResult;
        }
        /// <summary>
        /// Same builder aimed at AUTO_COLLECTION_TXT_HISTORY. Here the skip at 37 and 46 raises
        /// iegment_count itself instead of a separate counter, which gives the same column list.
        /// </summary>
        private string Insert_AUTO_COLLECTION_TXT_HISTORY(OracleCommand cmdora, string sProjectName, string sInternalBarcode, string sPcbaBarcode, string sStationName, long icurr_key, string sRecordingTime, string sErrorCode, string sTestingChannel, string sTestResult, string sCarrierBarcode, string sCellBarcode, string sSmpCode, string sTestingFileName, string sProVer, int iLoginId, string[] ArryParams)
        {
            string strResult = "False";
            int IPlus = 0;
            try
            {
                int iegment_count = 10 + ArryParams.Length;
                // Same limit of 90 extra values as the main table.
                if (iegment_count > 100) { strResult = "AUTO_COLLECTION_TXT 参数长度超过100!"; return strResult; }
                //序列查詢
                string strcmdtext = " INSERT INTO AUTO_COLLECTION_TXT_HISTORY(ID,Login_ID,Test_Time,";
                string strcmdtextVALUE = " VALUES (:curr_key,:Login_ID,:Test_Time,";
                string iSeg = "";
                DateTime intTestTime;
                if (sRecordingTime == "")
                {
                    intTestTime = System.DateTime.Now;
                }
                else
                {
                    intTestTime = System.Convert.ToDateTime(sRecordingTime);
                }
                // The loop bound grows when 37 or 46 is passed, so the list gets the same number
                // of seg columns as values.
                for (int i = 1; i <= iegment_count; i++)
                {
                    if ((i == 37) || (i == 46))
                    {
                        i = i + 1;
                        // Raising the bound is what keeps the final value's column in the list
                        // after a skip.
                        iegment_count = iegment_count + 1;
                    }
                    if (i < 10)
                    {
                        iSeg = "seg0" + i.ToString();
                    }
                    else
                    {
                        iSeg = "seg" + i.ToString();
                    }
                    if (i < iegment_count)
                    {
                        strcmdtext = strcmdtext + iSeg + ",";
                        strcmdtextVALUE = strcmdtextVALUE + ":" + iSeg + ",";
                    }
                    else
                    {
                        strcmdtext = strcmdtext + iSeg + ",";
                        strcmdtextVALUE = strcmdtextVALUE + ":" + iSeg + ",";
                    }
                }
                if (sProjectName != "")
                {
                    strcmdtext += "segment01,";
                    strcmdtextVALUE += ":segment01,";
                }
                if (sInternalBarcode != "")
                {
                    strcmdtext += "seg37,";
                    strcmdtextVALUE += ":seg37,";
                }
                if (sPcbaBarcode != "")
                {
                    strcmdtext += "seg46,";
                    strcmdtextVALUE += ":seg46,";
                }

                strcmdtext = strcmdtext.Substring(0, strcmdtext.Length - 1) + ")";
                strcmdtextVALUE = strcmdtextVALUE.Substring(0, strcmdtextVALUE.Length - 1) + ")";
                string strcmd = strcmdtext + strcmdtextVALUE;
                cmdora.CommandText = strcmd;
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("Login_ID", iLoginId));
                cmdora.Parameters.Add(new OracleParameter("curr_key", icurr_key));
                cmdora.Parameters.Add(new OracleParameter("Test_Time", intTestTime));
                cmdora.Parameters.Add(new OracleParameter("seg01", sStationName));
                cmdora.Parameters.Add(new OracleParameter("seg02", sRecordingTime));
                cmdora.Parameters.Add(new OracleParameter("seg03", sErrorCode));
                cmdora.Parameters.Add(new OracleParameter("seg04", sTestingChannel));
                cmdora.Parameters.Add(new OracleParameter("seg05", sTestResult));
                cmdora.Parameters.Add(new OracleParameter("seg06", sCarrierBarcode));
                cmdora.Parameters.Add(new OracleParameter("seg07", sCellBarcode));
                cmdora.Parameters.Add(new OracleParameter("seg08", sSmpCode));
                cmdora.Parameters.Add(new OracleParameter("seg09", sTestingFileName));
                cmdora.Parameters.Add(new OracleParameter("seg10", sProVer));

                // Same value placement as the main builder: the 27th value goes to seg38 and index
                // 34 to seg47.
                for (int i = 1; i <= ArryParams.Length + IPlus; i++)
                {
                    if ((i == 27) || (i == 36))
                    {
                        IPlus++;
                        i++;
                    }
                    string iSegs = "seg" + (10 + i).ToString();
                    cmdora.Parameters.Add(new OracleParameter(iSegs, ArryParams[i - 1 - IPlus]));
                }
                if (sProjectName != "")
                {
                    cmdora.Parameters.Add(new OracleParameter("segment01", sProjectName));
                }
                if (sInternalBarcode != "")
                {
                    cmdora.Parameters.Add(new OracleParameter("seg37", sInternalBarcode));
                }
                if (sPcbaBarcode != "")
                {
                    cmdora.Parameters.Add(new OracleParameter("seg46", sPcbaBarcode));
                }
                // Runs in the caller's transaction.
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        #region

        /// <summary>
        /// Returns "True" when inv_pn has the part number, otherwise a fixed message. Query errors
        /// are not caught here, so they reach the entry point as exceptions.
        /// </summary>
        public static string CheckPart_NO(OracleCommand ocmd, string strPart_no)
        {
            ocmd.CommandText = "SELECT COUNT(*) FROM inv_pn WHERE part_no=:part_no";
            ocmd.Parameters.Clear();
            ocmd.Parameters.Add(new OracleParameter("part_no", strPart_no));
            string strTempResult;
            // ExecuteScalar returns the count as a decimal-like value; Convert.ToInt32 turns it
            // into an int for the zero test.
            if (Convert.ToInt32(ocmd.ExecuteScalar()) == 0)
                strTempResult = "錯誤,料號不存在！";
            else
                strTempResult = "True";
            return strTempResult;
        }

        /// <summary>
        /// Returns "True" when SH_SITE_VIEW has a row for the site name and subline name, otherwise
        /// a fixed message. Exceptions pass through to the caller.
        /// </summary>
        public static string CheckWsid(OracleCommand ocmd, string iSiteName, string iLine)
        {
            String strWsid_Name = "SH_SITE_VIEW中站別、線別不存在！";
            ocmd.CommandText = "SELECT * FROM SH_SITE_VIEW WHERE site_name= :site and subline_name=:line";
            ocmd.Parameters.Clear();
            ocmd.Parameters.Add(new OracleParameter("site", iSiteName));
            ocmd.Parameters.Add(new OracleParameter("line", iLine));

            OracleDataReader dr = ocmd.ExecuteReader();
            try
            {
                // The rows are only counted as present; their columns are not read.
                while (dr.Read())
                {
                    strWsid_Name = "True";
                }
            }
            finally
            {
                if (dr != null) dr.Dispose();
            }
            return strWsid_Name;
        }

        /// <summary>
        /// Confirms that the workstation id belongs to the subline and numeric route code: all
        /// three must match one SH_SITE_VIEW row, otherwise a fixed message comes back.
        /// </summary>
        public static string CheckLine(OracleCommand ocmd, string strSubLine, int iSite, int iRoute)
        {
            ocmd.CommandText = "SELECT COUNT(*) FROM SH_SITE_VIEW WHERE IROUTE_CODE = :IROUTE_CODE AND WS_ID = :WS_ID AND SUBLINE_NAME = :SUBLINE_NAME";
            ocmd.Parameters.Clear();
            ocmd.Parameters.Add(new OracleParameter("IROUTE_CODE", iRoute));
            ocmd.Parameters.Add(new OracleParameter("WS_ID", iSite));
            ocmd.Parameters.Add(new OracleParameter("SUBLINE_NAME", strSubLine));
            string strTempResult;
            if (Convert.ToInt32(ocmd.ExecuteScalar()) == 0)
                strTempResult = "制程、站別、線別匹配錯誤！";
            else
                strTempResult = "True";
            return strTempResult;
        }

        /// <summary>
        /// Throws unless JJ_PROGRAM_VERSIONCONTROL has a row whose program name starts with
        /// AutoRunCard and whose version equals strVersion exactly; the selected column itself is
        /// not read. The parameter shadows the field of the same name, and callers pass the field.
        /// </summary>
        private void CheckVersion1(OracleCommand cmdCheckVersion, string strVersion)
        {
            cmdCheckVersion.CommandText = "SELECT ','||VERSION||',' AS VERSION FROM JJ_PROGRAM_VERSIONCONTROL WHERE PROGRAM_NAME like :PROGRAM_NAME and version=:VERSION ";
            cmdCheckVersion.Parameters.Clear();
            cmdCheckVersion.Parameters.Add(new OracleParameter("PROGRAM_NAME", "AutoRunCard%"));
            cmdCheckVersion.Parameters.Add(new OracleParameter("VERSION", strVersion));
            OracleDataReader dr = cmdCheckVersion.ExecuteReader();
            try
            {
                // HasRows is enough: the check only needs at least one matching row.
                if (!dr.HasRows)
                {
                    // Callers either let this exception end the call or catch it and return its
                    // message.
                    throw new Exception("DLL版本記錄未維護！");
                }
            }
            finally
            {
                if (dr != null) dr.Dispose();
            }
        }

        /// <summary>
        /// Check for one station. The row is found by DESCRIPTION "subline,site", and its VERSION
        /// list, wrapped in commas by the SELECT, must contain ",version,". Wrapping makes the
        /// match cover whole entries only. Example: a stored "V1,V2" becomes ",V1,V2," and accepts
        /// V1 or V2, but not just "V".
        /// </summary>
        private void CheckVersion(OracleCommand cmdCheckVersion, string strVersion, string strSubLine, int iSite)
        {
            cmdCheckVersion.CommandText = "SELECT ','||VERSION||',' AS VERSION FROM JJ_PROGRAM_VERSIONCONTROL WHERE PROGRAM_NAME LIKE :PROGRAM_NAME AND DESCRIPTION = :DESCRIPTION";
            cmdCheckVersion.Parameters.Clear();
            cmdCheckVersion.Parameters.Add(new OracleParameter("PROGRAM_NAME", "AutoApi%"));
            // DESCRIPTION is built as subline, a comma and the site id, e.g. line "L1" and site
            // 105 give "L1,105".
            cmdCheckVersion.Parameters.Add(new OracleParameter("DESCRIPTION", strSubLine + "," + Convert.ToString(iSite)));
            OracleDataReader dr = cmdCheckVersion.ExecuteReader();
            try
            {
                // No row for the line and site throws with a message naming them.
                if (!dr.HasRows)
                {
                    throw new Exception("AutoApi->" + strSubLine + "," + Convert.ToString(iSite) + "->版本未維護！");
                }
                // When several rows match, only the first one read is checked.
                dr.Read();
                if (!dr.GetString(dr.GetOrdinal("VERSION")).Contains("," + strVersion + ","))
                {
                    // The message lists the allowed versions, with the leading comma added by the
                    // SELECT cut off by Substring(1).
                    throw new Exception("AutoApi->" + strSubLine + "," + Convert.ToString(iSite) + "->版本:" + strVersion + "已停用,請使用版本:" + dr.GetString(dr.GetOrdinal("VERSION")).Substring(1));
                }
            }
            finally
            {
                if (dr != null) dr.Dispose();
            }
        }
        /// <summary>
        /// Same as CheckVersion, but the site part of DESCRIPTION arrives as text, the form
        /// NeedStopLine receives it in.
        /// </summary>
        private void CheckVersion2(OracleCommand cmdCheckVersion, string strVersion, string strSubLine, string strSite)
        {
            cmdCheckVersion.CommandText = "SELECT ','||VERSION||',' AS VERSION FROM JJ_PROGRAM_VERSIONCONTROL WHERE PROGRAM_NAME LIKE :PROGRAM_NAME AND DESCRIPTION = :DESCRIPTION";
            cmdCheckVersion.Parameters.Clear();
            cmdCheckVersion.Parameters.Add(new OracleParameter("PROGRAM_NAME", "AutoApi%"));
            cmdCheckVersion.Parameters.Add(new OracleParameter("DESCRIPTION", strSubLine + "," + strSite));
            OracleDataReader dr = cmdCheckVersion.ExecuteReader();
            try
            {
                if (!dr.HasRows)
                {
                    throw new Exception("AutoApi->" + strSubLine + "," + strSite + "->版本未維護！");
                }
                dr.Read();
                if (!dr.GetString(dr.GetOrdinal("VERSION")).Contains("," + strVersion + ","))
                {
                    throw new Exception("AutoApi->" + strSubLine + "," + strSite + "->版本:" + strVersion + "已停用,請使用版本:" + dr.GetString(dr.GetOrdinal("VERSION")).Substring(1));
                }
            }
            finally
            {
                if (dr != null) dr.Dispose();
            }
        }
        #endregion
        /// <summary>
        /// Returns a BindingSource whose DataSource is a reader over all SH_SITE_VIEW rows. Any
        /// error gives an empty BindingSource instead of an exception.
        /// </summary>
        public BindingSource GetData()
        {
            System.Windows.Forms.BindingSource bindingSource1 = new System.Windows.Forms.BindingSource();
            try
            {
                conMain.Open();
                // Reuses the held cmdMain and only binds it to the connection; no transaction is
                // started for this read.
                cmdMain.Connection = conMain;
                cmdMain.CommandText = "SELECT WS_ID,SITE_NAME,SUBLINE_NAME,IROUTE_CODE,ROUTE_CODE FROM SH_SITE_VIEW";
                cmdMain.Parameters.Clear();

                OracleDataReader oDataReader = cmdMain.ExecuteReader();
                try
                {
                    bindingSource1.DataSource = oDataReader;
                    // The return value is fixed first; the finally blocks then dispose the reader
                    // and close the connection.
                    return bindingSource1;
                }
                finally
                {
                    if (oDataReader != null) oDataReader.Dispose();
                }
            }
            catch (Exception)
            {
                // An error is swallowed, and the caller gets an empty source with no message.
                return bindingSource1;
            }
            finally
            {
                if (conMain.State == ConnectionState.Open) { conMain.Close(); }
            }
        }
        /// <summary>
        /// Same as GetData, limited to site names that start with strSiteName. LIKE wildcards
        /// inside the argument also take effect.
        /// </summary>
        public BindingSource GetData(string strSiteName)
        {
            System.Windows.Forms.BindingSource bindingSource1 = new System.Windows.Forms.BindingSource();
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                cmdMain.CommandText = " SELECT WS_ID,SITE_NAME,SUBLINE_NAME,IROUTE_CODE,ROUTE_CODE FROM SH_SITE_VIEW WHERE site_name like :site_name";
                cmdMain.Parameters.Clear();
                // The % is appended here, so callers pass a plain prefix.
                cmdMain.Parameters.Add(new OracleParameter("site_name", strSiteName+ "%"));
                OracleDataReader oDataReader = cmdMain.ExecuteReader();
                try
                {
                    bindingSource1.DataSource = oDataReader;
                    return bindingSource1;
                }
                finally
                {
                    if (oDataReader != null) oDataReader.Dispose();
                }
            }
            catch (Exception)
            {
                return bindingSource1;
            }
            finally
            {
                if (conMain.State == ConnectionState.Open) { conMain.Close(); }
            }
        }

        /// <summary>
        /// Lists the enabled error codes with their descriptions, from the table CheckErrorCode
        /// validates against.
        /// </summary>
        public BindingSource GetDataErrorCode()
        {
            System.Windows.Forms.BindingSource bindingSource1 = new System.Windows.Forms.BindingSource();
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                // Only rows with ENABLED = 'Y' are listed. The validation query in CheckErrorCode
                // has no such filter.
                cmdMain.CommandText = "SELECT CODE,DESCRIPTION FROM SYS_LOOKUP_TABLE WHERE ENABLED = 'Y'";
                cmdMain.Parameters.Clear();

                OracleDataReader oDataReader = cmdMain.ExecuteReader();
                try
                {
                    bindingSource1.DataSource = oDataReader;
                    return bindingSource1;
                }
                finally
                {
                    if (oDataReader != null) oDataReader.Dispose();
                }
            }
            catch (Exception)
            {
                return bindingSource1;
            }
            finally
            {
                if (conMain.State == ConnectionState.Open) { conMain.Close(); }
            }
        }

        /// <summary>
        /// Returns "NG" when SFCS_HOLD_DETAIL has a locked row for the serial, "OK" when it has
        /// none, or the exception text on an error. There is no version check or transaction.
        /// </summary>
        public string CheckSnHold(string strSn)
        {
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                cmdMain.CommandText = "SELECT 1 FROM SFCS_HOLD_DETAIL WHERE SN = :SN AND LOCKED = 'Y'";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("SN", strSn));
                OracleDataReader rdr = cmdMain.ExecuteReader();
                try
                {
                    if (rdr.HasRows)
                    {
                        // Returning from inside the try still runs both finally blocks, so the
                        // reader is disposed and the connection closed.
                        return "NG";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                if (conMain.State == ConnectionState.Open) { conMain.Close(); }
            }



            // Reached only when the query ran and found no locked row.
            return "OK";
        }

        /// <summary>
        /// Inverse result: "True" when the cell serial is not yet in PenMa_Cellsn, "False" when it
        /// is, or the exception text.
        /// </summary>
        private string search_cellsn(OracleCommand cmdora, string strcellsn)
        {
            string strResult = "True";
            try
            {
                cmdora.CommandText = "SELECT cellsn FROM PenMa_Cellsn WHERE cellsn=:cellsn";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("cellsn", strcellsn));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        // Any matching row flips the result to "False".
                        strResult = "False";//反查到数据
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;


        }

        /// <summary>
        /// Adds the cell serial to PenMa_Cellsn inside the caller's transaction. Returns "True" or
        /// the exception text.
        /// </summary>
        private string Insert_cellSn(OracleCommand cmdora, string strcellsn)
        {
            string strResult = "False";
            try
            {
                cmdora.CommandText = "INSERT INTO PenMa_Cellsn (org_id, cellsn) values (:org_id, :cellsn)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("org_id", 51));
                cmdora.Parameters.Add(new OracleParameter("cellsn", strcellsn));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        /// <summary>
        /// Registers a cell serial once. After the station version check, a serial that is not yet
        /// present is inserted and committed with the result "True". A serial already present
        /// returns "False" and rolls back; any other result is an error text.
        /// </summary>
        public string check_cellsn(string strSubLine, int isite, string strcellsn)
        {
            string strResult = "False";

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                // Here the version exception is caught locally and kept as the result text, so the
                // later steps are skipped and the transaction rolls back.
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {

                    // Reached only after the version check passed.
                    strResult = search_cellsn(cmdMain, strcellsn);
                }
                //未反查到数据
                if (strResult == "True")
                {
                    // Inserted only when the lookup found no row.
                    strResult = Insert_cellSn(cmdMain, strcellsn);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    // Committing only on "True" means the insert is kept only when the lookup
                    // found the serial absent.
                    if (strResult == "True")
                        tranMain.Commit();
                    else
                        tranMain.Rollback();

                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }
            return strResult;
        }

        /// <summary>
        /// 获取周次.
        /// </summary>
        /// <param name="dTPicker1">The d T picker1.</param>
        /// <returns>int</returns>
        public static Int32 GetWeekOfYear(DateTimePicker dTPicker1)
        {
            // dayNum is the length of the first week, which ends on the first Saturday (DayOfWeek
            // counts Sunday as 0); later days are grouped into Sunday-to-Saturday weeks. Example:
            // if January 1 is a Wednesday, dayNum is 4, January 1 to 4 give week 1, and January 5
            // gives ceil(1 / 7) + 1 = 2.
            int dayNum = 7 - Convert.ToInt32(DateTime.Parse(dTPicker1.Value.Year + "-1-1").DayOfWeek);
            int dayOfYear = dTPicker1.Value.DayOfYear;
            // Dividing by 7.0 keeps the fraction, so Math.Ceiling can round a partial week up.
            return Convert.ToInt32(Math.Ceiling((dayOfYear - dayNum) / 7.0)) + 1;
        }

        //获得工单信息
        private string get_woInfo(OracleCommand cmdora, string strWO, string strLineCode, out DateTime date, out string strPN, out string strfix1, out string strfix2, out string strVer)
        {
            // Reads the server date, part number, two fixed codes and version for a work order
            // from wip_wo, inv_pn and INV_PPIDPrintInfo. Returns "True" when a row was found,
            // "False" when none was, or the exception text. With several rows the last one wins.
            string strResult = "False";
            // The out values start as today and empty strings, so callers see defined values even
            // on failure.
            date = DateTime.Today;
            strPN = "";
            strfix1 = "";
            strfix2 = "";
            strVer = "";
            try
            {
                // The three tables are joined on part number, so the work order's part needs a row
                // in all of them.
                cmdora.CommandText = "SELECT SYSDATE,a.wo_no,b.part_no,b.model,b.model_code,b.cell_spec,c.fixcode3_app,c.fixcode4_app,ver_app,a.create_date FROM wip_wo a,inv_pn b,INV_PPIDPrintInfo c WHERE a.part_no=b.part_no and a.part_no=c.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        // SYSDATE is the database server's date, so codes built from it follow the
                        // server clock, not the client's.
                        date = rdr.GetDateTime(rdr.GetOrdinal("SYSDATE"));
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));
                        // A NULL in any of these columns makes GetString throw, and the catch
                        // returns the exception text.
                        strfix1 = rdr.GetString(rdr.GetOrdinal("fixcode3_app"));
                        strfix2 = rdr.GetString(rdr.GetOrdinal("fixcode4_app"));
                        strVer = rdr.GetString(rdr.GetOrdinal("ver_app"));

                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }

            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        //获得工单信息
        private string get_woInfo(OracleCommand cmdora, string strWO, out DateTime date, out string strPN, out string strfix1, out string strfix2, out string strVer)
        {
            // Same lookup without the line code, used by the overload of the 17-character
            // generator that takes no line code.
            string strResult = "False";
            date = DateTime.Today;
            strPN = "";
            strfix1 = "";
            strfix2 = "";
            strVer = "";
            try
            {
                // Same query as the other overload.
                cmdora.CommandText = "SELECT SYSDATE,a.wo_no,b.part_no,b.model,b.model_code,b.cell_spec,c.fixcode3_app,c.fixcode4_app,ver_app,a.create_date FROM wip_wo a,inv_pn b,INV_PPIDPrintInfo c WHERE a.part_no=b.part_no and a.part_no=c.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        date = rdr.GetDateTime(rdr.GetOrdinal("SYSDATE"));
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));
                        strfix1 = rdr.GetString(rdr.GetOrdinal("fixcode3_app"));
                        strfix2 = rdr.GetString(rdr.GetOrdinal("fixcode4_app"));
                        strVer = rdr.GetString(rdr.GetOrdinal("ver_app"));

                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }

            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }

        //获取新起始码
        private int GetBeginDecimal(OracleCommand cmdora, string strPN, string segment01)
        {
            // Next counter for BARCODE_WO_INFO: the highest END_DECIMAL stored for this part
            // number and segment01 plus one, or 1 when none exists. Example: a stored maximum of
            // 41 gives 42.
            string strResult = "0";

            cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO B where B.PN=:part_no  and Segment01=:segment01";
            cmdora.Parameters.Clear();
            cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
            cmdora.Parameters.Add(new OracleParameter("segment01", segment01));
            OracleDataReader rdr = cmdora.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    try
                    {
                        // MAX over no rows is NULL, so GetInt32 throws; the empty string then
                        // means there is no counter yet.
                        strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                        strResult = "";
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            // An empty result starts the counter at 1.
            if (strResult.Length == 0)
            {
                return (1);
            }
            else
            {
                return (System.Convert.ToInt32(strResult) + 1);
            }
        }

        private int GetBeginDecimal_API(OracleCommand cmdora, string strPN, string segment01)
        {
            int intResult;

            // Default text; it is replaced by the read maximum or emptied when that maximum is
            // NULL.
            string strResult = "0";
            string C;
            // Takes the last character; an empty part number throws here.
            C = strPN.Substring(strPN.Length - 1, 1);
            // A part number as long as strLength (10) and ending in "A" uses the counter of the
            // same number without the "A", matching how BARCODE_WO_INFO_insert_API stores it.
            // Example: "123456789A" is looked up as "123456789".
            if (C == "A" && strPN.Length == (strLength.Length))
            {
                string strPN1;
                // The part number with its final "A" removed.
                strPN1 = strPN.Substring(0, strPN.Length - 1);
                cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("part_no", strPN1));
                cmdora.Parameters.Add(new OracleParameter("segment01", segment01));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        try
                        {
                            // A NULL maximum throws, and the text is then emptied, so the counter
                            // starts at 1.
                            strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                        }
                        catch (Exception ex)
                        {
                            strResult = ex.Message;
                            strResult = "";
                        }
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }

                // A non-empty maximum gives maximum + 1; the else branch always gives 1.
                if (strResult.Length != 0)
                {
                    intResult = System.Convert.ToInt32(strResult) + 1;
                }
                else
                {

                    if (strResult.Length == 0)
                    {
                        intResult = (1);
                    }
                    else
                    {
                        intResult = (System.Convert.ToInt32(strResult) + 1);
                    }
                }
                // 39304 is 34^3, the first value that no longer fits three base-34 digits; past it
                // the counter jumps to 1336336 (34^4), which encodes longer than four digits so the
                // length check rejects the code of either width.
                if (intResult > 39304)
                {
                    intResult = 1336336;
                }
            }
            else
            {
                // Other part numbers use their own counter with the same rules and the same cap.
                cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
                cmdora.Parameters.Add(new OracleParameter("segment01", segment01));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        try
                        {
                            strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                        }
                        catch (Exception ex)
                        {
                            strResult = ex.Message;
                            strResult = "";
                        }
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
                if (strResult.Length != 0)
                {
                    intResult = System.Convert.ToInt32(strResult) + 1;
                }
                else
                {

                    if (strResult.Length == 0)
                    {
                        intResult = (1);
                    }
                    else
                    {
                        intResult = (System.Convert.ToInt32(strResult) + 1);
                    }
                }
                // Same cap as the branch above.
                if (intResult > 39304)
                {
                    intResult = 1336336;
                }
            }

            return intResult;
        }

        /// <summary>
        /// Writes a non-negative number in base 34 with the symbols of digits, most significant
        /// first, left-padded with "0" to width. Longer results are not cut. Example: 100 = 2 * 34
        /// + 32 gives "2Y", padded to "02Y" at width 3.
        /// </summary>
        private string DecimalTo34(int decimal1, int width)
        {
            string ret = "";
            if (decimal1 == 0)
            {
                ret = "0";
            }
            while (decimal1 > 0)
            {
                // The remainder picks the lowest digit, which is prepended, so the digits end in
                // reading order.
                ret = digits[decimal1 % 34] + ret;
                decimal1 = decimal1 / 34;
            }
            // Padding only lengthens the string, so a value that needs more digits than width
            // comes out longer.
            while (ret.Length < width)
            {
                ret = "0" + ret;
            }
            return ret;
        }

        /// <summary>
        /// Appends a check character to a 16-character body. Characters at odd positions (1st, 3rd,
        /// ...) are summed once and those at even positions three times, as indexes into digits.
        /// The check is the value that brings the total to a multiple of 34. Any other length
        /// returns "", which callers catch with their length check.
        /// </summary>
        private string GetFinallyCode(string str_16)
        {
            string ret;
            int i = 0;
            int odd = 0, even = 0, check;
            string str_check;
            if (str_16.Length != 16)
            {
                ret = "";
            }
            else
            {
                // Each pass takes one pair: i for the odd sum and i + 1 for the even sum, covering
                // indexes 0 to 15.
                while (i < 16)
                {
                    odd = odd + digits.IndexOf(str_16[i]);
                    even = even + digits.IndexOf(str_16[i + 1]);
                    i = i + 2;
                }

                // Example: a body of fifteen "0" and a final "1" has odd 0 and even 1, so check =
                // 3 and the check character is digits[31] = "X", since 3 + 31 = 34.
                check = (odd + even * 3) % 34;
                // 34 - 0 would be 34, which needs two digits, so a total already divisible by 34
                // gets "0".
                if (check == 0)
                {
                    str_check = "0";
                }
                else
                {
                    str_check = DecimalTo34(34 - check, 1);
                }
                // The result is 17 characters, the length CheckSN accepts.
                ret = str_16 + str_check;
            }

            return ret;
        }

        //获得起始码
        private string get_begin_code(OracleCommand cmdora, string strPN, string segment01, string strfix1, string year, string week, string dayofweek, string strLineCode, string strfix2, string strver, out int iend_decimal)
        {
            // Joins fixed code 1, year, week, day of week, line code, three base-34 counter
            // digits, fixed code 2 and version in that order. The parts must total 16 characters
            // for GetFinallyCode to add the check character.
            iend_decimal = GetBeginDecimal(cmdora, strPN, segment01);
            string strResult;
            // Three base-34 digits, the part that changes from code to code.
            string strCode = DecimalTo34(iend_decimal, 3);
            strResult = GetFinallyCode(strfix1 + year + week + dayofweek + strLineCode + strCode + strfix2 + strver);
            return strResult;
        }

        private string get_begin_code_API(OracleCommand cmdora, string strPN, string segment01, string strfix1, string year, string week, string dayofweek, string strLineCode, string strfix2, string strver, out int iend_decimal)
        {
            // Same layout, with the counter read from BARCODE_WO_INFO_API.
            iend_decimal = GetBeginDecimal_API(cmdora, strPN, segment01);
            string strResult;
            string strCode = DecimalTo34(iend_decimal, 3);
            strResult = GetFinallyCode(strfix1 + year + week + dayofweek + strLineCode + strCode + strfix2 + strver);
            return strResult;
        }

        /// <summary>
        /// Layout without the line code: the counter gets four base-34 digits, so the body is still
        /// 16 characters when the other parts keep their lengths.
        /// </summary>
        private string get_begin_code_API(OracleCommand cmdora, string strPN, string segment01, string strfix1, string year, string week, string dayofweek, string strfix2, string strver, out int iend_decimal)
        {
            iend_decimal = GetBeginDecimal_API(cmdora, strPN, segment01);
            string strResult;
            // Width 4 holds the counter up to 34^4 - 1, within the cap GetBeginDecimal_API
            // applies.
            string strCode = DecimalTo34(iend_decimal, 4);
            strResult = GetFinallyCode(strfix1 + year + week + dayofweek + strCode + strfix2 + strver);
            return strResult;
        }
        //控制数据库脚本
        private string BARCODE_WO_INFO_insert(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // Stores an issued range in BARCODE_WO_INFO with its END_DECIMAL and segment01, which
            // GetBeginDecimal reads back to compute the next counter. Returns "True" or the
            // exception text.
            string strResult = "False";
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME, QTY, END_DECIMAL,SEGMENT01,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME, :QTY, :END_DECIMAL,:SEGMENT01,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                // The stored END_DECIMAL is the counter just used; the next call adds one to the
                // maximum.
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }

        private string BARCODE_WO_INFO_insert_API(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // API-table version that also stamps create_time from SYSDATE and stores strVersion in
            // SEGMENT02.
            string strResult = "False";
            // Stored under the key GetBeginDecimal_API reads the counter with: a part number as
            // long as strLength and ending in "A" without its "A".
            if (strpn.Length == strLength.Length && strpn.Substring(strpn.Length - 1, 1) == "A")
            {
                strpn = strpn.Substring(0, strpn.Length - 1);
            }
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO_API (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME,create_time, QTY, END_DECIMAL,SEGMENT01,SEGMENT02,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME,sysdate, :QTY, :END_DECIMAL,:SEGMENT01,:SEGMENT02,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                // Stored under the same PN and SEGMENT01 that GetBeginDecimal_API filters on, so
                // the next issue continues from this value.
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT02", strVersion));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }

        private bool CheckSN(string str_17)
        {
            // Verifies a 17-character code made by GetFinallyCode. The 17th character joins the
            // odd sum, and the code is valid when odd + 3 * even is a multiple of 34. Example: a
            // body ending in "1" with check "X" gives 3 + 31 = 34.
            bool ret;

            int i = 0, check;
            int odd = 0, even = 0;

            // Any other length fails without computing the sums.
            if (str_17.Length != 17)
            {
                ret = false;
            }
            else
            {
                while (i < 16)
                {
                    odd = odd + digits.IndexOf(str_17[i]);
                    even = even + digits.IndexOf(str_17[i + 1]);
                    i = i + 2;
                }
                // The check character sits at position 17, an odd position, so it is counted once.
                odd = odd + digits.IndexOf(str_17[16]);
                check = (odd + even * 3) % 34;
                if (check == 0)
                {
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }

            return ret;
        }

        private string InsertRecords(OracleCommand cmdora, string strsn, string strwo_no, string strpn)
        {
            // Inserts one serial with its work order and part number into BARCODE_DETAILS. Returns
            // "True" or the exception text.
            string strResult;
            try
            {
                cmdora.CommandText = "INSERT INTO BARCODE_DETAILS (SN, WO_NO, PN) values (:SN, :WO_NO, :PN)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("sn", strsn));
                cmdora.Parameters.Add(new OracleParameter("wo_no", strwo_no));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// 获取17位条码（Apple)
        /// </summary>
        /// <param name="strSubLine">The STR sub line.</param>
        /// <param name="isite">The isite.</param>
        /// <param name="strWO">The STR WO.</param>
        /// <param name="strLineCode"></param>
        /// <returns>string返回条码字符</returns>
        public string Get_ApplePPID17(string strSubLine, int isite, string strWO, string strLineCode)
        {
            // Issues one 17-character code for a work order. After the station version check, it
            // reads the work-order data and server date; year digit, week and day of week then
            // feed the API counter, whose segment is the line code plus the date. The code and its
            // counter are stored in BARCODE_WO_INFO_API before the commit. Returns the code, or
            // "Fail:" and the reason.
            String strResult = "False";
            // The DateTimePicker only holds the date value; every part is taken from its Value.
            DateTimePicker dtime = new DateTimePicker();
            DateTime date = DateTime.Today;
            String strPN = "";
            String strfix1 = "";
            String strfix2 = "";
            String strver = "";
            string year = "";
            string week = "";
            string dayofweek = "";
            string segment01 = "";
            string BarCode = "";
            int iend_decimal = 0;

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                // The version exception is caught here and kept as the reason text, so the later
                // steps are skipped.
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // Fills the date, part number, fixed codes and version used to compose the
                    // code.
                    strResult = get_woInfo(cmdMain, strWO, strLineCode, out date, out strPN, out strfix1, out strfix2, out strver);
                }
                if (strResult == "True")
                {
                    try
                    {
                        dtime.Value = date;
                        // The fourth character of the four-digit year, i.e. its last digit.
                        year = dtime.Value.ToString("yyyy").Substring(3, 1);
                        // WeekOfYear round-trips the date through its current-culture text and
                        // returns the week as two digits.
                        week = WeekOfYear(dtime.Value.ToString()).ToString();
                        // DayOfWeek counts Sunday as 0, so Sunday gives "1" and Saturday "7".
                        dayofweek = (System.Convert.ToInt32(dtime.Value.DayOfWeek) + 1).ToString();
                        // segment01 is the line code followed by yyyyMMdd, so the counter starts
                        // over each day for each line and part number.
                        segment01 = strLineCode + dtime.Value.ToString("yyyyMMdd");
                        BarCode = get_begin_code_API(cmdMain, strPN, segment01, strfix1, year, week, dayofweek, strLineCode, strfix2, strver, out iend_decimal);
                        // Any other length means the parts did not add up to 16, or GetFinallyCode
                        // returned "".
                        if (BarCode.Length == 17)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "條碼長度錯誤,PPID的長度為" + BarCode.Length.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    // Begin and end of the range are the same single code, with user name "AE" and
                    // quantity 1.
                    strResult = BARCODE_WO_INFO_insert_API(cmdMain, strWO, strPN, BarCode, BarCode, "AE", 1, iend_decimal, segment01);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    // On commit the return value becomes the code itself, so callers tell success
                    // from failure by the "Fail:" prefix.
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        strResult = BarCode;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    // If commit or rollback throws, the caller gets the fixed message about
                    // reaching the server.
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }
            return strResult;
        }

        /// <summary>
        /// 获取17位条码（Apple)
        /// </summary>
        /// <param name="strSubLine">The STR sub line.</param>
        /// <param name="isite">The isite.</param>
        /// <param name="strWO">The STR WO.</param>
        /// <returns>string返回条码字符</returns>
        public string Get_ApplePPID17(string strSubLine, int isite, string strWO)
        {
            // Same issue without a line code. segment01 is yyyyMMdd alone and the counter gets
            // four base-34 digits, so one daily counter per part number covers all lines.
            String strResult = "False";
            DateTimePicker dtime = new DateTimePicker();
            DateTime date = DateTime.Today;
            String strPN = "";
            String strfix1 = "";
            String strfix2 = "";
            String strver = "";
            string year = "";
            string week = "";
            string dayofweek = "";
            string segment01 = "";
            string BarCode = "";
            int iend_decimal = 0;

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // The overload without a line code runs the same work-order query.
                    strResult = get_woInfo(cmdMain, strWO, out date, out strPN, out strfix1, out strfix2, out strver);
                }
                if (strResult == "True")
                {
                    try
                    {
                        dtime.Value = date;
                        year = dtime.Value.ToString("yyyy").Substring(3, 1);
                        week = WeekOfYear(dtime.Value.ToString()).ToString();
                        dayofweek = (System.Convert.ToInt32(dtime.Value.DayOfWeek) + 1).ToString();
                        // The date alone is the counter key here.
                        segment01 = dtime.Value.ToString("yyyyMMdd");
                        // The four-digit counter keeps the body at 16 characters without a line
                        // code.
                        BarCode = get_begin_code_API(cmdMain, strPN, segment01, strfix1, year, week, dayofweek, strfix2, strver, out iend_decimal);
                        if (BarCode.Length == 17)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "條碼長度錯誤,PPID的長度為" + BarCode.Length.ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    // Stored with the same part-number handling as the overload above.
                    strResult = BARCODE_WO_INFO_insert_API(cmdMain, strWO, strPN, BarCode, BarCode, "AE", 1, iend_decimal, segment01);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        strResult = BarCode;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }
            return strResult;
        }



        /// <summary>
        /// Reads cell_spec for a work order. Returns "True" with the value, "False" when the order
        /// is not found, or the exception text.
        /// </summary>
        private string search_cellType(OracleCommand cmdora, string strWO, out string cellType)
        {
            cellType = "";
            string strResult = "False";

            try
            {
                cmdora.CommandText = "SELECT b.cell_spec FROM wip_wo a,inv_pn b WHERE a.part_no=b.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        // A NULL cell_spec throws in GetString and comes back as the exception
                        // text.
                        cellType = rdr.GetString(rdr.GetOrdinal("cell_spec"));
                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;


        }

        /// <summary>
        /// Returns the cell type after the station version check, or "Fail:" plus the reason. The
        /// transaction only wraps reads.
        /// </summary>
        public string get_cellType(string strSubLine, int isite, string strWO)
        {
            string strResult = "False";

            string cellType = "";
            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {

                    strResult = search_cellType(cmdMain, strWO, out cellType);
                }


            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    // The commit has nothing to keep; it only decides whether the cell type or the
                    // failure text is returned.
                    if (strResult == "True")
                    {
                        tranMain.Commit();

                        strResult = cellType;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }

                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strResult;
        }

        //获取蒲慧PPID
        public string get_puhiPPID(string strSubLine, int isite, string strWO, out string strCust_PN, out string strDate, out string strFix1)
        {
            // Issues one 12-character weekly code: a six-digit counter, one check digit, the year
            // digit, the two-digit week and the country code "CN". The counter is kept per week
            // under a fixed PN in BARCODE_WO_INFO_API, so every part number shares it. Returns the
            // code or "Fail:" plus the reason; strCust_PN, strDate and strFix1 come back from the
            // work order for the caller.
            string strResult = "";
            string strPN = "";
            string strYear = "";
            string strWeek = "";
            string strDay = "";
            string strSegment001 = "";
            string strCode = "";
            string strCountryCode = "CN";
            int iEnd_decimal = 0;
            strCust_PN = "";
            strDate = "";
            strFix1 = "";

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                // The version exception is caught here and kept as the reason, which skips the
                // later steps.
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // Also fills the customer part number, date and o1 value that are returned to
                    // the caller.
                    strResult = get_puhiWoInfo(cmdMain, strWO, out strPN, out strYear, out strWeek, out strDay, out strCust_PN, out strDate, out strFix1);
                }
                if (strResult == "True")
                {
                    try
                    {
                        // strSegment001 receives the week string, which is the counter key stored
                        // with the code.
                        strCode = get_puhiBeginCode(cmdMain, strPN, strYear, strWeek, strDay, strCountryCode, out iEnd_decimal, out strSegment001);
                        // 6 + 1 + 1 + 2 + 2 = 12. The exhausted-week message has a different
                        // length, so it fails here.
                        if (strCode.Length == 12)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "獲取條碼錯誤,獲得的信息為:" + strCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    // Stored as a single-code range with user "AE" and quantity 1.
                    strResult = BARCODE_WO_INFO_insertPuhi(cmdMain, strWO, strPN, strCode, strCode, "AE", 1, iEnd_decimal, strSegment001);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        // On commit the caller receives the code itself.
                        strResult = strCode;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strResult;
        }

        private string BARCODE_WO_INFO_insertPuhi(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // Stores the issued weekly code; segment01 gets the week string used as the counter
            // key.
            string strResult = "False";
            // The stored PN is fixed so the weekly maximum lookup in get_puhiBeginDecimal
            // finds these rows.
            strpn = "Altavel";//针对蒲慧产线
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO_API (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME, QTY,create_time, END_DECIMAL,SEGMENT01,SEGMENT02,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME, :QTY,SYSDATE,:END_DECIMAL,:SEGMENT01,:SEGMENT02,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                // strVersion in SEGMENT02 records which library version issued the code.
                cmdora.Parameters.Add(new OracleParameter("SEGMENT02", strVersion));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        //获得工单信息
        public string get_puhiWoInfo(OracleCommand cmdora, string strWO, out string strPN, out string strYear, out string strWeek, out string strDay, out string strCust_PN, out string strDate, out string strFix1)
        {
            // Reads part number, year digit, customer part number, date and o1 for a work order,
            // with dates from the server's SYSDATE. The week comes from WeekOfYear on the date
            // text, not from the 'WW' column. Returns "True", a fixed failure text when no row
            // matches, or the exception text.
            string strResult = "False,获得工单失败";
            strPN = "";
            strYear = "";
            strWeek = "";
            strDay = "";
            strCust_PN = "";
            strDate = "";
            strFix1 = "";
            try
            {
                // substr(..., 4, 1) keeps the last digit of the year; date1 is ISO-style text that
                // Convert.ToDateTime can parse.
                cmdora.CommandText = " SELECT a.wo_no,b.part_no,substr(to_char(sysdate,'YYYY'),4,1) year,to_char(sysdate,'WW') week,to_char(sysdate,'D') day,  cust_pn,to_char(sysdate,'YYYY-MM-DD') date1,o1 FROM wip_wo a,inv_pn b  WHERE a.part_no=b.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));//料號
                        strYear = rdr.GetString(rdr.GetOrdinal("year"));//年份
                        strCust_PN = rdr.GetString(rdr.GetOrdinal("cust_pn"));//客户料號
                        strDate = rdr.GetString(rdr.GetOrdinal("date1"));//日期
                        strFix1 = rdr.GetString(rdr.GetOrdinal("o1"));
                        // Sunday-based week numbering, two digits.
                        strWeek = WeekOfYear(strDate);
                        strResult = "True";
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        //控制数据库脚本
        public int get_puhiBeginDecimal(OracleCommand cmdora, string strPN, string strWeek)
        {
            // Next weekly counter under the fixed PN: maximum + 1, or 1 when the week has none.
            // Values beyond 999999 become the marker 1100000, which the caller reports as
            // exhausted, because six decimal digits cannot hold them.
            string strResult = "";
            // The incoming part number is replaced, so the counter is shared by all part numbers.
            strPN = "Altavel";
            cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
            cmdora.Parameters.Clear();
            cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
            cmdora.Parameters.Add(new OracleParameter("segment01", strWeek));
            OracleDataReader rdr = cmdora.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    try
                    {
                        // A NULL maximum throws, and the text is then emptied so the counter
                        // starts at 1.
                        strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                        strResult = "";
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            int iRet;
            if (strResult.Length == 0)
            {
                iRet = (1);
            }
            else
            {
                iRet = (System.Convert.ToInt32(strResult) + 1);
            }
            // 999999 is the largest value that fits the six-digit field.
            if (iRet > 999999)
            {
                iRet = 1100000;
            }
            return iRet;
        }
        //获得起始码
        public string get_puhiBeginCode(OracleCommand cmdora, string strPN, string year, string strWeek, string strDay, string strCountryCode, out int iend_decimal, out string str_weekValue)
        {
            // Left-pads the counter to six digits, adds its check digit, then year, week and
            // country code. Example: counter 42 gives "000042"; the digit sum 6 gives check 7 - 6
            // % 7 = 1, so the code starts "0000421".
            string strResult = "";
            int iBeginDecimal = 0;
            string strTenResult = "";
            string strDiJi = "";
            str_weekValue = "";
            // The week string is handed back as the counter key for the insert.
            str_weekValue = strWeek;
            iBeginDecimal = get_puhiBeginDecimal(cmdora, strPN, strWeek);
            // Marker value from get_puhiBeginDecimal; the out counter is still set before
            // returning the message.
            if (iBeginDecimal == 1100000)
            {
                strResult = "本周流水碼已經用完!";
                iend_decimal = iBeginDecimal;
                return strResult;
            }
            iend_decimal = iBeginDecimal;
            strTenResult = iBeginDecimal.ToString();
            while (strTenResult.Length < 6)
            {
                strTenResult = "0" + strTenResult;
            }
            strDiJi = get_puhiCheckCode(strTenResult);

            strResult = strTenResult + strDiJi + year + strWeek + strCountryCode;//蒲慧特殊
            return strResult;
        }
        /// <summary>
        /// Check digit from the first six digits: 7 minus (sum mod 7), so the result runs from 1 to
        /// 7 and a sum divisible by 7 gives 7, not 0. Example: "000007" gives 7 and "000042" gives
        /// 1. A non-digit character makes Convert.ToInt32 throw.
        /// </summary>
        public string get_puhiCheckCode(string strCode)
        {
            string strResult = "";
            int iSum = 0;
            int iFS = 0;
            string str = "";
            for (int i = 0; i < 6; i++)
            {
                str = strCode[i].ToString();
                iSum = iSum + System.Convert.ToInt32(str);
            }
            // The result is always one digit, because 7 - (sum % 7) lies between 1 and 7.
            iFS = 7 - iSum % 7;
            strResult = iFS.ToString();
            return strResult;
        }

        /// <summary>
        /// 获取A600 PPID
        /// </summary>
        /// <param name="strSubLine">线别</param>
        /// <param name="isite">站位</param>
        /// <param name="strWO">工单</param>
        /// <param name="strCust_PN">客户料号</param>
        /// <param name="strDate">日期</param>
        /// <param name="strFix1">固定码1</param>
        /// <param name="strFix2">固定码2</param>
        /// <param name="strWeek">周次</param>
        /// <returns></returns>
        public string get_A600PPID(string strSubLine, int isite, string strWO, out string strCust_PN, out string strDate, out string strFix1, out string strFix2, out string strWeek)
        {
            // Issues one 27-character code: customer part number (14), fixed code 3 (6), year
            // digit, two-digit week, and four base-30 characters of a counter kept per part number
            // and year-plus-week. After blank-input checks it runs the version check, the
            // work-order read and the code build, stores the code in BARCODE_WO_INFO_API, and
            // returns it or "Fail:" plus the reason. The out values describe the order for the
            // caller.
            string strResult = "";
            string strPN = "";
            string strJX = "SMP";
            string strYear = "";
            string strMonth = "";
            string strDay = "";
            string strSegment001 = "";
            string str_weekValue = "";
            int iEnd_decimal = 0;
            strCust_PN = "";
            strDate = "";
            strFix1 = "";
            strFix2 = "";
            string strVer = "";
            string strFix3 = "";
            strWeek = "";

            #region 判断相关信息
            // Blank inputs are rejected before the connection opens, and Trim makes
            // whitespace-only count as blank. A null argument throws here, outside any try.
            if (strSubLine.Trim().Length == 0)
            {
                strResult = "Fail:请设定线别";
                return strResult;
            }
            if (strWO.Trim().Length == 0)
            {
                strResult = "Fail:请设定工单!";
                return strResult;
            }
            #endregion

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // Also enforces the lengths of the customer part number, year and fixed codes
                    // before any code is built.
                    strResult = get_A600WoInfo(cmdMain, strWO, out strVer, out strPN, out strYear, out strMonth, out strDay, out strCust_PN, out strDate, out strFix1, out strFix2, out strFix3, out strWeek);
                }
                if (strResult == "True")
                {
                    try
                    {

                        // str_weekValue receives year digit plus week, the counter key.
                        strSegment001 = get_A600BeginCode(cmdMain, strPN, strJX, strVer, strCust_PN, strFix3, strYear, strMonth, strWeek, strDay, out iEnd_decimal, out str_weekValue);
                        // 14 + 6 + 1 + 2 + 4 = 27. The exhausted message has another length and
                        // fails here.
                        if (strSegment001.Length == 27)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "獲取條碼錯誤,獲得的信息為:" + strSegment001;
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    // The key stored with the code is the one get_A600BeginDecimal filters on.
                    strResult = BARCODE_WO_INFO_insertA600(cmdMain, strWO, strPN, strSegment001, strSegment001, "AE", 1, iEnd_decimal, str_weekValue);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        strResult = strSegment001;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strResult;
        }

        /// <summary>
        /// Same Sunday-based numbering as GetWeekOfYear, taken from a date string and returned as
        /// two digits. Example: if January 1 is a Wednesday, days 1 to 4 give iValue &lt;= 0 and
        /// "01"; day 5 gives iValue 1, so 0 whole weeks plus a remainder, which is 1 + 1 = "02".
        /// </summary>
        private string WeekOfYear(string date)
        {
            int retournWeek, iValue, weekDay;
            string valueReturn;
            // The text is parsed with the current culture, so callers pass ISO-style text or the
            // culture's own format.
            DateTime Moundate = System.Convert.ToDateTime(date);
            // Builds January 1 of the same year; Convert.ToDateTime ignores the extra spaces.
            int dayNum = Convert.ToInt32(System.Convert.ToDateTime(Moundate.Year + "- 1-1 ").DayOfWeek);
            int yearDay1 = Moundate.DayOfYear;
            // Subtracting 7 - dayNum removes the first, partial week, which ends on the first
            // Saturday.
            iValue = yearDay1 - (7 - dayNum);
            if (iValue <= 0)
            {
                retournWeek = 1;
            }
            else
            {
                weekDay = iValue / 7;
                // A remainder counts as one more week, i.e. the division rounds up.
                if (iValue % 7 != 0) weekDay += 1;
                retournWeek = weekDay + 1;
            }
            // Zero-padding keeps the week two characters long, which the fixed-length codes rely
            // on.
            if (retournWeek.ToString().Length == 1)
            {
                valueReturn = "0" + retournWeek.ToString();
            }
            else
            {
                valueReturn = retournWeek.ToString();
            }
            return valueReturn;
        }

        /// <summary>
        /// 获得工单信息 A600
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strWO"></param>
        /// <param name="strVer"></param>
        /// <param name="strPN"></param>
        /// <param name="strYear"></param>
        /// <param name="strMonth"></param>
        /// <param name="strDay"></param>
        /// <param name="strCust_PN"></param>
        /// <param name="strDate"></param>
        /// <param name="strFix1"></param>
        /// <param name="strFix2"></param>
        /// <param name="strFix3"></param>
        /// <param name="strWeek"></param>
        /// <returns></returns>
        public string get_A600WoInfo(OracleCommand cmdora, string strWO, out string strVer, out string strPN, out string strYear, out string strMonth, out string strDay, out string strCust_PN, out string strDate, out string strFix1, out string strFix2, out string strFix3, out string strWeek)
        {
            // Reads the work-order fields for the 27-character code from wip_wo and inv_pn, with
            // dates from SYSDATE. It computes the two-digit week with WeekOfYear, appends year
            // digit and week to o2, reformats the date for display and enforces exact field
            // lengths. Returns "True" or a message.
            string strResult = "False,获得工单失败";
            int iMonth = 100;//月不可能大于100
            int iDay = 100;//天不可能大于100
            strVer = "";
            strPN = "";
            strYear = "";
            strMonth = "";
            strDay = "";
            strCust_PN = "";
            strDate = "";
            strFix1 = "";
            strFix2 = "";
            strFix3 = "";
            strWeek = "";
            string strWeekDay = "";
            try
            {
                // Year, month, day, week and weekday all come from the database server's clock.
                cmdora.CommandText = " SELECT a.wo_no,b.version,b.part_no,substr(to_char(sysdate,'YYYY'),4,1) year,to_char(sysdate,'MM') month,to_char(sysdate,'DD') day,  cust_pn,to_char(sysdate,'YYYY/MM/DD') date1,b.o1,b.o2,b.p1,to_char(sysdate,'WW') week,to_char(sysdate,'D') weekday FROM wip_wo a,inv_pn b  WHERE a.part_no=b.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strVer = rdr.GetString(rdr.GetOrdinal("version"));//版本号
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));//料號
                        strYear = rdr.GetString(rdr.GetOrdinal("year"));//年份
                        iMonth = int.Parse(rdr.GetString(rdr.GetOrdinal("month")));//月
                        iDay = int.Parse(rdr.GetString(rdr.GetOrdinal("day")));//日
                        strCust_PN = rdr.GetString(rdr.GetOrdinal("cust_pn"));//客户料號
                        strDate = rdr.GetString(rdr.GetOrdinal("date1"));//日期
                        strFix1 = rdr.GetString(rdr.GetOrdinal("o1"));
                        strFix2 = rdr.GetString(rdr.GetOrdinal("o2"));
                        strFix3 = rdr.GetString(rdr.GetOrdinal("p1"));
                        strWeek = rdr.GetString(rdr.GetOrdinal("week"));
                        strWeekDay = rdr.GetString(rdr.GetOrdinal("weekday"));
                        strResult = "True";
                    }

                    // Runs even when no row was read. strDate is then empty, Convert.ToDateTime
                    // throws, and the outer catch adds the work-order hint.
                    strWeek = WeekOfYear(strDate);
                    // o2 plus the year digit plus the two-digit week must total 4, so o2 itself
                    // must be one character.
                    strFix2 = strFix2 + strYear + strWeek;

                    // Slices of the "YYYY/MM/DD" text: 0 to 4 is the year, 4 to 7 is "/MM" and 7
                    // to 10 is "/DD", so the slashes stay in front of the month and day parts.
                    strDate = strDate.Substring(0, 4) + "年" + strDate.Substring(4, 3) + "月" + strDate.Substring(7, 3) + "日";

                    // Lengths are checked on trimmed values, while the untrimmed values are what
                    // get joined.
                    if (strCust_PN.Trim().Length != 14)
                    {
                        strResult = "客户料号长度错误,应该为14位！";
                        return strResult;
                    }
                    if (strYear.Trim().Length != 1)
                    {
                        strResult = "年份长度错误,应该为1位！";
                        return strResult;
                    }
                    if (strFix1.Trim().Length != 7)
                    {
                        strResult = "固定码1:" + strFix1 + "长度错误,应该为7位！";
                        return strResult;
                    }
                    if (strFix2.Trim().Length != 4)
                    {
                        strResult = "固定码2:" + strFix2 + "长度错误,应该为4位！";
                        return strResult;
                    }
                    if (strFix3.Trim().Length != 6)
                    {
                        strResult = "固定码3:" + strFix3 + "长度错误,应该为6位！";
                        return strResult;
                    }
                    // Every length matched, so the caller may build the code.
                    strResult = "True";
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = "请检查工单信息是否正确," + ex.Message;
            }
            return strResult;
        }
        /// <summary>
        /// Variant with a decimal counter: it stops at 10000 and pads the counter to four decimal
        /// digits, building the same 27-character layout.
        /// </summary>
        public string get_A600BeginCode2(OracleCommand cmdora, string strPN, string strFactory, string strVer, string strCust_PN, string strFix3, string strYear, string strMonth, string strWeek, string strDay, out int iend_decimal, out string strSegment01)
        {
            string strResult = "";
            int iBeginDecimal = 0;
            string strTenResult = "";
            strSegment01 = strYear + strWeek;
            iBeginDecimal = get_A600BeginDecimal(cmdora, strPN, strSegment01);
            // 10000 is the first value that needs five decimal digits.
            if (iBeginDecimal >= 10000)
            {
                strResult = "本周流水碼已經用完!";
                iend_decimal = iBeginDecimal;
                return strResult;
            }
            iend_decimal = iBeginDecimal;
            strTenResult = iBeginDecimal.ToString();
            while (strTenResult.Length < 4)
            {
                strTenResult = "0" + strTenResult;
            }
            // Customer part number, fixed code 3, year digit, week and counter, in that order.
            strResult = strCust_PN + strFix3 + strYear + strWeek + strTenResult;
            return strResult;
        }

        /// <summary>
        /// 获取新起始码 A600
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strPN"></param>
        /// <param name="strFactory"></param>
        /// <param name="strVer"></param>
        /// <param name="strCust_PN"></param>
        /// <param name="strFix3"></param>
        /// <param name="strYear"></param>
        /// <param name="strMonth"></param>
        /// <param name="strWeek"></param>
        /// <param name="strDay"></param>
        /// <param name="iend_decimal"></param>
        /// <param name="strSegment01"></param>
        /// <returns></returns>
        public string get_A600BeginCode(OracleCommand cmdora, string strPN, string strFactory, string strVer, string strCust_PN, string strFix3, string strYear, string strMonth, string strWeek, string strDay, out int iend_decimal, out string strSegment01)
        {
            // Variant with a base-30 counter: 0 from get_A600BeginDecimal means exhausted,
            // otherwise the counter becomes four base-30 characters. Example: counter 31 = 1 * 30
            // + 1 gives "0011".
            string strResult = "";
            int iBeginDecimal = 0;
            string strTenResult = "";
            // Year digit plus two-digit week is both the counter key and the value stored as
            // segment01.
            strSegment01 = strYear + strWeek;
            iBeginDecimal = get_A600BeginDecimal(cmdora, strPN, strSegment01);
            if (iBeginDecimal == 0)
            {
                strResult = "本周流水碼已經用完!";
                iend_decimal = iBeginDecimal;
                return strResult;
            }
            iend_decimal = iBeginDecimal;
            // Four base-30 characters cover the range up to 810000 - 1 that get_A600BeginDecimal
            // allows.
            strTenResult = DecimalTo30(iBeginDecimal, 4);
            while (strTenResult.Length < 4)
            {
                strTenResult = "0" + strTenResult;
            }
            strResult = strCust_PN + strFix3 + strYear + strWeek + strTenResult;
            return strResult;
        }


        //控制数据库脚本-a600
        /// <summary>
        /// 获取新起始码 A600,超过上限返回0
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strPN"></param>
        /// <param name="strWeek"></param>
        /// <returns></returns>
        public int get_A600BeginDecimal(OracleCommand cmdora, string strPN, string strWeek)
        {
            // Next counter for the part number and year-plus-week: maximum + 1. A first counter
            // starts at 270000 when the fourth character of the part number is "Q" and at 1
            // otherwise. Anything at or above 810000, which is 30^4 and would need five base-30
            // characters, returns 0.
            int iRet;
            string strResult = "";
            string strSodimm = "";
            // Part numbers shorter than four characters throw here.
            strSodimm = strPN.Substring(3, 1);
            cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
            cmdora.Parameters.Clear();
            cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
            cmdora.Parameters.Add(new OracleParameter("segment01", strWeek));
            OracleDataReader rdr = cmdora.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    try
                    {
                        // A NULL maximum throws, and the text is then emptied so the starting
                        // value applies.
                        strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                        strResult = "";
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            if (strResult.Length == 0)
            {
                if (strSodimm == "Q")
                {
                    iRet = (270000);
                }
                else iRet = (1);

            }
            else
            {
                iRet = (System.Convert.ToInt32(strResult) + 1);
            }
            if (iRet >= 810000)
            {
                iRet = 0;
            }
            return iRet;
        }

        /// <summary>
        /// 30进制
        /// </summary>
        /// <param name="decimal1"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private string DecimalTo30(int decimal1, int width)
        {
            // Base-30 writer over a 30-symbol alphabet, with the same padding as DecimalTo34.
            // Example: 900 = 30^2 gives "100", padded to "0100" at width 4.
            string ret = "";
            string bufStr = "0123456789ABCDEFGHJKLMNPQRSTUV";
            if (decimal1 == 0)
            {
                ret = "0";
            }
            while (decimal1 > 0)
            {
                ret = bufStr[decimal1 % 30] + ret;
                decimal1 = decimal1 / 30;
            }
            while (ret.Length < width)
            {
                ret = "0" + ret;
            }
            return ret;
        }
        /// <summary>
        /// 31进制计算方法
        /// </summary>
        /// <param name="decimal1"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private string DecimalTo31(int decimal1, int width)
        {
            // Base-31 writer whose alphabet starts at "1", so digit value v is written as
            // bufStr[v] and value 0 alone becomes "1"; padding still uses "0". Example: 31 = 1 *
            // 31 + 0 gives "21", padded to "021". Inputs above 29790 (31^3 - 1, the largest
            // three-digit value) return "false", which GetCodeSequence checks.
            string ret = "";
            int iValue = decimal1;
            string bufStr = "123456789BCDFGHJKLMNPQRSTUVWXYZ";
            if (decimal1 == 0)
            {
                ret = "1";
            }
            while (decimal1 > 0)
            {
                ret = bufStr[decimal1 % 31] + ret;
                decimal1 = decimal1 / 31;
            }
            while (ret.Length < width)
            {
                ret = "0" + ret;
            }
            // The range check runs after encoding and replaces the encoded text.
            if (iValue > 29790)
            {
                ret = "false";
            }
            return ret;
        }

        /// <summary>
        /// 二维码工單信息寫入
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strwo"></param>
        /// <param name="strpn"></param>
        /// <param name="strbrange"></param>
        /// <param name="strerange"></param>
        /// <param name="strname"></param>
        /// <param name="iqty"></param>
        /// <param name="iend_decimal"></param>
        /// <param name="strsegment01"></param>
        /// <returns></returns>
        private string BARCODE_WO_INFO_insertA600(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // Stores the issued code with its counter and year-plus-week key in
            // BARCODE_WO_INFO_API, where get_A600BeginDecimal reads them back.
            string strResult = "False";
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO_API (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME, QTY,create_time, END_DECIMAL,SEGMENT01,SEGMENT02,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME, :QTY,SYSDATE,:END_DECIMAL,:SEGMENT01,:SEGMENT02,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT02", strVersion));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }


        /// <summary>
        /// Issues one 12-character code. It is made of a four-character date prefix (year letter,
        /// month character, two-digit day), a five-digit decimal counter kept per part number and
        /// prefix, i.e. per day, and a three-character suffix built from o1, o2 and p1. Returns the
        /// code, or "Fail:" plus the reason.
        /// </summary>
        public string get_ToshibaPjbPPID(string strSubLine, int isite, string strWO, out string strDate)
        {
            string strResult = "";
            string strPN = "";
            string strWeek = "";
            string strSegment001 = "";
            int iEnd_decimal = 0;
            strDate = "";
            string strPrefix = "";
            string strSuffix = "";
            string strVer = "";
            string strYear = "";
            string strMonth = "";
            string strDay = "";
            string strCust_PN = "";
            string strWeekOfYear = "";

            #region 判断相关信息
            // Blank inputs are rejected before the connection opens.
            if (strSubLine.Trim().Length == 0)
            {
                strResult = "Fail:请设定线别";
                return strResult;
            }
            if (strWO.Trim().Length == 0)
            {
                strResult = "Fail:请设定工单!";
                return strResult;
            }
            #endregion

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // The prefix and suffix are built and length-checked in the work-order step.
                    strResult = get_ToshibaPjbWoInfo(cmdMain, strWO, out strVer, out strPN, out strYear, out strMonth, out strDay, out strCust_PN, out strDate, out strPrefix, out strSuffix, out strWeekOfYear);
                }
                if (strResult == "True")
                {
                    try
                    {
                        // strWeek receives the date prefix here, which is the counter key stored
                        // as segment01.
                        strSegment001 = get_ToshibaPjbBeginCode(cmdMain, strPN, strPrefix, strSuffix, out iEnd_decimal, out strWeek);
                        // 4 + 5 + 3 = 12. The exhausted message has another length and fails here.
                        if (strSegment001.Length == 12)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "獲取條碼錯誤,獲得的信息為:" + strSegment001;
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    strResult = BARCODE_WO_INFO_insertToshibaPjb(cmdMain, strWO, strPN, strSegment001, strSegment001, "AE", 1, iEnd_decimal, strWeek);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        // On commit the caller receives the code itself.
                        strResult = strSegment001;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strResult;
        }


        /// <summary>
        /// Maps a year to one letter. Years outside the listed range give "Error", which makes the
        /// prefix longer than 4 and is reported by the length check.
        /// </summary>
        private string get_ToshibaPjbYearCode(int iyear)
        {
            string strResult = "";
            switch (iyear)
            {
                case 2014:
                    strResult = "E";
                    break;
                case 2015:
                    strResult = "F";
                    break;
                case 2016:
                    strResult = "G";
                    break;
                case 2017:
                    strResult = "H";
                    break;
                case 2018:
                    strResult = "I";
                    break;
                case 2019:
                    strResult = "J";
                    break;
                case 2020:
                    strResult = "K";
                    break;
                case 2021:
                    strResult = "L";
                    break;
                case 2022:
                    strResult = "M";
                    break;
                case 2023:
                    strResult = "N";
                    break;
                case 2024:
                    strResult = "O";
                    break;
                case 2025:
                    strResult = "P";
                    break;
                case 2026:
                    strResult = "Q";
                    break;
                case 2027:
                    strResult = "R";
                    break;
                case 2028:
                    strResult = "S";
                    break;
                case 2029:
                    strResult = "T";
                    break;
                case 2030:
                    strResult = "U";
                    break;
                default:
                    strResult = "Error";
                    break;
            }
            return strResult;
        }
        /// <summary>
        /// Months 1 to 9 stay digits and 10 to 12 become single letters, so the month is always one
        /// character; anything else gives "Error".
        /// </summary>
        private string get_ToshibaPjbMonthCode(int iMonth)
        {
            string strResult = "";
            switch (iMonth)
            {
                case 1:
                    strResult = "1";
                    break;
                case 2:
                    strResult = "2";
                    break;
                case 3:
                    strResult = "3";
                    break;
                case 4:
                    strResult = "4";
                    break;
                case 5:
                    strResult = "5";
                    break;
                case 6:
                    strResult = "6";
                    break;
                case 7:
                    strResult = "7";
                    break;
                case 8:
                    strResult = "8";
                    break;
                case 9:
                    strResult = "9";
                    break;
                case 10:
                    strResult = "X";
                    break;
                case 11:
                    strResult = "Y";
                    break;
                case 12:
                    strResult = "Z";
                    break;
                default:
                    strResult = "Error";
                    break;
            }
            return strResult;
        }
        /// <summary>
        /// Zero-pads the day to two digits.
        /// </summary>
        private string get_ToshibaPjbDayCode(int iDay)
        {
            string strResult = "";
            strResult = iDay.ToString();
            if (strResult.Length == 1)
                strResult = "0" + strResult;
            return strResult;
        }

        /// <summary>
        /// 獲得工單信息 東芝pjb
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strWO"></param>
        /// <param name="strVer"></param>
        /// <param name="strPN"></param>
        /// <param name="strYear"></param>
        /// <param name="strMonth"></param>
        /// <param name="strDay"></param>
        /// <param name="strCust_PN"></param>
        /// <param name="strDate"></param>
        /// <param name="strPrefix"></param>
        /// <param name="strSuffix"></param>
        /// <param name="strWeek"></param>
        /// <returns></returns>
        public string get_ToshibaPjbWoInfo(OracleCommand cmdora, string strWO, out string strVer, out string strPN, out string strYear, out string strMonth, out string strDay, out string strCust_PN, out string strDate, out string strPrefix, out string strSuffix, out string strWeek)
        {
            // Reads work-order data together with the SYSDATE parts, builds the date prefix and
            // the o1 + o2 + p1 suffix, and requires 4 and 3 characters. Returns "True" or a
            // message.
            string strResult = "False,获得工单失败";
            int iMonth = 100;//月不可能大于100
            int iDay = 100;//天不可能大于100
            strVer = "";
            strPN = "";
            strYear = "";
            strMonth = "";
            strDay = "";
            strCust_PN = "";
            strDate = "";
            string strFix1 = "";
            string strFix2 = "";
            string strFix3 = "";
            strWeek = "";
            strPrefix = "";
            strSuffix = "";
            string strWeekDay = "";
            try
            {
                // The full four-digit year is read here, because the year letter table works with
                // whole years.
                cmdora.CommandText = " SELECT a.wo_no,b.version,b.part_no,to_char(sysdate,'YYYY') year,to_char(sysdate,'MM') month,to_char(sysdate,'DD') day,  cust_pn,to_char(sysdate,'YYYY/MM/DD') date1,b.o1,b.o2,b.p1,to_char(sysdate,'WW') week,to_char(sysdate,'D') weekday FROM wip_wo a,inv_pn b  WHERE a.part_no=b.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strVer = rdr.GetString(rdr.GetOrdinal("version"));//版本号
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));//料號
                        strYear = rdr.GetString(rdr.GetOrdinal("year"));//年份
                        iMonth = int.Parse(rdr.GetString(rdr.GetOrdinal("month")));//月
                        iDay = int.Parse(rdr.GetString(rdr.GetOrdinal("day")));//日
                        strCust_PN = rdr.GetString(rdr.GetOrdinal("cust_pn"));//客户料號
                        strDate = rdr.GetString(rdr.GetOrdinal("date1"));//日期
                        strFix1 = rdr.GetString(rdr.GetOrdinal("o1"));
                        strFix2 = rdr.GetString(rdr.GetOrdinal("o2"));
                        strFix3 = rdr.GetString(rdr.GetOrdinal("p1"));
                        strWeek = rdr.GetString(rdr.GetOrdinal("week"));
                        strWeekDay = rdr.GetString(rdr.GetOrdinal("weekday"));
                        strResult = "True";
                    }

                    // With no row, strDate is empty and the parse throws into the catch with the
                    // work-order hint.
                    strWeek = WeekOfYear(strDate);

                    // Display date: the slashes stay before month and day because of the slice
                    // positions.
                    strDate = strDate.Substring(0, 4) + "年" + strDate.Substring(4, 3) + "月" + strDate.Substring(7, 3) + "日";

                    // int.Parse of the four-digit year picks the letter; an "Error" from any part
                    // makes the prefix length other than 4.
                    strPrefix = get_ToshibaPjbYearCode(int.Parse(strYear)) + get_ToshibaPjbMonthCode(iMonth) + get_ToshibaPjbDayCode(iDay);
                    // The three fixed columns must together be three characters.
                    strSuffix = strFix1 + strFix2 + strFix3;

                    if (strPrefix.Trim().Length != 4)
                    {
                        strResult = "年月日代码:" + strPrefix + "长度错误,应该为4位！";
                        return strResult;
                    }
                    if (strSuffix.Trim().Length != 3)
                    {
                        strResult = "版本公司代码:" + strSuffix + "长度错误,应该为3位！";
                        return strResult;
                    }
                    strResult = "True";
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = "请检查工单信息是否正确," + ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// 获取新起始码 东芝pjb
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strPN"></param>
        /// <param name="strPrefix"></param>
        /// <param name="strSuffix"></param>
        /// <param name="iend_decimal"></param>
        /// <param name="strSegment01"></param>
        /// <returns></returns>
        public string get_ToshibaPjbBeginCode(OracleCommand cmdora, string strPN, string strPrefix, string strSuffix, out int iend_decimal, out string strSegment01)
        {
            // Pads the counter to five decimal digits between prefix and suffix; the prefix itself
            // is the counter key. Example: counter 42 gives "00042".
            string strResult = "";
            int iBeginDecimal = 0;
            string strTenResult = "";
            // The prefix is handed back as the key stored with the code.
            strSegment01 = strPrefix;
            iBeginDecimal = get_ToshibaPjbBeginDecimal(cmdora, strPN, strSegment01);
            // 99999 is treated as exhausted although get_ToshibaPjbBeginDecimal only caps above
            // 1048576, so counters between 99999 and that cap produce codes longer than 12
            // characters and fail the length check.
            if (iBeginDecimal == 99999)
            {
                strResult = "本周流水碼已經用完!";
                iend_decimal = iBeginDecimal;
                return strResult;
            }
            iend_decimal = iBeginDecimal;
            strTenResult = iBeginDecimal.ToString();
            while (strTenResult.Length < 5)
            {
                strTenResult = "0" + strTenResult;
            }
            // Prefix, counter and suffix, in that order.
            strResult = strPrefix + strTenResult + strSuffix;
            return strResult;
        }


        //控制数据库脚本-东芝pjb
        /// <summary>
        /// 获取新起始码 东芝pjb
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strPN"></param>
        /// <param name="strWeek"></param>
        /// <returns></returns>
        public int get_ToshibaPjbBeginDecimal(OracleCommand cmdora, string strPN, string strWeek)
        {
            // Next counter for the part number and date prefix: maximum + 1, or 1 when there is
            // none; values above 1048576 become 1048577.
            int iRet;
            string strResult = "";
            cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
            cmdora.Parameters.Clear();
            cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
            cmdora.Parameters.Add(new OracleParameter("segment01", strWeek));
            OracleDataReader rdr = cmdora.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    try
                    {
                        // A NULL maximum throws, and the text is then emptied so the counter
                        // starts at 1.
                        strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                        strResult = "";
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            if (strResult.Length == 0)
            {
                iRet = (1);
            }
            else
            {
                iRet = (System.Convert.ToInt32(strResult) + 1);
            }
            if (iRet > 1048576)
            {
                iRet = 1048577;
            }
            return iRet;
        }

        /// <summary>
        /// 30进制
        /// </summary>
        /// <param name="decimal1"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private string DecimalTo32_pjb(int decimal1, int width)
        {
            // Writes a number in base 30 over its own 30-symbol alphabet, with the same padding as
            // DecimalTo30.
            string ret = "";
            string bufStr = "0123456789ABCDEFGHJKLMNPQRSTWX";
            if (decimal1 == 0)
            {
                ret = "0";
            }
            while (decimal1 > 0)
            {
                ret = bufStr[decimal1 % 30] + ret;
                decimal1 = decimal1 / 30;
            }
            while (ret.Length < width)
            {
                ret = "0" + ret;
            }
            return ret;
        }

        /// <summary>
        /// 控制数据库脚本 东芝pjb
        /// </summary>
        /// <param name="strwo"></param>
        /// <param name="strpn"></param>
        /// <param name="strbrange"></param>
        /// <param name="strerange"></param>
        /// <param name="strname"></param>
        /// <param name="iqty"></param>
        /// <param name="iend_decimal"></param>
        /// <param name="strsegment01"></param>
        /// <returns></returns>
        private string BARCODE_WO_INFO_insertToshibaPjb(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // Stores the issued code with its counter and date-prefix key in BARCODE_WO_INFO_API.
            string strResult = "False";
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO_API (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME, QTY,create_time, END_DECIMAL,SEGMENT01,SEGMENT02,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME, :QTY,SYSDATE,:END_DECIMAL,:SEGMENT01,:SEGMENT02,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT02", strVersion));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        //Wistron
        public string get_WistronPPID(string strSubLine, int isite, string strWO, out string strDate)
        {
            // Issues one 24-character code. The 16-character prefix is the customer part number
            // (12), year digit, two-digit week and "B"; then come four hex digits of a counter
            // kept per part number and year-plus-week, and a four-character suffix "VK" plus the
            // revision. Returns the code or "Fail:" plus the reason.
            string strResult = "";
            string strPN = "";
            string strWeek = "";
            string strSegment001 = "";
            string strCode = "";
            int iEnd_decimal = 0;
            strDate = "";
            string strPrefix = "";
            string strSuffix = "";
            string strVer = "";
            string strYear = "";
            string strMonth = "";
            string strDay = "";
            string strCust_PN = "";

            #region 判断相关信息
            if (strSubLine.Trim().Length == 0)
            {
                strResult = "Fail:请设定线别";
                return strResult;
            }
            if (strWO.Trim().Length == 0)
            {
                strResult = "Fail:请设定工单!";
                return strResult;
            }
            #endregion

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // The work-order step also builds the prefix, suffix and counter key.
                    strResult = get_WistronWoInfo(cmdMain, strWO, out strVer, out strPN, out strYear, out strMonth, out strWeek, out strDay, out strCust_PN, out strDate, out strPrefix, out strSuffix, out strSegment001);
                }
                if (strResult == "True")
                {
                    try
                    {
                        // The counter key comes from the work-order step, which the counter reader
                        // then uses.
                        strCode = get_WistronBeginCode(cmdMain, strPN, strPrefix, strSuffix, out iEnd_decimal, strSegment001);
                        // 16 + 4 + 4 = 24. The exhausted message has another length and fails
                        // here.
                        if (strCode.Length == 24)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "獲取條碼錯誤,獲得的信息為:" + strCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    strResult = BARCODE_WO_INFO_insertWistron(cmdMain, strWO, strPN, strCode, strCode, "AE", 1, iEnd_decimal, strSegment001);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        // On commit the caller receives the code itself.
                        strResult = strCode;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strResult;
        }

        /// <summary>
        /// Fourth character of the year's text, the last digit of a four-digit year; numbers with
        /// fewer than four digits throw.
        /// </summary>
        private string get_WistronYearCode(int iyear)
        {
            string strResult = "";
            strResult = iyear.ToString().Substring(3, 1);
            return strResult;
        }
        /// <summary>
        /// 获得工单信息 wistron
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strWO"></param>
        /// <param name="strVer"></param>
        /// <param name="strPN"></param>
        /// <param name="strYear"></param>
        /// <param name="strMonth"></param>
        /// <param name="strWeek"></param>
        /// <param name="strDay"></param>
        /// <param name="strCust_PN"></param>
        /// <param name="strDate"></param>
        /// <param name="strPrefix"></param>
        /// <param name="strSuffix"></param>
        /// <param name="strSegment01"></param>
        /// <returns></returns>
        public string get_WistronWoInfo(OracleCommand cmdora, string strWO, out string strVer, out string strPN, out string strYear, out string strMonth, out string strWeek, out string strDay, out string strCust_PN, out string strDate, out string strPrefix, out string strSuffix, out string strSegment01)
        {
            // Reads work-order data with the SYSDATE parts, then builds the 16-character prefix,
            // the year-plus-week counter key and the "VK" + version suffix, enforcing their
            // lengths. Returns "True" or a message.
            string strResult = "False,获得工单失败";
            int iMonth = 100;//月不可能大于100
            int iDay = 100;//天不可能大于100
            strVer = "";
            strPN = "";
            strYear = "";
            strMonth = "";
            strDay = "";
            strCust_PN = "";
            strDate = "";
            string strFix1 = "";
            string strFix2 = "";
            string strFix3 = "";
            strWeek = "";
            strSegment01 = "";
            strPrefix = "";
            strSuffix = "";
            string strWeekDay = "";
            try
            {
                cmdora.CommandText = " SELECT a.wo_no,b.version,b.part_no,to_char(sysdate,'YYYY') year,to_char(sysdate,'MM') month,to_char(sysdate,'DD') day,  cust_pn,to_char(sysdate,'YYYY/MM/DD') date1,b.o1,b.o2,b.p1,to_char(sysdate,'WW') week,to_char(sysdate,'D') weekday FROM wip_wo a,inv_pn b  WHERE a.part_no=b.part_no and a.wo_no =:wo_no  and a.org_id=51";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strVer = rdr.GetString(rdr.GetOrdinal("version"));//版本号
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));//料號
                        strYear = rdr.GetString(rdr.GetOrdinal("year"));//年份
                        iMonth = int.Parse(rdr.GetString(rdr.GetOrdinal("month")));//月
                        iDay = int.Parse(rdr.GetString(rdr.GetOrdinal("day")));//日
                        strCust_PN = rdr.GetString(rdr.GetOrdinal("cust_pn"));//客户料號
                        strDate = rdr.GetString(rdr.GetOrdinal("date1"));//日期
                        strWeek = rdr.GetString(rdr.GetOrdinal("week"));
                        strWeekDay = rdr.GetString(rdr.GetOrdinal("weekday"));
                        strResult = "True";
                    }
                    // Checked before the date is used; a missing row leaves an empty customer part
                    // number and fails here.
                    if (strCust_PN.Trim().Length != 12)
                    {
                        strResult = "客戶料號長度錯誤:" + strCust_PN.Trim() + ",應該為12位";
                        return strResult;
                    }
                    // strDate is "YYYY/MM/DD", so index 3 is the last digit of the year.
                    strYear = strDate.Substring(3, 1);
                    strWeek = WeekOfYear(strDate);
                    strFix1 = "B";
                    // 12 + 1 + 2 + 1 = 16 when the customer part number has passed the check
                    // above.
                    strPrefix = strCust_PN + strYear + strWeek + strFix1;//前綴
                    // Year digit plus week is the counter key, so the counter starts over each
                    // week.
                    strSegment01 = strYear + strWeek;
                    strDate = strDate.Substring(0, 4) + "年" + strDate.Substring(4, 3) + "月" + strDate.Substring(7, 3) + "日";

                    //客戶料號customerpn + 年 + wk (ww) + B(garravan)
                    strFix2 = "VK";//固定碼1: VK(garravan)
                    strFix3 = strVer;//固定碼2: Revision Number
                    // The version must be two characters for the suffix to reach four.
                    strSuffix = strFix2+strFix3;//後綴
                    if (strPrefix.Trim().Length != 16)
                    {
                        strResult = "前綴(cust_pn+year+week+B(新世)):" + strPrefix + "长度错误,应该为16位！";
                        return strResult;
                    }
                    if (strSuffix.Trim().Length != 4)
                    {
                        strResult = "後綴(VK(garravan)+Ver):" + strSuffix + "长度错误,应该为4位！";
                        return strResult;
                    }
                    strResult = "True";
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = "请检查工单信息是否正确," + ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// 获取新起始码 wistron 
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strPN"></param>
        /// <param name="strPrefix"></param>
        /// <param name="strSuffix"></param>
        /// <param name="iend_decimal"></param>
        /// <param name="strSegment01"></param>
        /// <returns></returns>
        public string get_WistronBeginCode(OracleCommand cmdora, string strPN, string strPrefix, string strSuffix, out int iend_decimal, string strSegment01)
        {
            // 65537 from the counter reader means exhausted; otherwise the counter becomes four
            // hex digits. Example: 255 gives "00FF".
            string strResult = "";
            int iBeginDecimal = 0;
            string strTenResult = "";
            iBeginDecimal = get_WistronBeginDecimal(cmdora, strPN, strSegment01);
            if (iBeginDecimal == 65537)
            {
                strResult = "本周流水碼已經用完!";
                iend_decimal = iBeginDecimal;
                return strResult;
            }
            iend_decimal = iBeginDecimal;
            strTenResult = DecimalTo16_wistron(iBeginDecimal, 4);
            strResult = strPrefix + strTenResult + strSuffix;
            return strResult;
        }


        //wistron
        /// <summary>
        /// 获取新起始码 wistron,超过上限返回65537
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strPN"></param>
        /// <param name="strWeek"></param>
        /// <returns></returns>
        public int get_WistronBeginDecimal(OracleCommand cmdora, string strPN, string strWeek)
        {
            // Next counter for the part number and week key: maximum + 1, or 1 when there is none;
            // values above 65536 become 65537.
            int iRet;
            string strResult = "";
            cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
            cmdora.Parameters.Clear();
            cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
            cmdora.Parameters.Add(new OracleParameter("segment01", strWeek));
            OracleDataReader rdr = cmdora.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    try
                    {
                        // A NULL maximum throws, and the text is then emptied so the counter
                        // starts at 1.
                        strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                        strResult = "";
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            if (strResult.Length == 0)
            {
                iRet = (1);
            }
            else
            {
                iRet = (System.Convert.ToInt32(strResult) + 1);
            }
            if (iRet > 65536)
            {
                iRet = 65537;
            }
            return iRet;
        }

        /// <summary>
        /// 16进制
        /// </summary>
        /// <param name="decimal1"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private string DecimalTo16_wistron(int decimal1, int width)
        {
            // Hex writer with upper-case letters and the same padding as the other writers.
            // Example: 4096 gives "1000".
            string ret = "";
            // 字符可用16个
            string bufStr = "0123456789ABCDEF";
            if (decimal1 == 0)
            {
                ret = "0";
            }
            while (decimal1 > 0)
            {
                ret = bufStr[decimal1 % 16] + ret;
                decimal1 = decimal1 / 16;
            }
            while (ret.Length < width)
            {
                ret = "0" + ret;
            }
            return ret;
        }

        /// <summary>
        /// 控制数据库脚本 
        /// </summary>
        /// <param name="strwo"></param>
        /// <param name="strpn"></param>
        /// <param name="strbrange"></param>
        /// <param name="strerange"></param>
        /// <param name="strname"></param>
        /// <param name="iqty"></param>
        /// <param name="iend_decimal"></param>
        /// <param name="strsegment01"></param>
        /// <returns></returns>
        private string BARCODE_WO_INFO_insertWistron(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // Stores the issued code with its counter and week key in BARCODE_WO_INFO_API.
            string strResult = "False";
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO_API (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME, QTY,create_time, END_DECIMAL,SEGMENT01,SEGMENT02,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME, :QTY,SYSDATE,:END_DECIMAL,:SEGMENT01,:SEGMENT02,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT02", strVersion));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        //包装功能
        /// <summary>
        /// 根据电芯Barcode,自动查PACK BARCODE
        /// </summary>
        /// <param name="sCellBarcode"></param>
        /// <param name="sPackBarcode"></param>
        /// <param name="sErrMsg"></param>
        /// <returns></returns>
        public bool GetPackBarcode(string sCellBarcode, out string sPackBarcode, out string sErrMsg)
        {
            // Finds the PPID value recorded for a cell serial. It takes the newest
            // ActiveX_Auto_ParameterMain row for the serial, the PPID column of that row's part in
            // ActiveX_Automation_DD, and the value stored for both in the detail table. Returns
            // true only with a non-empty value; otherwise sErrMsg explains.
            string strResult = "False";
            string strsql = "";
            sPackBarcode = "";
            sErrMsg = "";
            // :SN appears twice in the SQL, and one parameter named sn is added for both.
            strsql = @"SELECT c.pvalue FROM ACTIVEX_AUTO_PARAMETERDETAILS c,              (                                                                     SELECT a.dd_key,parameter_key FROM  ACTIVEX_AUTOMATION_DD a,      (                                                                    SELECT  t1.parameter_key,t1.part_no FROM                          (                                                                 select  parameter_key,part_no                                     FROM    ACTIVEX_AUTO_PARAMETERMAIN WHERE SN=:SN                   )t1,                                                              (                                                                 select  max(parameter_key) parameter_key                          FROM    ACTIVEX_AUTO_PARAMETERMAIN WHERE SN=:SN                   )t2                                                               WHERE t1.parameter_key=t2.parameter_key                        )b                                                                WHERE a.PART_NO=b.part_no  AND columnname='PPID'              ) d                                                               WHERE c.parameter_key=d.parameter_key AND c.dd_key=d.dd_key      ";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                try
                {
                    // Program-wide version check, not per station; the exception text becomes the
                    // result.
                    CheckVersion1(cmdMain, strVersion);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    cmdMain.CommandText = strsql;
                    cmdMain.Parameters.Clear();
                    cmdMain.Parameters.Add(new OracleParameter("sn", sCellBarcode));
                    OracleDataReader dr = cmdMain.ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                            // If several rows match, the last one read is returned.
                            sPackBarcode = dr.GetString(dr.GetOrdinal("pvalue"));
                        }
                    }
                    finally
                    {
                        if (dr != null) dr.Dispose();
                    }
                    // An empty value is reported as not found, even when the query ran.
                    if (sPackBarcode == "")
                    {
                        strResult = "Fail:未查詢到CellBarcode對應的PackBarcode";
                    }
                    else
                        strResult = "True";
                }
            }
            catch (Exception ex)
            {
                strResult = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            if ((strResult == "True") && (sPackBarcode != ""))
            {
                return true;
            }
            else
            {
                sErrMsg = strResult;
                return false;
            }
        }
        /// <summary>
        /// 外箱二維碼插入(新)
        /// </summary>
        /// <param name="strSubLine"></param>
        /// <param name="isite"></param>
        /// <param name="strSN"></param>
        /// <param name="arraysn"></param>
        /// <returns></returns>
        public string GetSNData(string strSubLine, int isite, string strSN, out string[] arraysn)
        {
            // Lists serials starting with strSN that passed this line and site, each with the
            // status of its newest record, as "sn#status" strings. With no match the array holds
            // one empty string. Returns "True" or "Fail:" plus the message.
            string strResult = "False";
            string strsql = "";
            string strreturn = "";
            string sSN;
            string ssSN = "";
            string ssStatus = "";
            // An array with one empty string, so the out value is set even on failure.
            string[] strSplitsn = strreturn.Split('^');
            arraysn = strSplitsn;
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                //检查版本
                CheckVersion(cmdMain, strVersion, strSubLine, isite);
                // The inner query takes each serial's highest parameter key for this line and
                // site; the join then fetches that record's status.
                strsql = @" SELECT b.sn,b.status FROM                                                   (                                                                           select  sn,max(parameter_key) parameter_key from ACTIVEX_AUTO_PARAMETERMAIN WHERE                                                                       sn like :sn AND subline=:line AND current_site=:site                        group by sn                                                                 )A,                                                                         ACTIVEX_AUTO_PARAMETERMAIN b                                                WHERE a.sn=b.sn AND a.parameter_key=b.parameter_key                        ";
                cmdMain.CommandText = strsql;
                cmdMain.Parameters.Clear();
                // Prefix match: the % is appended here.
                cmdMain.Parameters.Add(new OracleParameter("sn", strSN+"%"));
                cmdMain.Parameters.Add(new OracleParameter("line", strSubLine));
                cmdMain.Parameters.Add(new OracleParameter("site", isite));
                OracleDataReader dr = cmdMain.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        ssSN = dr.GetString(dr.GetOrdinal("sn"));
                        // status must be a number that fits an int; otherwise GetInt32 throws and
                        // the catch reports it.
                        int i = dr.GetInt32(dr.GetOrdinal("status"));
                        ssStatus = i.ToString();
                        sSN = ssSN + "#" + ssStatus;
                        if (strreturn == "")
                        {
                            strreturn = sSN;
                        }
                        else
                        {
                            strreturn = strreturn + "^" + sSN;
                        }
                    }
                    // Example: two rows give "S1#1^S2#2", split into {"S1#1", "S2#2"}.
                    arraysn = strreturn.Split('^');
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            return strResult;
        }

        #region//d11
        /// <summary>
        /// 获取新起始码 dell
        /// </summary>
        /// <param name="strSubLine"></param>
        /// <param name="isite"></param>
        /// <param name="strWO"></param>
        /// <param name="strDate"></param>
        /// <returns></returns>
        public string get_DellPPID(string strSubLine, int isite, string strWO, out string strDate)
        {
            // Issues one 23-character code. The 17-character prefix is country code (2), customer
            // part number (6), MFG code (5), date code (3) and battery code (1); three base-36
            // counter digits kept per part number and day follow, then a three-character version
            // suffix. Returns the code or "Fail:" plus the reason.
            string strResult = "";
            string strPN = "";
            string strWeek = "";
            string strSegment001 = "";
            string strCode = "";
            int iEnd_decimal = 0;
            strDate = "";
            string strPrefix = "";
            string strSuffix = "";
            string strVer = "";
            string strYear = "";
            string strMonth = "";
            string strDay = "";
            string strCust_PN = "";

            #region 判断相关信息
            if (strSubLine.Trim().Length == 0)
            {
                strResult = "Fail:请设定线别";
                return strResult;
            }
            if (strWO.Trim().Length == 0)
            {
                strResult = "Fail:请设定工单!";
                return strResult;
            }
            #endregion

            try
            {
                conMain.Open();
                cmdMain = conMain.CreateCommand();
                tranMain = conMain.BeginTransaction();
                cmdMain.Transaction = tranMain;
                try
                {
                    CheckVersion(cmdMain, strVersion, strSubLine, isite);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    // The work-order step builds prefix, suffix and counter key and checks each
                    // field's length.
                    strResult = get_DellWoInfo(cmdMain, strWO, out strVer, out strPN, out strYear, out strMonth, out strWeek, out strDay, out strCust_PN, out strDate, out strPrefix, out strSuffix, out strSegment001);
                }
                if (strResult == "True")
                {
                    try
                    {
                        strCode = get_DellBeginCode(cmdMain, strPN, strPrefix, strSuffix, out iEnd_decimal, strSegment001);
                        // 17 + 3 + 3 = 23. The exhausted message has another length and fails
                        // here.
                        if (strCode.Length == 23)
                        {
                            strResult = "True";
                        }
                        else
                        {
                            strResult = "獲取條碼錯誤,獲得的信息為:" + strCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                    }
                }
                if (strResult == "True")
                {
                    strResult = BARCODE_WO_INFO_insertDell(cmdMain, strWO, strPN, strCode, strCode, "AE", 1, iEnd_decimal, strSegment001);
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                try
                {
                    if (strResult == "True")
                    {
                        tranMain.Commit();
                        // On commit the caller receives the code itself.
                        strResult = strCode;
                    }
                    else
                    {
                        tranMain.Rollback();
                        strResult = "Fail:" + strResult;
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message;
                    strResult = "Fail:請確認 服務器 是否可以連接！";
                }
                conMain.Close();
            }

            return strResult;
        }

        /// <summary>
        /// Last digit of a four-digit year.
        /// </summary>
        private string get_DellYearCode(int iyear)
        {
            string strResult = "";
            strResult = iyear.ToString().Substring(3, 1);
            return strResult;
        }
        /// <summary>
        /// Months 10 to 12 become A to C, so the month takes one character; anything else gives
        /// "Error".
        /// </summary>
        private string get_DellMonthCode(int iMonth)
        {
            string strResult = "";
            switch (iMonth)
            {
                case 1:
                    strResult = "1";
                    break;
                case 2:
                    strResult = "2";
                    break;
                case 3:
                    strResult = "3";
                    break;
                case 4:
                    strResult = "4";
                    break;
                case 5:
                    strResult = "5";
                    break;
                case 6:
                    strResult = "6";
                    break;
                case 7:
                    strResult = "7";
                    break;
                case 8:
                    strResult = "8";
                    break;
                case 9:
                    strResult = "9";
                    break;
                case 10:
                    strResult = "A";
                    break;
                case 11:
                    strResult = "B";
                    break;
                case 12:
                    strResult = "C";
                    break;
                default:
                    strResult = "Error";
                    break;
            }
            return strResult;
        }
        /// <summary>
        /// Day d maps to bufStr[d - 1]: days 1 to 9 stay digits and 10 to 31 become letters, e.g.
        /// day 10 gives "A". A day outside 1 to 31 throws.
        /// </summary>
        private string get_DellDayCode(int iDay)
        {
            string strResult = "";
            string bufStr = "123456789ABCDEFGHIJKLMNOPQRSTUV";
            strResult = bufStr[iDay - 1].ToString();
            return strResult;
        }
        /// <summary>
        /// 获得工单信息 dell
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="strWO"></param>
        /// <param name="strVer"></param>
        /// <param name="strPN"></param>
        /// <param name="strYear"></param>
        /// <param name="strMonth"></param>
        /// <param name="strWeek"></param>
        /// <param name="strDay"></param>
        /// <param name="strCust_PN"></param>
        /// <param name="strDate"></param>
        /// <param name="strPrefix"></param>
        /// <param name="strSuffix"></param>
        /// <param name="strSegment01"></param>
        /// <returns></returns>
        public string get_DellWoInfo(OracleCommand cmdora, string strWO, out string strVer, out string strPN, out string strYear, out string strMonth, out string strWeek, out string strDay, out string strCust_PN, out string strDate, out string strPrefix, out string strSuffix, out string strSegment01)
        {
            // Reads the fields of inv_ppidprintinfo for the work order together with the SYSDATE
            // parts. It builds the 17-character prefix, the three-character version suffix and the
            // daily counter key, checking every field length. Returns "True" or a message.
            string strResult = "False,获得工单失败";
            int iMonth = 100;//月不可能大于100
            int iDay = 100;//天不可能大于100
            string strFix1 = "";
            string strFix2 = "";
            string strFix3 = "";
            string strFix4 = "";
            string strFix5 = "";
            strVer = "";
            strPN = "";
            strYear = "";
            strMonth = "";
            strDay = "";
            strCust_PN = "";
            strDate = "";
            strWeek = "";
            strSegment01 = "";
            strPrefix = "";
            strSuffix = "";

            try
            {
                // Joined on part number and org, so the work order's part needs a print-info row
                // in the same org.
                cmdora.CommandText = " SELECT to_char(sysdate,'YYYY') year,to_char(sysdate,'MM') month,to_char(sysdate,'DD') day,to_char(sysdate,'YYYY/MM/DD') date1,        i.part_no,i.country_code,i.pn,i.mfg_code,i.battery_code,i.version_code              FROM wip_wo w,inv_ppidprintinfo i                                                          WHERE w.wo_no=:wo_no                                                                          AND w.part_no=i.part_no                                                                    AND w.org_id=i.org_id                                                                      AND w.org_id=51                                                                        ";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", strWO));
                OracleDataReader rdr = cmdora.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        strVer = rdr.GetString(rdr.GetOrdinal("version_code"));//版本号
                        strFix1 = strVer;
                        strPN = rdr.GetString(rdr.GetOrdinal("part_no"));//料號
                        strYear = rdr.GetString(rdr.GetOrdinal("year"));//年份
                        iMonth = int.Parse(rdr.GetString(rdr.GetOrdinal("month")));//月
                        iDay = int.Parse(rdr.GetString(rdr.GetOrdinal("day")));//日
                        strFix2 = rdr.GetString(rdr.GetOrdinal("country_code"));//国别码
                        strFix3 = rdr.GetString(rdr.GetOrdinal("pn"));//客户料号
                        strFix4 = rdr.GetString(rdr.GetOrdinal("mfg_code"));
                        strFix5 = rdr.GetString(rdr.GetOrdinal("battery_code"));//电池
                        strDate = rdr.GetString(rdr.GetOrdinal("date1"));//日期
                        strResult = "True";
                    }
                    // With no row every field is empty, so this first check fails with its own
                    // message.
                    if (strFix2.Trim().Length != 2)
                    {
                        strResult = "國別碼長度錯誤:" + strFix2 + ",應該為2位";
                        return strResult;
                    }
                    if (strFix3.Trim().Length != 6)
                    {
                        strResult = "客戶料號長度錯誤:" + strFix3 + ",應該為6位";
                        return strResult;
                    }
                    if (strFix4.Trim().Length != 5)
                    {
                        strResult = "MFG碼長度錯誤:" + strFix4 + ",應該為5位";
                        return strResult;
                    }
                    if (strFix5.Trim().Length != 1)
                    {
                        strResult = "電池產地碼長度錯誤:" + strFix5 + ",應該為1位";
                        return strResult;
                    }
                    // Year digit, month character and day character; "Error" from the month makes
                    // the length differ from 3.
                    string strFix23 = get_DellYearCode(int.Parse(strYear)) + get_DellMonthCode(iMonth) + get_DellDayCode(iDay);
                    if (strFix23.Trim().Length != 3)
                    {
                        strResult = "日期碼長度錯誤:" + strFix23 + ",應該為3位";
                        return strResult;
                    }

                    strPrefix = strFix2 + strFix3 + strFix4 + strFix23 + strFix5;
                    // The four-digit year followed by the three-character date code, so the
                    // counter starts over each day for each part number.
                    strSegment01 = strYear + strFix23;
                    strDate = strDate.Substring(0, 4) + "年" + strDate.Substring(4, 3) + "月" + strDate.Substring(7, 3) + "日";


                    strSuffix = strFix1;

                    // 2 + 6 + 5 + 3 + 1 = 17 once every field has passed.
                    if (strPrefix.Trim().Length != 17)
                    {
                        strResult = "前綴(國別碼(2)+DELL P/N(6)+M.F.G碼(5)+年月日(3)+電池產地(1)):" + strPrefix + "长度错误,应该为17位！";
                        return strResult;
                    }
                    if (strSuffix.Trim().Length != 3)
                    {
                        strResult = "後綴(幾種版本(3)):" + strSuffix + "长度错误,应该为3位！";
                        return strResult;
                    }
                    strResult = "True";
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = "请检查工单信息是否正确," + ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// 0 means exhausted; otherwise the counter becomes three base-36 digits. Example: 1296 =
        /// 36^2 gives "100".
        /// </summary>
        public string get_DellBeginCode(OracleCommand cmdora, string strPN, string strPrefix, string strSuffix, out int iend_decimal, string strSegment01)
        {
            string strResult = "";
            int iBeginDecimal = 0;
            string strTenResult = "";

            iBeginDecimal = get_DellBeginDecimal(cmdora, strPN, strSegment01);
            if (iBeginDecimal == 0)
            {
                strResult = "本周流水碼已經用完!";
                iend_decimal = iBeginDecimal;
                return strResult;
            }
            iend_decimal = iBeginDecimal;
            strTenResult = DecimalTo36_dell(iBeginDecimal, 3);
            strResult = strPrefix + strTenResult + strSuffix;
            return strResult;
        }


        //控制数据库脚本
        public int get_DellBeginDecimal(OracleCommand cmdora, string strPN, string strWeek)
        {
            // Next counter for the part number and day key: maximum + 1, or 1 when there is none;
            // values above 46655 (36^3 - 1, the largest three-digit base-36 value) return 0.
            int iRet;
            string strResult = "";
            cmdora.CommandText = "SELECT Max(B.END_DECIMAL) MaxDECIMAL FROM BARCODE_WO_INFO_API B where B.PN=:part_no  and Segment01=:segment01";
            cmdora.Parameters.Clear();
            cmdora.Parameters.Add(new OracleParameter("part_no", strPN));
            cmdora.Parameters.Add(new OracleParameter("segment01", strWeek));
            OracleDataReader rdr = cmdora.ExecuteReader();
            try
            {
                while (rdr.Read())
                {
                    try
                    {
                        // A NULL maximum throws, and the text is then emptied so the counter
                        // starts at 1.
                        strResult = rdr.GetInt32(rdr.GetOrdinal("MaxDECIMAL")).ToString();
                    }
                    catch (Exception ex)
                    {
                        strResult = ex.Message;
                        strResult = "";
                    }
                }
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
            if (strResult.Length == 0)
            {
                iRet = (1);
            }
            else
            {
                iRet = (System.Convert.ToInt32(strResult) + 1);
            }
            if (iRet > 46655)
            {
                iRet = 0;
            }
            return iRet;
        }

        /// <summary>
        /// 36进制
        /// </summary>
        /// <param name="decimal1"></param>
        /// <param name="width"></param>
        /// <returns></returns>
        private string DecimalTo36_dell(int decimal1, int width)
        {
            // Base-36 writer over digits and all 26 letters, with the same padding as the others.
            string ret = "";
            // 字符可用36个
            string bufStr = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            if (decimal1 == 0)
            {
                ret = "0";
            }
            while (decimal1 > 0)
            {
                ret = bufStr[decimal1 % 36] + ret;
                decimal1 = decimal1 / 36;
            }
            while (ret.Length < width)
            {
                ret = "0" + ret;
            }
            return ret;
        }

        //控制数据库脚本
        private string BARCODE_WO_INFO_insertDell(OracleCommand cmdora, string strwo, string strpn, string strbrange, string strerange, string strname, int iqty, int iend_decimal, string strsegment01)
        {
            // Stores the issued code with its counter and day key in BARCODE_WO_INFO_API.
            string strResult = "False";
            //序列查詢
            try
            {
                cmdora.CommandText = " INSERT INTO BARCODE_WO_INFO_API (WO_NO, PN, BEGIN_RANGE,END_RANGE, USER_NAME, QTY,create_time, END_DECIMAL,SEGMENT01,SEGMENT02,FLAG1) " +
            " VALUES (:WO_NO, :PN, :BEGIN_RANGE,:END_RANGE, :USER_NAME, :QTY,SYSDATE,:END_DECIMAL,:SEGMENT01,:SEGMENT02,:FLAG1)";
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("WO_NO", strwo));
                cmdora.Parameters.Add(new OracleParameter("pn", strpn));
                cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", strbrange));
                cmdora.Parameters.Add(new OracleParameter("END_RANGE", strerange));
                cmdora.Parameters.Add(new OracleParameter("USER_NAME", strname));
                cmdora.Parameters.Add(new OracleParameter("QTY", iqty));
                cmdora.Parameters.Add(new OracleParameter("END_DECIMAL", iend_decimal));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strsegment01));
                cmdora.Parameters.Add(new OracleParameter("SEGMENT02", strVersion));
                cmdora.Parameters.Add(new OracleParameter("FLAG1", '6'));
                cmdora.ExecuteNonQuery();
                strResult = "True";
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            return strResult;
        }
        #endregion

        /// <summary>
        /// Holds the dictionary key and the raw value text of one accepted parameter until the
        /// detail rows are written.
        /// </summary>
        private class TeParam
        {
            private int dd_key;
            private string keyvalue;
            public int Key
            {
                get { return dd_key; }
                set { dd_key = value; }
            }

            public string Keyvalue
            {
                get { return keyvalue; }
                set { keyvalue = value; }
            }
        }
        #region
        /// <summary>
        /// 自动站ErrorCode收集
        /// </summary>
        /// <param name="sPartNumber"></param>
        /// <param name="sLineName"></param>
        /// <param name="iRouteId"></param>
        /// <param name="iSiteId"></param>
        /// <param name="sSerialNumber"></param>
        /// <param name="bPass"></param>
        /// <param name="sErrorCode"></param>
        /// <param name="DicTestValue"></param>
        /// <param name="sErrorMessage"></param>
        /// <returns></returns>
        public bool SaveTestLog(string sPartNumber, string sLineName, int iRouteId, int iSiteId, string sSerialNumber, bool bPass, string sErrorCode, Dictionary<string, string> DicTestValue, out string sErrorMessage)
        {
            // Adapter for InfoHandle. Pass maps to status 1 and fail to 2, and the dictionary is
            // flattened into "name#value" items joined by ^ in enumeration order. Example: {V:
            // "3.7", R: "12"} gives "V#3.7^R#12". Returns true only for "True"; otherwise
            // sErrorMessage holds InfoHandle's text.
            int status;
            string instring = "";
            string reStr = "";
            string[] arraysn = new string[2];

            sErrorMessage = "";
            if (bPass == true)
            { status = 1; }
            else { status = 2; }
            // The first pair starts the string, and every later one is appended after a ^.
            foreach (KeyValuePair<string, string> kvp in DicTestValue)
            {
                if (instring == "")
                {
                    reStr = kvp.Key + "#" + kvp.Value;
                    instring = reStr;
                }
                else
                {
                    reStr = kvp.Key + "#" + kvp.Value;
                    instring = instring + "^" + reStr;
                }
            }
            // Note the argument order: InfoHandle takes the site id before the route id.
            string outstring = InfoHandle(sPartNumber, sLineName, iSiteId, iRouteId, status, sSerialNumber, sErrorCode, instring, arraysn);
            if (outstring == "True")
            {
                return true;
            }
            else
            {
                sErrorMessage = outstring;
                return false;
            }
        }
        /// <summary>
        /// Returns the values of the newest parameter record for a serial at a route code, keyed by
        /// dictionary column name. The dictionary is handed back in every case, empty or partial on
        /// failure.
        /// </summary>
        public bool FindTestLog(int iRouteId, string sSerialNumber, out Dictionary<string, string> DicTestValue, out string sErrorMessage)
        {
            string strResult = "False";
            string strcolumnname = "";
            string strvalue = "";
            sErrorMessage = "";
            Dictionary<string, string> list1 = new Dictionary<string, string>();

            // The innermost query picks the serial's highest parameter key at the route; the outer
            // levels join its part's dictionary rows to the stored values.
            string strdesc = @"    SELECT :sn SN,f.columnname,e.PVALUE FROM ACTIVEX_AUTO_PARAMETERDETAILS e,                (                                                                                            SELECT d.*,c.parameter_key FROM ACTIVEX_AUTOMATION_DD d,                                 (                                                                                            SELECT b.parameter_key,b.part_no FROM                                                    (                                                                                        SELECT MAX(PARAMETER_KEY) PARAMETER_KEY FROM ActiveX_Auto_ParameterMain                  WHERE SN=:SN AND current_routecode=:current_routecode                                    ) a,                                                                                     ActiveX_Auto_ParameterMain b                                                             WHERE a.PARAMETER_KEY =b.PARAMETER_KEY                                               )c                                                                                       WHERE d.part_no=+c.part_no                                                           ) f                                                                                      WHERE e.parameter_key=f.parameter_key AND e.dd_key=f.dd_key                          ";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                try
                {
                    // Program-wide version check; a failure skips the query and is returned as the
                    // message.
                    CheckVersion1(cmdMain, strVersion);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    cmdMain.CommandText = strdesc;
                    cmdMain.Parameters.Clear();
                    cmdMain.Parameters.Add(new OracleParameter("SN", sSerialNumber));
                    cmdMain.Parameters.Add(new OracleParameter("current_routecode", iRouteId));
                    OracleDataReader dr = cmdMain.ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                            strcolumnname = dr.GetString(dr.GetOrdinal("columnname"));
                            strvalue = dr.GetString(dr.GetOrdinal("pvalue"));
                            // Dictionary.Add throws on a repeated column name, and the catch turns
                            // that into a "Fail:" message.
                            list1.Add(strcolumnname, strvalue);
                        }
                    }
                    finally
                    {
                        if (dr != null) dr.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            // True even when no row matched, as long as the version check and query ran.
            if (strResult == "True")
            {
                DicTestValue = list1;
                return true;
            }
            else
            {
                DicTestValue = list1;
                sErrorMessage = strResult;
                return false;
            }
        }
        /// <summary>
        /// Looks up sec_location for a cell in CELL_SORT_INFO_BY_CUSTOMER. Only "PASS" returns true
        /// with bSortingResult true. Any other value returns false with that value in the message,
        /// and no row returns false with a not-found text.
        /// </summary>
        public bool GetSecondSortingResult(string sCellSN, out bool bSortingResult, out string sErrorMessage)
        {
            string descsql = @"select sec_location from CELL_SORT_INFO_BY_CUSTOMER  WHERE org_id=51 and cell_sn=:cell_sn";
            string strreturn = "";
            string strResult = "";
            bSortingResult = false;
            sErrorMessage = "";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                try
                {
                    CheckVersion1(cmdMain, strVersion);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    cmdMain.CommandText = descsql;
                    cmdMain.Parameters.Clear();
                    cmdMain.Parameters.Add(new OracleParameter("cell_sn", sCellSN));
                    OracleDataReader dr = cmdMain.ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                            // If several rows match, the last one read decides.
                            strreturn = dr.GetString(dr.GetOrdinal("sec_location"));
                        }
                    }
                    finally
                    {
                        if (dr != null) dr.Dispose();
                    }
                    // Marks the empty case only when the version check passed, so a version
                    // failure keeps its own text.
                    if (strreturn == "" && strResult == "True")
                    {
                        strResult = "未查詢到二次Sorting結果資料";
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            // The comparison is exact and case-sensitive.
            if (strreturn == "PASS")
            {
                bSortingResult = true;
                return true;
            }
            else
            {
                if (strreturn == "")
                {
                    sErrorMessage = strResult;
                }
                else sErrorMessage = "二次Sorting結果:" + strreturn;
                return false;
            }
        }
        /// <summary>
        /// 根据wsid获取线别和routecode
        /// </summary>
        /// <param name="iWs_ID"></param>
        /// <param name="sLine"></param>
        /// <param name="iRouteCode"></param>
        private void GetLineInfoByWsid(int iWs_ID, out string sLine, out int iRouteCode)
        {
            // Looks up the subline and numeric route code for a workstation. LIKE on the id plus %
            // also matches longer ids that start with the same digits, e.g. 12 matches 120, and
            // the last row read wins. Errors are swallowed, leaving "" and 0.
            sLine = "";
            iRouteCode = 0;
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                cmdMain.CommandText = " SELECT WS_ID,SITE_NAME,SUBLINE_NAME,IROUTE_CODE,ROUTE_CODE FROM SH_SITE_VIEW WHERE ws_id LIKE :ws_id";
                cmdMain.Parameters.Clear();
                // The int is turned into text and given a trailing %, so the comparison is done on
                // the id as text.
                cmdMain.Parameters.Add(new OracleParameter("ws_id", iWs_ID + "%"));
                OracleDataReader rdr = cmdMain.ExecuteReader();
                try
                {
                    while (rdr.Read())
                    {
                        sLine = rdr.GetString(rdr.GetOrdinal("SUBLINE_NAME"));
                        iRouteCode = rdr.GetInt32(rdr.GetOrdinal("IROUTE_CODE"));
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Dispose();
                }
            }
            catch
            {
                return;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
        }
        /// <summary>
        /// 根据料号获取routecode列表
        /// </summary>
        /// <param name="part_no">料号</param>
        /// <param name="Routes"></param>
        /// <param name="sErrorMessage"></param>
        /// <returns></returns>
        public bool getRoutePathByPartNo(string part_no, out List<int> Routes, out string sErrorMessage)
        {
            // Lists the part's route codes from sh_route in order_no order. Returns true after a
            // successful version check, even when there are no rows.
            string strResult = "False";
            int iRouteCode = 0;
            sErrorMessage = "";
            List<int> list = new List<int>();
            // The part's route_key in INV_PN selects its rows in sh_route.
            string descsql = " SELECT a.current_route FROM sh_route a,INV_PN b WHERE a.route_key=b.route_key       AND part_no=:part_no ORDER BY order_no";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                try
                {
                    CheckVersion1(cmdMain, strVersion);
                    strResult = "True";
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
                if (strResult == "True")
                {
                    cmdMain.CommandText = descsql;
                    cmdMain.Parameters.Clear();
                    cmdMain.Parameters.Add(new OracleParameter("part_no", part_no));
                    OracleDataReader dr = cmdMain.ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                            iRouteCode = dr.GetInt32(dr.GetOrdinal("current_route"));
                            list.Add(iRouteCode);
                        }
                    }
                    finally
                    {
                        if (dr != null) dr.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                strResult = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            if (strResult == "True")
            {
                Routes = list;
                return true;
            }
            else
            {
                Routes = list;
                sErrorMessage = strResult;
                return false;
            }
        }
        /// <summary>
        /// SN信息返回
        /// </summary>
        /// <param name="inSn"></param>
        /// <param name="arraysn"></param>
        /// <param name="strErrMsg"></param>
        /// <returns></returns>
        public bool CheckSNData(string inSn, out string[,] arraysn, out string strErrMsg)
        {
            // Returns runcard rows for serials starting with inSn: serial, status description,
            // wip_route and the iroute_code of the current site. rownum <= 500 caps the fetch, and
            // reaching the cap counts as too many matches, so at most 499 rows come back.
            string strresult = "False";
            string strsql = "";
            int i = 0;
            // Starts as an empty 0 x 4 array, so the out value is valid on failure.
            arraysn = new string[i, 4];
            string strinsn = inSn + "%";
            strErrMsg = "";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                //检查版本
                CheckVersion1(cmdMain, strVersion);
                strresult = "True";
                cmdMain.Parameters.Clear();
                strsql = @"SELECT b.sn,a.DESCRIPTION,b.wip_route,c.iroute_code FROM SYS_PARAMETERS a , WIP_RUNCARD b,sh_site_view c where a.ENABLED = 'Y' and c.ws_id = b.CURRENT_SITE AND a.LOOKUP_TYPE ='R_STATUS' AND a.LOOKUP_CODE = b.STATUS and b.sn like :sn and rownum<=500";
                cmdMain.CommandText = strsql;
                cmdMain.Parameters.Add(new OracleParameter("sn", strinsn));
                cmdMain.ExecuteNonQuery();
                OracleDataAdapter oda = new OracleDataAdapter(cmdMain);
                DataTable dtt = new DataTable();
                // The row count from Fill sizes the array before a second execution fills it with
                // a reader.
                oda.Fill(dtt);
                // Exactly 500 rows means the cap was hit, so the call reports the input as too
                // broad.
                if (dtt.Rows.Count < 500)
                {
                    arraysn = new string[dtt.Rows.Count, 4];

                    OracleDataReader dr = cmdMain.ExecuteReader();
                    try
                    {
                        while (dr.Read())
                        {
                            arraysn[i, 0] = dr.GetString(dr.GetOrdinal("sn"));
                            arraysn[i, 1] = dr.GetString(dr.GetOrdinal("description"));
                            // GetInt32 needs numeric columns that fit an int.
                            arraysn[i, 2] = dr.GetInt32(dr.GetOrdinal("wip_route")).ToString();
                            arraysn[i, 3] = dr.GetInt32(dr.GetOrdinal("iroute_code")).ToString();

                            i++;
                        } strresult = "True";
                    }
                    finally
                    {
                        if (dr != null) dr.Dispose();
                    }
                }
                else
                {
                    strresult = "Fail 查询到数据过大,请确认输入sn的正确性";
                }
            }
            catch (Exception ex)
            {
                strresult = ex.Message.ToString();
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            if (strresult == "True")
            {
                return true;
            }
            else
            {
                strErrMsg = strresult;
                return false;
            }
        }
        /// <summary>
        /// 是否需要停線
        /// </summary>
        /// <param name="strSubLine"></param>
        /// <param name="strSite"></param>
        /// <param name="bNeedStopLine"></param>
        /// <param name="strErrMsg"></param>
        /// <returns></returns>
        public bool NeedStopLine(string strSubLine, string strSite, out bool bNeedStopLine, out string strErrMsg)
        {
            // Runs the stored procedure AUTO_STOP_LINE_P for the line and site after the station
            // version check, and sets bNeedStopLine when its P_RESULT output is exactly "STOP".
            // Returns false only when an error message was captured.
            strErrMsg = "";
            bNeedStopLine = false;
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                //检查版本
                CheckVersion2(cmdMain, strVersion, strSubLine, strSite);
                // CommandType is reset to Text in finally, because cmdMain is reused by later
                // calls that send plain SQL.
                cmdMain.CommandType = CommandType.StoredProcedure;
                cmdMain.CommandText = "AUTO_STOP_LINE_P";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("P_LINE", strSubLine));
                cmdMain.Parameters.Add(new OracleParameter("P_SITE", strSite));
                //參數 out
                OracleParameter param = new OracleParameter("P_RESULT", OracleType.VarChar, 20);
                param.Direction = ParameterDirection.Output;
                cmdMain.Parameters.Add(param);
                OracleDataReader dr = cmdMain.ExecuteReader();
                try
                {
                    // Anything other than "STOP", including NULL, leaves the line running.
                    if (Convert.ToString(param.Value) == "STOP")
                    {
                        bNeedStopLine = true;
                    }
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strErrMsg = ex.Message.ToString();
            }
            finally
            {
                cmdMain.CommandType = CommandType.Text;
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            if (strErrMsg != "")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// SN臨時保存
        /// </summary>
        /// <param name="sn"></param>
        public string InsertTemp(string sn)
        {
            // Calls the stored procedure Insertsn with the serial and returns its status output as
            // text, or the exception text. There is no version check or transaction.
            string strresult = "";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                cmdMain.CommandType = CommandType.StoredProcedure;
                cmdMain.CommandText = "Insertsn";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("sntmp", sn));
                OracleParameter param = new OracleParameter("status", OracleType.VarChar, 50);
                param.Direction = ParameterDirection.Output;
                cmdMain.Parameters.Add(param);
                cmdMain.ExecuteNonQuery();
                // A NULL output makes param.Value DBNull, whose ToString is an empty string.
                strresult = param.Value.ToString();
            }
            catch (Exception ex)
            {
                strresult = ex.Message.ToString();
            }
            finally
            {
                // Back to plain text mode for later statements on the shared command.
                cmdMain.CommandType = CommandType.Text;
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }

            return strresult;
        }
        //获取sn是否重工
        public bool GetSnInfo(string str_sn, out bool find, out string str_Mesage)
        {
            // Reports whether gm1_sn_temp holds the serial when its 8th character is ignored: both
            // sides drop that position before comparing. Example: "ABCDEFGxHIJ" and "ABCDEFGyHIJ"
            // match. Returns true when the lookup ran, with find telling whether a row matched.
            bool result = false;
            string strSQL = "";
            string strResult = "False";
            // Serials shorter than 8 characters throw here, outside the try, so the exception
            // reaches the caller.
            string strsn = str_sn.Substring(0, 7) + str_sn.Substring(8);
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                try
                {
                    CheckVersion1(cmdMain, strVersion);
                    cmdMain.Parameters.Clear();
                    // substr(sn,1,7)||substr(sn,9) removes the 8th character on the database side,
                    // the same way as the line above does for the input.
                    strSQL = @"select * from gm1_sn_temp where substr(sn,1,7)||substr(sn,9)=:sn";
                    cmdMain.CommandText = strSQL;
                    cmdMain.Parameters.Add(new OracleParameter("sn", strsn));
                    cmdMain.ExecuteNonQuery();
                    OracleDataReader dr = cmdMain.ExecuteReader();
                    try
                    {
                        // "True" means the query ran; whether a row exists is reported through
                        // result.
                        strResult = "True";
                        while (dr.Read())
                        {
                            result = true;
                        }
                    }
                    finally
                    {
                        if (dr != null) dr.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    strResult = ex.Message.ToString();
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message + strSQL;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            // find carries whether the serial was found; the bool only says the lookup completed.
            if (strResult == "True")
            {
                str_Mesage = strResult;
                find = result;
                return true;
            }
            str_Mesage = strResult;
            find = result;
            return false;

        }
        /// <summary>
        /// CELL PCBA DCIR測試結果
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="testResult"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool GetPcbaTestResultAtPcpDcir(string sn, out TestResult testResult, out string errMsg)
        {
            // Reads the newest smt_temp result for a 2D serial. 1 means Pass, any other number
            // Fail, and no row leaves NotFound. Returns true once the query ran; errMsg is "true"
            // when a row was found, "False" when none was, or the exception text.
            bool blnResult = false;
            string strResult = "False";
            TestResult tAcResult = TestResult.NotFound;
            try
            {
                conMain.Open();
                tranMain = conMain.BeginTransaction();
                cmdMain.Connection = conMain;
                cmdMain.Transaction = tranMain;
                // The inner ORDER BY runs before rownum is applied in the outer query, so rownum =
                // 1 is the latest row.
                cmdMain.CommandText = @"select result,create_time from (select result,CREATE_TIME from smt_temp where SN2D=:sn order by CREATE_TIME desc)where rownum=1";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("sn", sn));
                OracleDataReader dr = cmdMain.ExecuteReader();
                try
                {
                    blnResult = true;
                    while (dr.Read())
                    {
                        // result must be numeric; GetInt32 throws otherwise, and the catch reports
                        // it.
                        if (dr.GetInt32(dr.GetOrdinal("result")) == 1)
                        {
                            tAcResult = TestResult.Pass;
                        }
                        else
                        {
                            tAcResult = TestResult.Fail;
                        }
                        strResult = "true";
                    }
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            errMsg = strResult;
            testResult = tAcResult;

            return blnResult;
        }

        /// <summary>
        /// 根據RouteCode模糊查詢iRouteCode
        /// </summary>
        /// <param name="Route_Code"></param>
        /// <param name="arrayiroute"></param>
        /// <param name="strMessage"></param>
        /// <returns></returns>
        public bool GetiRouteCodeByRouteCode(string Route_Code, out string[,] arrayiroute, out string strMessage)
        {
            // Finds the distinct iROUTE_CODE and ROUTE_CODE pairs whose ROUTE_CODE contains the
            // text. A table fill counts the rows to size the array, and a reader then fills it.
            // True when at least one row was found; otherwise the message says no data or gives
            // the error.
            int i = 0;
            arrayiroute = new string[i, 2];
            // % on both sides makes this a contains match.
            string strroutecode = "%" + Route_Code + "%";
            bool result = false;
            string strResult = "";
            try
            {
                conMain.Open();
                cmdMain.Connection = conMain;
                cmdMain.CommandText = " SELECT distinct iROUTE_CODE,ROUTE_CODE FROM SH_SITE_VIEW WHERE ROUTE_CODE LIKE :route_code";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("route_code", strroutecode));
                OracleDataAdapter oda = new OracleDataAdapter(cmdMain);
                DataTable dtt = new DataTable();
                oda.Fill(dtt);
                arrayiroute = new string[dtt.Rows.Count, 2];
                OracleDataReader dr = cmdMain.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        arrayiroute[i, 0] = dr.GetInt32(dr.GetOrdinal("iROUTE_CODE")).ToString();
                        arrayiroute[i, 1] = dr.GetString(dr.GetOrdinal("ROUTE_CODE"));
                        i++;
                        result = true;
                    }
                    // With no rows the message is set and result stays false.
                    if (i == 0)
                    {
                        strResult = "No Data Found!";
                    }
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            strMessage = strResult;
            return result;
        }
        /// <summary>
        /// 插入SFCS_2DLINK表DCIR測試結果
        /// </summary>
        /// <param name="Sn"></param>
        /// <param name="Result"></param>
        /// <param name="Pn"></param>
        /// <param name="strMessage"></param>
        /// <returns></returns>
        public bool InsertSfcs2DLink(string Sn, string Result, string Pn, out string strMessage)
        {
            // Writes one PCBA serial to four tables in one transaction: SFCS_2DLINK and its _Temp
            // copy with org and serial, and SMT_PARTNOINFO and its _Temp copy with result, part
            // number, client time and strVersion as user_id. Commits only after all four; any
            // failure rolls back.
            bool blnResult = false;
            string returnStr = "true";
            int olg_org_id = 51;
            try
            {
                conMain.Open();
                tranMain = conMain.BeginTransaction();
                cmdMain.Connection = conMain;
                cmdMain.Transaction = tranMain;
                // CheckVersion1 throws when the version has no row, so nothing is inserted.
                CheckVersion1(cmdMain, strVersion);
                cmdMain.CommandText = @"INSERT INTO SFCS_2DLINK(org_id, pcbasn) VALUES (:org_id, :pcbsn)";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("org_id", olg_org_id));
                cmdMain.Parameters.Add(new OracleParameter("pcbsn", Sn));
                cmdMain.ExecuteNonQuery();
                //增加SFCS_2DLINK_Temp表數據
                cmdMain.CommandText = @"INSERT INTO SFCS_2DLINK_Temp(org_id, pcbasn) VALUES (:org_id, :pcbsn)";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("org_id", olg_org_id));
                cmdMain.Parameters.Add(new OracleParameter("pcbsn", Sn));
                cmdMain.ExecuteNonQuery();
                //嘗試插SMT_PARTNOINFO
                cmdMain.CommandText = @"INSERT INTO SMT_PARTNOINFO(org_id, sn2d,result,part_no,create_time,user_id) VALUES (:org_id, :pcbsn,:result,:pn,:time,:userid)";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("org_id", olg_org_id));
                cmdMain.Parameters.Add(new OracleParameter("pcbsn", Sn));
                cmdMain.Parameters.Add(new OracleParameter("result", Result));
                cmdMain.Parameters.Add(new OracleParameter("pn", Pn));
                cmdMain.Parameters.Add(new OracleParameter("time", System.DateTime.Now));
                // Convert.ToInt32 throws for a version string with non-digits, and that sends the
                // whole call to the rollback.
                cmdMain.Parameters.Add(new OracleParameter("userid", Convert.ToInt32( strVersion)));
                cmdMain.ExecuteNonQuery();
                //	添加SMT_PARTNOINFO_TEMP表数据
                cmdMain.CommandText = @"INSERT INTO SMT_PARTNOINFO_Temp(org_id, sn2d,result,part_no,create_time,user_id) VALUES (:org_id, :pcbsn,:result,:pn,:time,:userid)";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("org_id", olg_org_id));
                cmdMain.Parameters.Add(new OracleParameter("pcbsn", Sn));
                cmdMain.Parameters.Add(new OracleParameter("result", Result));
                cmdMain.Parameters.Add(new OracleParameter("pn", Pn));
                cmdMain.Parameters.Add(new OracleParameter("time", System.DateTime.Now));
                cmdMain.Parameters.Add(new OracleParameter("userid", Convert.ToInt32(strVersion)));
                cmdMain.ExecuteNonQuery();
                // Commit only after all four inserts, so the tables stay in step.
                tranMain.Commit();
                blnResult = true;
            }
            catch (Exception ex)
            {
                // Rollback is attempted first; its own error text, if any, is then replaced by the
                // original error's message.
                try
                {
                    tranMain.Rollback();
                }
                catch (Exception errtran)
                {
                    returnStr = "Fail:請確認 服務器 是否可以連接！" + errtran.Message;
                }
                returnStr = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            strMessage = returnStr;
            return blnResult;
        }

        /// <summary>
        /// 獲取操作員,電腦名等資料保存到數據庫
        /// </summary>
        public string GetDNSinfo(string LineName, string SiteNanme)
        {
            // Logs this PC for a line and site into sfcs_Program_PCWorkInfo: host name, all
            // resolved addresses, the MAC address from WMI, "API" plus strVersion as WORKID, and
            // the client time. Returns "True" or "Fail:" plus the message.
            string returnStr = "false";
            int olg_org_id = 51;
            string Version = "API" + strVersion;
            string strip = "";
            string strname = "";
            string strMacAddress = "";
            try
            {
                conMain.Open();
                tranMain = conMain.BeginTransaction();
                cmdMain.Connection = conMain;
                cmdMain.Transaction = tranMain;
                strname = System.Net.Dns.GetHostName();//--机器名
                // Addresses are appended back to back; two addresses become one string with no
                // separator.
                IPAddress[] addressList = Dns.GetHostByName(Dns.GetHostName()).AddressList;//--機器IP
                for (int i = 0; i < addressList.Length; i++)
                {
                    strip += addressList[i].ToString();
                }
                ManagementClass cimobject1 = new ManagementClass(
                "Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection moc1 = cimobject1.GetInstances();
                // Each IP-enabled adapter overwrites the previous one, so the last one enumerated
                // is stored.
                foreach (ManagementObject mo in moc1)
                {
                    //检索我们需要IPEnabled为真的连接
                    if (mo["IPEnabled"].ToString() == "True")
                        strMacAddress = mo["MacAddress"].ToString();
                }
                cmdMain.CommandText = @"INSERT INTO sfcs_Program_PCWorkInfo(org_id,SUBLINE,SITENAME,WORKID,COMPUTERNAME,LOCALIP,MACADDRESS,LOGINTIME) VALUES (:org_id, :line,:sitename,:workid,:computername,:ip,:macadd,:logintime)";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("org_id", olg_org_id));
                cmdMain.Parameters.Add(new OracleParameter("line", LineName));
                cmdMain.Parameters.Add(new OracleParameter("sitename", SiteNanme));
                cmdMain.Parameters.Add(new OracleParameter("workid", Version));
                cmdMain.Parameters.Add(new OracleParameter("computername", strname));
                cmdMain.Parameters.Add(new OracleParameter("ip", strip));
                cmdMain.Parameters.Add(new OracleParameter("macadd", strMacAddress));
                cmdMain.Parameters.Add(new OracleParameter("logintime", System.DateTime.Now));
                cmdMain.ExecuteNonQuery();
                // Commits this single insert at once.
                tranMain.Commit();
                returnStr = "True";
            }
            catch (Exception ex)
            {
                try
                {
                    tranMain.Rollback();
                }
                catch (Exception errtran)
                {
                    returnStr = "Fail:請確認 服務器 是否可以連接！" + errtran.Message;
                }
                returnStr = "Fail:" + ex.Message;
            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            return returnStr;
        }

        /// <summary>
        /// 获取年月日日期代码
        /// </summary>
        /// <param name="cmdora"></param>
        /// <returns></returns>
        private string GetYYMMD(OracleCommand cmdora)
        {
            // Builds a three-character date code from the server's YY/MM/DD. Year, month and day
            // each index an alphabet at value - 1: month 10 gives "A", and day 10 gives "B"
            // because the day alphabet skips some letters. Returns the code or "Fail:" text;
            // callers test for length 3.
            string bufStr = "123456789BCDFGHJKLMNPQRSTUVWXYZ";
            string bufStrMonth = "123456789ABC";

            string bufStrDay = "123456789BCDFGHJKLMNPQRSTUVWXYZ";

            string[] str = new string[3] { "", "", "" };

            string strresult = "false";
            string strdate = "";
            try
            {
                cmdora.Parameters.Clear();
                // The date comes from the database server, not from the client.
                cmdora.CommandText = "select to_char(sysdate,'YY/MM/DD') as temp from dual";
                cmdora.ExecuteNonQuery();
                OracleDataReader dr = cmdora.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        strdate = dr.GetString(dr.GetOrdinal("temp"));
                        strresult = "True";
                    }
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
                if (strresult == "True")
                {
                    str = strdate.Split('/');
                    // Year uses the first alphabet, month the twelve-symbol one and day the last;
                    // each takes its value minus 1 as the index.
                    strresult = bufStrDay[Convert.ToInt32(str[0]) - 1].ToString() + bufStrMonth[Convert.ToInt32(str[1]) - 1].ToString() + bufStr[Convert.ToInt32(str[2]) - 1].ToString();
                }
            }
            catch (Exception ex)
            {
                // On failure this helper rolls back the caller's transaction itself through
                // tranMain.
                try
                {
                    tranMain.Rollback();
                }
                catch (Exception errtran)
                {
                    strresult = "Fail:請確認 服務器 是否可以連接！" + errtran.Message;

                }
                strresult = "Fail:" + ex.Message;

            }
            return strresult;
        }
        /// <summary>
        /// 生成SN號碼并寫入數據
        /// </summary>
        /// <param name="cmdora"></param>
        /// <param name="str_wo_no">工單No</param>
        /// <param name="wo_key">WO_KEY</param>
        /// <param name="str_pn">料號</param>
        /// <param name="str_seg01">12位PPID</param>
        /// <param name="str_seg02">87位PPID</param>
        /// <param name="ymd">年月日</param>
        /// <param name="str_Sn">自動生成的SN</param>
        /// <param name="str_Mesage">返回信息</param>
        /// <returns></returns>
        public bool GetCodeSequence(OracleCommand cmdora, string str_wo_no, int wo_key, string str_pn, string str_seg01, string str_seg02, string ymd, out string str_Sn, out string str_Mesage)
        {
            // Issues the next serial for a work order, part number and segment. The segment is the
            // part of str_seg01 before the '/', the date code, then the part after it. The highest
            // END_DECIMAL2 for that key is encoded in base 31 as a three-character sequence, and
            // the serial must not already be in sfcs_1dPrinter_log. BARCODE_WO_INFO, the printer
            // log and wip_runcard_ranger then each get a row, and the transaction commits here.
            // Returns true only when that commit ran.
            int intInsertSite = 51;//SFCS單位，不是環境變量
            int int_end_decimal = 0;
            string strResult = "False";
            int RANGER_KEY;
            string[] str = new string[2] { "", "" };
            string strSegment01 = "";
            string str1 = "";
            int QTY = 1;
            string end_decimal = "";
            string strsql;
            bool bresult = false;
            try
            {
                // str_seg01 must contain '/'; without it str[1] does not exist, and the
                // IndexOutOfRange ends in the catch.
                str = str_seg01.Split('/');
                // Example: "S12345ABCDE/V" with date code "1AB" gives "S12345ABCDE1ABV".
                strSegment01 = str[0] + ymd + str[1];
                strsql = "select  max(END_DECIMAL2) as Maxnum FROM BARCODE_WO_INFO where wo_no=:wo_no and pn=:pn and segment01=:segment01";
                cmdora.CommandText = strsql;
                cmdora.Parameters.Clear();
                cmdora.Parameters.Add(new OracleParameter("wo_no", str_wo_no));
                cmdora.Parameters.Add(new OracleParameter("pn", str_pn));
                cmdora.Parameters.Add(new OracleParameter("segment01", strSegment01));
                OracleDataReader dr = cmdora.ExecuteReader();
                try
                {
                    while (dr.Read())
                    {
                        // With no earlier serial the sequence is "001" and the stored END_DECIMAL2
                        // becomes 1. Otherwise the stored maximum itself is encoded and maximum +
                        // 1 is stored. Example: maximum 1 encodes as "002", maximum 31 as "021".
                        if (dr.IsDBNull(0) == true)
                        {
                            int_end_decimal = 0;
                            end_decimal = "001";
                        }
                        else
                        {
                            int_end_decimal = dr.GetInt32(dr.GetOrdinal("Maxnum"));
                            end_decimal = DecimalTo31(int_end_decimal, 3);
                        }
                    }
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
                // DecimalTo31 returns "false" above 29790, which ends the method without writing
                // anything.
                if (end_decimal != "false")
                {
                    str1 = str[0] + ymd + str[1] + end_decimal;
                    //取片號----RANGER_KEY
                    strsql = "select WIP_Runcard_Ranger_sequence.NEXTVAL from dual";
                    cmdora.CommandText = strsql;
                    cmdora.Parameters.Clear();
                    // RANGER_KEY is drawn before the duplicate check; a sequence value is used up
                    // even when the serial turns out to exist.
                    RANGER_KEY = Convert.ToInt32(cmdora.ExecuteScalar());
                    //找出生產了幾個此SN---QTY
                    strsql = "select count(*) from sfcs_1dPrinter_log where sn=:sn";
                    cmdora.CommandText = strsql;
                    cmdora.Parameters.Clear();
                    cmdora.Parameters.Add(new OracleParameter("sn", str1));
                    // Duplicate check by exact serial against the printer log.
                    if (Convert.ToInt32(cmdora.ExecuteScalar()) == 0)
                    {
                        strsql = "INSERT INTO BARCODE_WO_INFO(WO_NO, PN, BEGIN_RANGE,END_RANGE,user_name, QTY, CREATE_TIME ,END_DECIMAL2,SEGMENT01) VALUES (:WO_NO, :PN, :BEGIN_RANGE, :END_RANGE,: name,:QTY, :CREATE_TIME, :END_DECIMAL2, :SEGMENT01)";
                        cmdora.CommandText = strsql;
                        cmdora.Parameters.Clear();
                        cmdora.Parameters.Add(new OracleParameter("WO_NO", str_wo_no));
                        cmdora.Parameters.Add(new OracleParameter("PN", str_pn));
                        cmdora.Parameters.Add(new OracleParameter("BEGIN_RANGE", str1));
                        cmdora.Parameters.Add(new OracleParameter("END_RANGE", str1));
                        cmdora.Parameters.Add(new OracleParameter("name", "API"));
                        cmdora.Parameters.Add(new OracleParameter("QTY", QTY));
                        cmdora.Parameters.Add(new OracleParameter("CREATE_TIME", System.DateTime.Now));
                        // END_DECIMAL2 stores maximum + 1, the value the next call encodes.
                        cmdora.Parameters.Add(new OracleParameter("END_DECIMAL2", int_end_decimal + 1));
                        cmdora.Parameters.Add(new OracleParameter("SEGMENT01", strSegment01));
                        cmdora.ExecuteNonQuery();
                        strsql = @"INSERT INTO sfcs_1dPrinter_log(org_id, sn, create_time,WRITEFLAG,sn2d, wo_no) 
                            VALUES (:org_id, :sn, :create_time, :WRITEFLAG, :sn2d, :wo_no)";
                        cmdora.CommandText = strsql;
                        cmdora.Parameters.Clear();
                        cmdora.Parameters.Add(new OracleParameter("org_id", intInsertSite));
                        cmdora.Parameters.Add(new OracleParameter("sn", str1));
                        cmdora.Parameters.Add(new OracleParameter("create_time", System.DateTime.Now));
                        cmdora.Parameters.Add(new OracleParameter("WRITEFLAG", 2));
                        // sn2d keeps the full 2D barcode passed in as str_seg02.
                        cmdora.Parameters.Add(new OracleParameter("sn2d", str_seg02));
                        cmdora.Parameters.Add(new OracleParameter("wo_no", str_wo_no));
                        cmdora.ExecuteNonQuery();
                        strsql = @"INSERT INTO wip_runcard_ranger(org_id, RANGER_KEY, WO_KEY,SN_BEGIN,SN_END, RANGER) 
                            VALUES (:org_id, :RANGER_KEY, :WO_KEY, :SN_BEGIN, :SN_END, :RANGER)";
                        cmdora.CommandText = strsql;
                        cmdora.Parameters.Clear();
                        cmdora.Parameters.Add(new OracleParameter("org_id", intInsertSite));
                        cmdora.Parameters.Add(new OracleParameter("RANGER_KEY", RANGER_KEY));
                        cmdora.Parameters.Add(new OracleParameter("WO_KEY", wo_key));
                        cmdora.Parameters.Add(new OracleParameter("SN_BEGIN", str1));
                        cmdora.Parameters.Add(new OracleParameter("SN_END", str1));
                        cmdora.Parameters.Add(new OracleParameter("RANGER", 4));
                        cmdora.ExecuteNonQuery();
                        // The commit happens inside this helper, so on success the caller's
                        // transaction is already finished.
                        tranMain.Commit();
                        strResult = "True";
                        bresult = true;
                    }
                    else
                    {
                        bresult = false;
                        strResult = "系統已存在此SN:" + str1;
                    }
                }
                else
                {
                    strResult = "超出流水號最大範圍29790-ZZZ";
                }
            }
            catch (Exception ex)
            {
                strResult = ex.Message;
            }
            finally
            {
                // The connection is closed here too, so the caller cannot run more statements
                // afterwards.
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            str_Mesage = strResult;
            str_Sn = str1;
            return bresult;
        }
        //调用贴标机进行条码打印
        public bool Get_PrintBarCode(string strSiteName, string strLineName, string wo_no, string Barcode, string Stage, string Vender_Code, int Type, out string Sn, out string StrMessage)
        {
            // Print-label entry point. It checks the program version and that the site and line
            // exist, builds the date code, and reads the work order's part number and key. It then
            // forms the segment from Stage, the last five characters of the part number, the first
            // five of Barcode, "/" and Vender_Code, and lets GetCodeSequence issue and commit the
            // serial. Sn gets the serial and StrMessage the result text.
            string strresult = "false";
            string strYMD = "";
            int wo_key = 0;
            string seg01 = "";
            string str_SN = "";
            string strpart_no = "";
            bool blnresult = false;

            try
            {
                conMain.Open();
                tranMain = conMain.BeginTransaction();
                cmdMain.Connection = conMain;
                cmdMain.Transaction = tranMain;
                CheckVersion1(cmdMain, strVersion);//Check program control version.
                // A site and line missing from SH_SITE_VIEW ends the method with the message text.
                strresult = CheckWsid(cmdMain, strSiteName, strLineName); //Check subline existing.
                if (strresult == "True")
                {
                    // Returns three characters, or a failure text that the length test below
                    // catches.
                    strYMD = GetYYMMD(cmdMain);
                    if (strYMD.Length == 3)
                    {
                        string sql2 = "select part_no,wo_key from wip_wo where wo_no=:wo_no ";
                        cmdMain.CommandText = sql2;
                        cmdMain.Parameters.Clear();
                        cmdMain.Parameters.Add(new OracleParameter("wo_no", wo_no));
                        OracleDataReader dr = cmdMain.ExecuteReader();
                        try
                        {
                            while (dr.Read())
                            {
                                // If the work order has several rows, the last one read supplies
                                // part number and key.
                                strpart_no = dr.GetString(dr.GetOrdinal("part_no"));
                                wo_key = dr.GetInt32(dr.GetOrdinal("wo_key"));
                            }
                        }
                        finally
                        {
                            if (dr != null) dr.Dispose();
                        }
                        if (strpart_no != "")
                        {
                            string[] strplusob = new string[5];
                            strplusob[0] = Stage;
                            // Remove(0, Length - 5) keeps the last five characters; a part number
                            // shorter than five throws.
                            strplusob[1] = strpart_no.Remove(0, strpart_no.Length - 5);
                            // Barcode must have at least five characters.
                            strplusob[2] = Barcode.Substring(0, 5);
                            strplusob[3] = "/";
                            strplusob[4] = Vender_Code;
                            // Example: Stage "S", a part number ending "12345", a barcode starting
                            // "ABCDE" and vendor "V" give "S12345ABCDE/V"; GetCodeSequence puts
                            // the date code where the slash is.
                            seg01 = string.Concat(strplusob);
                            blnresult = GetCodeSequence(cmdMain, wo_no, wo_key, strpart_no, seg01, Barcode, strYMD, out str_SN, out strresult);
                            if (blnresult == true)
                            {
                                Sn = str_SN;
                                blnresult = true;
                                strresult = "True";
                            }
                        }
                        else
                        {
                            strresult = "料號不存在";
                        }

                    }
                    else
                    {
                        // strYMD holds the failure text when it is not three characters long.
                        strresult = strYMD;
                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    // The rollback is attempted; its error text is then replaced by the original
                    // message.
                    tranMain.Rollback();
                }
                catch (Exception errtran)
                {
                    strresult = "Fail:請確認 服務器 是否可以連接！" + errtran.Message;

                }
                strresult = "Fail:" + ex.Message;

            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            StrMessage = strresult;
            Sn = str_SN;
            return blnresult;
        }
        //检查用站料件车间
        public bool Get_LastLine(string sn, out string[,] list, out string str_Message)
        {
            // For a serial, lists the subline and site name of its latest record per route code. A
            // DataTable fill sizes the array, and a reader then fills it.
            bool bresult = false;
            int i = 0;
            string[,] arraystr = new string[i, 2];
            string strresult = "false";
            try
            {
                conMain.Open();
                tranMain = conMain.BeginTransaction();
                cmdMain.Connection = conMain;
                cmdMain.Transaction = tranMain;
                // The subquery gives the newest create_time per route code. The outer query keeps
                // this serial's records at those times, joined to their site names.
                cmdMain.CommandText = "select a.subline,b.site_name from ACTIVEX_AUTO_PARAMETERMAIN a,SH_SITE_VIEW b where a.create_time in(select distinct max(create_time) from ACTIVEX_AUTO_PARAMETERMAIN where org_id=51 and sn=:sn group by current_routecode) and a.CURRENT_SITE=b.ws_id and a.sn=:sn";
                cmdMain.Parameters.Clear();
                cmdMain.Parameters.Add(new OracleParameter("sn", sn));
                cmdMain.ExecuteNonQuery();
                OracleDataAdapter oda = new OracleDataAdapter(cmdMain);
                DataTable dtt = new DataTable();
                oda.Fill(dtt);
                OracleDataReader dr = cmdMain.ExecuteReader();
                try
                {
                    // Sized from the Fill count, so the reader's rows fit exactly when both
                    // executions see the same data.
                    arraystr = new string[dtt.Rows.Count, 2];
                    while (dr.Read())
                    {
                        arraystr[i, 0] = dr.GetString(dr.GetOrdinal("subline"));
                        arraystr[i, 1] = dr.GetString(dr.GetOrdinal("site_name"));
                        i++;
                    }
                    // True even with no rows; the array is then empty.
                    strresult = "True";
                    bresult = true;
                }
                finally
                {
                    if (dr != null) dr.Dispose();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    tranMain.Rollback();
                }
                catch (Exception errtran)
                {
                    strresult = "Fail:請確認 服務器 是否可以連接！" + errtran.Message;

                }
                strresult = "Fail:" + ex.Message;

            }
            finally
            {
                if (conMain.State == System.Data.ConnectionState.Open)
                {
                    conMain.Close();
                }
            }
            str_Message = strresult;
            list = arraystr;
            return bresult;
        }
        #endregion

    }
}

/*
 * Lists imported offline instruction records for a chosen date and depository segment ("NSDL" or
 * "CDSL") in a DevExpress grid. It lets a user correct one record in the grid's edit form, mark
 * slips as verified one by one or all at once, and export a PDF through Crystal Reports. Page_Load
 * works out the segment into Session["dp"] and, on every request, reloads the grid from the
 * Fetch_OfflineImportedData_Verification procedure; that reload also refills the slip combo and
 * the DtAllSlipVerify table that bulk verification reads. When the edit form is built,
 * GvMatchedRecord_HtmlEditFormCreated enables inputs by transaction type and copies the form into
 * the values dictionary, which GvMatchedRecord_RowUpdating then passes to
 * Update_DeliveryInstruction_Verification. Slip verification arrives through grid custom callbacks
 * as '|', ',', '~' and '+' delimited text, which is turned into an XML document for a stored
 * procedure.
 */
#pragma warning disable 1591

namespace ASP {
    using ASP;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Configuration;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using DevExpress.Web.ASPxClasses;
    using DevExpress.Web.ASPxEditors;
    using DevExpress.Web.ASPxGridView;
    using DevExpress.Web.Data;
    using CrystalDecisions.CrystalReports.Engine;
    using CrystalDecisions.Shared;
    
    
    /// <summary>
    ///management_frm_Verification_OfflineBatchImport 的类
    ///</summary>
    [global::System.Runtime.CompilerServices.CompilerGlobalScopeAttribute()]
    public partial class management_frm_Verification_OfflineBatchImport : global::System.Web.UI.Page, global::System.Web.SessionState.IRequiresSessionState {
        
        
        /// <summary>
        /// Profile 属性。
        /// </summary>
        protected global::System.Web.Profile.DefaultProfile Profile {
            // Casts the request's profile to DefaultProfile; the cast throws InvalidCastException
            // if Context.Profile holds any other profile type.
            get {
                return ((global::System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
        
        /// <summary>
        /// ApplicationInstance 属性。
        /// </summary>
        protected global::ASP.global_asax ApplicationInstance {
            // Same pattern for the application object: it must be the global_asax class, or the
            // cast throws.
            get {
                return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
        
        /// <summary>
        /// ScriptManager1 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        
        /// <summary>
        /// dtentrydate 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::DevExpress.Web.ASPxEditors.ASPxDateEdit dtentrydate;
        
        /// <summary>
        /// btnshow1 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.Button btnshow1;
        
        /// <summary>
        /// ddlExport 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.DropDownList ddlExport;
        
        /// <summary>
        /// CmbSlip 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox CmbSlip;
        
        /// <summary>
        /// abtnverifyall 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::DevExpress.Web.ASPxEditors.ASPxButton abtnverifyall;
        
        /// <summary>
        /// CmbRecordChoser 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::DevExpress.Web.ASPxEditors.ASPxComboBox CmbRecordChoser;
        
        /// <summary>
        /// GvMatchedRecord 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::DevExpress.Web.ASPxGridView.ASPxGridView GvMatchedRecord;
        
        /// <summary>
        /// UpdatePanel1 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        
        /// <summary>
        /// hdnajaxotherdpid 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnajaxotherdpid;
        
        /// <summary>
        /// hdnotherddpid 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnotherddpid;
        
        /// <summary>
        /// hdnbplistcode 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnbplistcode;
        
        /// <summary>
        /// hdnCHID 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnCHID;
        
        /// <summary>
        /// hdnCMID 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnCMID;
        
        /// <summary>
        /// hdnDPSessionValue 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnDPSessionValue;
        
        /// <summary>
        /// hdnExportValue 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hdnExportValue;
        
        /// <summary>
        /// Button1 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.Button Button1;
        
        /// <summary>
        /// hiddensettleto 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.WebControls.HiddenField hiddensettleto;
        
        /// <summary>
        /// form1 控件。
        /// </summary>
        /// <remarks>
        /// 自动生成的字段。
        /// 若要进行修改，请将字段声明从设计器文件移到代码隐藏文件。
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        
        /// <summary>
        /// dp 字段。
        /// </summary>
        public string dp;

        /// <summary>
        /// Holds the slip table from the second result set of the latest
        /// Load_Matched_UnMatchedRecord_InGrids call. It is a plain field, not kept in ViewState,
        /// so it only has data because Page_Load runs that load on every request before control
        /// events and callbacks are raised. It stays null when the procedure returns a single
        /// result set.
        /// </summary>
        private DataTable DtAllSlipVerify;
        /// <summary>
        /// One data set reused by every load; its rows are cleared before each Fill so that a
        /// reload replaces the earlier results instead of adding to them.
        /// </summary>
        private DataSet VerificationPageDs = new DataSet();
        /// <summary>
        /// Replaced on each load by an adapter built around that load's command and disposed when
        /// the load's using block ends.
        /// </summary>
        private SqlDataAdapter VerificationPageDa = new SqlDataAdapter();
        /// <summary>
        /// Built from the DBConnectionDefault app setting. Its GetDataTable(table, columns,
        /// condition) calls serve the master-table lookups, and the condition is passed as SQL text
        /// built by string concatenation.
        /// </summary>
        private DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
        /// <summary>
        /// Field values that the edit-form handler fills and GvMatchedRecord_RowUpdating reads by
        /// key. A new page instance serves each request, so RowUpdating only finds the keys if the
        /// edit form was created earlier in the same request; a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, object> values = new Dictionary<string, object>();

        public management_frm_Verification_OfflineBatchImport() {
        }

        /// <summary>
        /// Doubles every single quote so that a value can sit inside a single-quoted SQL literal
        /// built by concatenation; for example ab'c becomes ab''c. A null input is returned as
        /// null.
        /// </summary>
        private static string EscapeSql(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Binds a whole DataSet when it has at least one table. With no tables, DataSource is set
        /// to null and DataBind still runs, so the grid shows no rows instead of keeping the
        /// previous ones.
        /// </summary>
        private void BindGrid(ASPxGridView Grid, DataSet Ds) {
            if (Ds.Tables.Count > 0) {
                Grid.DataSource = Ds;
                Grid.DataBind();
                return;
            }
            Grid.DataSource = null;
            Grid.DataBind();
        }

        /// <summary>
        /// Same as the DataSet overload but tests the row count, so a table that has columns and
        /// zero rows is also bound as null, which clears the grid.
        /// </summary>
        private void BindGrid(ASPxGridView Grid, DataTable Dt) {
            if (Dt.Rows.Count > 0) {
                Grid.DataSource = Dt;
                Grid.DataBind();
                return;
            }
            Grid.DataSource = null;
            Grid.DataBind();
        }

        /// <summary>
        /// Binds the slip combo through a single list column named "SlipNumber" that shows
        /// textfield and uses valuefield as the item value. When the combo already has columns,
        /// only the first one is removed and the new one is appended at 50% width. So a combo with
        /// two existing columns ends up with the old second column followed by the new one. An
        /// empty table clears the data source.
        /// </summary>
        private void BindComboColumn(ASPxComboBox Cmb, DataTable dt, string textfield, string valuefield) {
            if (dt.Rows.Count > 0) {
                if (Cmb.Columns.Count > 0) {
                    Cmb.Columns.RemoveAt(0);
                    ListBoxColumn column = new ListBoxColumn();
                    column.Name = "SlipNumber";
                    column.Width = Unit.Percentage(50d);
                    column.FieldName = textfield;
                    Cmb.Columns.Add(column);
                    Cmb.ValueField = valuefield;
                    Cmb.DataSource = dt;
                    Cmb.DataBind();
                    return;
                }
                ListBoxColumn newColumn = new ListBoxColumn();
                newColumn.Name = "SlipNumber";
                newColumn.FieldName = textfield;
                Cmb.Columns.Add(newColumn);
                Cmb.ValueField = valuefield;
                Cmb.DataSource = dt;
                Cmb.DataBind();
                return;
            }
            Cmb.DataSource = null;
            Cmb.DataBind();
        }

        /// <summary>
        /// Clears the items and rebinds with textfield shown and valuefield as the value; an empty
        /// table leaves the combo unbound. Callers always pass the NsdlMarketType_* names, which is
        /// why the CDSL market-type queries alias their columns to those names.
        /// </summary>
        private void BindCombo(ASPxComboBox Cmb, DataTable dt, string textfield, string valuefield) {
            if (dt.Rows.Count > 0) {
                Cmb.Items.Clear();
                Cmb.DataSource = dt;
                Cmb.TextField = textfield;
                Cmb.ValueField = valuefield;
                Cmb.DataBind();
                return;
            }
            Cmb.DataSource = null;
            Cmb.DataBind();
        }

        private void Load_Matched_UnMatchedRecord_InGrids() {
            string whichRecord = string.Empty;
            if (CmbRecordChoser.SelectedIndex == 0) {
                whichRecord = "MatchedRecord";
            } else if (CmbRecordChoser.SelectedIndex == 1) {
                whichRecord = "AllRecord";
            } else if (CmbRecordChoser.SelectedIndex == 2) {
                whichRecord = "AcceptedRecord";
            } else if (CmbRecordChoser.SelectedIndex == 3) {
                whichRecord = "RejectedRecord";
            }
            if (CmbRecordChoser.SelectedIndex == 4) {
                whichRecord = "NotVerifyRecord";
            }
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"])) {
                using (SqlCommand command = new SqlCommand("Fetch_OfflineImportedData_Verification", connection)) {
                    command.CommandType = CommandType.StoredProcedure;
                    // The date editor's value is turned into text and parsed back with
                    // Convert.ToDateTime, so both steps use the current culture; a null Value
                    // throws here.
                    command.Parameters.AddWithValue("@date", Convert.ToDateTime(dtentrydate.Value.ToString()));
                    command.Parameters.AddWithValue("@WhichRecord", whichRecord);
                    // Session["dp"] must already be set. Page_Load sets it before it calls this
                    // method and before any event handler that calls it runs.
                    command.Parameters.AddWithValue("@WhichDp", Session["dp"].ToString());
                    using (VerificationPageDa = new SqlDataAdapter(command)) {
                        // Clear empties the rows of every table in the shared data set, so the
                        // Fill below does not pile rows onto the previous request's results.
                        VerificationPageDs.Clear();
                        VerificationPageDa.Fill(VerificationPageDs);
                    }
                }
            }
            // The first result set fills the grid. A second one, when present, feeds CmbSlip
            // (shown as SlipText, valued by SlipValue) and is kept in DtAllSlipVerify for the
            // verify-all command. With only one result set, both keep what they held before.
            if (VerificationPageDs.Tables.Count > 0) {
                BindGrid(GvMatchedRecord, VerificationPageDs.Tables[0]);
                if (VerificationPageDs.Tables.Count > 1) {
                    BindComboColumn(CmbSlip, VerificationPageDs.Tables[1], "SlipText", "SlipValue");
                    DtAllSlipVerify = VerificationPageDs.Tables[1];
                }
            }
        }

        /// <summary>
        /// Runs the same query with the same index-to-filter mapping as
        /// Load_Matched_UnMatchedRecord_InGrids, but into a new local DataSet that is bound to the
        /// grid as a whole. It does not touch CmbSlip or DtAllSlipVerify, so those still reflect
        /// the load Page_Load made earlier in the request.
        /// </summary>
        private void Load_SelectedRecord_InGrids() {
            string whichRecord = string.Empty;
            if (CmbRecordChoser.SelectedIndex == 0) {
                whichRecord = "MatchedRecord";
            } else if (CmbRecordChoser.SelectedIndex == 1) {
                whichRecord = "AllRecord";
            } else if (CmbRecordChoser.SelectedIndex == 2) {
                whichRecord = "AcceptedRecord";
            } else if (CmbRecordChoser.SelectedIndex == 3) {
                whichRecord = "RejectedRecord";
            }
            if (CmbRecordChoser.SelectedIndex == 4) {
                whichRecord = "NotVerifyRecord";
            }
            DataSet records = new DataSet();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"])) {
                using (SqlCommand command = new SqlCommand("Fetch_OfflineImportedData_Verification", connection)) {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@date", Convert.ToDateTime(dtentrydate.Value.ToString()));
                    command.Parameters.AddWithValue("@WhichRecord", whichRecord);
                    command.Parameters.AddWithValue("@WhichDp", Session["dp"].ToString());
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                        records.Clear();
                        adapter.Fill(records);
                    }
                }
            }
            BindGrid(GvMatchedRecord, records);
        }

        private void CreateCrystalReport() {
            string fileName = string.Empty;
            DataSet reportData = new DataSet();
            string companyField = string.Empty;
            if (this.ViewState["CompanyName"] != null) {
                companyField = this.ViewState["CompanyName"].ToString() + "[" + HttpContext.Current.Session["usersegid"].ToString() + "]";
            } else {
                companyField = string.Empty;
            }
            if (Session["dp"].ToString() == "NSDL") {
                fileName = "NSDLOfflineBatchVerificationTransaction";
            } else {
                fileName = "CDSLOfflineBatchVerificationTransaction";
            }
            ReportDocument report = new ReportDocument();
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"])) {
                using (SqlCommand command = new SqlCommand("Fetch_OfflineImportedData_Verification", connection)) {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@date", Convert.ToDateTime(dtentrydate.Value.ToString()));
                    // "ReportRecord" asks the same procedure for report rows. The report is fed
                    // from the second result set (Tables[1]), so in this mode the procedure must
                    // return at least two tables.
                    command.Parameters.AddWithValue("@WhichRecord", "ReportRecord");
                    command.Parameters.AddWithValue("@WhichDp", Session["dp"].ToString());
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command)) {
                        reportData.Clear();
                        adapter.Fill(reportData);
                    }
                }
            }
            // SetDatabaseLogon takes user, password, server and database in that order, and the
            // code picks them from the connection string by position: parts 2, 3, 0 and 1. The
            // setting must therefore list server, database, user and password as its first four
            // semicolon-separated entries. Each value is the trimmed text after the entry's first
            // '='.
            string connectionString = ConfigurationManager.AppSettings["DBConnectionDefault"];
            string[] connectionParts = connectionString.Split(';');
            // The report template path is resolved from the page's folder, one level up and then
            // into management.
            string reportPath = Server.MapPath("..\\management\\SingleCapturingTransaction.rpt");
            try {
                report.Load(reportPath);
                report.SetDataSource(reportData.Tables[1]);
                report.SetDatabaseLogon(
                    connectionParts[2].Substring(connectionParts[2].IndexOf("=") + 1).Trim(),
                    connectionParts[3].Substring(connectionParts[3].IndexOf("=") + 1).Trim(),
                    connectionParts[0].Substring(connectionParts[0].IndexOf("=") + 1).Trim(),
                    connectionParts[1].Substring(connectionParts[1].IndexOf("=") + 1).Trim(),
                    false);
                report.SetParameterValue("@feild", companyField);
                // Writes the PDF into the current response as an attachment named after fileName.
                report.ExportToHttpResponse(ExportFormatType.PortableDocFormat, Response, true, fileName);
            } finally {
                report.Close();
                report.Dispose();
            }
        }

        /// <summary>
        /// Finds the exchange or clearing code for a client id. For "NSDL" it reads the client's
        /// corresponding BP id, but only for accounts with category 3 and a non-empty BP id. It
        /// then looks up that BP in the BP list, restricted to roles 1 or 40, and returns its
        /// associated CC id. For other segments it matches the 8 characters of the BO id starting
        /// at position 9 (SQL SUBSTRING is 1-based, so characters 9 to 16) and returns the exchange
        /// id. It returns null when any lookup finds no row.
        /// </summary>
        private string Fetch_Exchange(string BenID) {
            string condition = null;
            if (Session["dp"].ToString() == "NSDL") {
                condition = "nsdlclients_benaccountid='" + EscapeSql(BenID) + "'  and len(nsdlclients_correspondingbpid)>0 and NsdlClients_BenAccountCategory=3";
                DataTable clients = oDBEngine.GetDataTable("master_nsdlclients", "nsdlclients_correspondingbpid", condition);
                // Only the first matching client row is used. A DBNull value is not C# null, so it
                // passes this test and becomes an empty BP id through ToString.
                if (clients.Rows.Count > 0 && clients.Rows[0][0] != null) {
                    condition = "(NsdlBPList_BPRole=1 or NsdlBPList_BPRole=40)  and nsdlbplist_bpid='" + EscapeSql(clients.Rows[0][0].ToString()) + "'";
                    DataTable bpList = oDBEngine.GetDataTable("master_nsdlbplist", "nsdlbplist_associatedccid", condition);
                    if (bpList.Rows.Count > 0) {
                        return bpList.Rows[0][0].ToString();
                    }
                }
            } else {
                condition = "SUBSTRING(CDSLCLIENTS_BOID,9,8)='" + EscapeSql(BenID) + "'";
                DataTable cdslClients = oDBEngine.GetDataTable("MASTER_CDSLCLIENTS", "CDSLCLIENTS_EXCHANGEID", condition);
                if (cdslClients.Rows.Count > 0) {
                    return cdslClients.Rows[0][0].ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns market types for the receiving side. On NSDL, transaction codes "31" and "32"
        /// query the CDSL market-type table after translating the three known CC ids to two-digit
        /// codes, e.g. "IN001019" becomes "11"; any other code passes through unchanged. Other NSDL
        /// codes query the NSDL table by trimmed CC id. On CDSL the same translation and CDSL table
        /// are used whatever strTran is. CDSL columns are aliased, so every result has
        /// NsdlMarketType_dpmcode and NsdlMarketType_Description.
        /// </summary>
        private DataTable Fetch_MarketType(string strTran, string ccid) {
            string exchangeId = "";
            string condition = null;
            if (Session["dp"].ToString() == "NSDL") {
                if (strTran == "31" || strTran == "32") {
                    if (ccid == "IN001002") {
                        exchangeId = "12";
                    } else if (ccid == "IN001019") {
                        exchangeId = "11";
                    } else if (ccid == "IN001027") {
                        exchangeId = "13";
                    } else {
                        exchangeId = ccid;
                    }
                    condition = "CdslMarketTypes_ExchangeID = '" + EscapeSql(exchangeId) + "'";
                    return oDBEngine.GetDataTable("Master_cdslMarketTypes", "cdslMarketTypes_typeid as NsdlMarketType_dpmcode, cdslMarketTypes_Description as NsdlMarketType_Description  ", condition);
                }
                // ccid is trimmed on this path, so a null ccid, which Fetch_Exchange can return,
                // throws NullReferenceException here.
                condition = "NsdlMarketType_CCID = '" + EscapeSql(ccid.Trim()) + "'";
                return oDBEngine.GetDataTable("Master_NsdlMarketTypes", "NsdlMarketType_dpmcode , NsdlMarketType_Description  ", condition);
            }
            if (ccid == "IN001002") {
                exchangeId = "12";
            } else if (ccid == "IN001019") {
                exchangeId = "11";
            } else if (ccid == "IN001027") {
                exchangeId = "13";
            } else {
                exchangeId = ccid;
            }
            condition = "CdslMarketTypes_ExchangeID = '" + EscapeSql(exchangeId.Trim()) + "'";
            return oDBEngine.GetDataTable("Master_cdslMarketTypes", "cdslMarketTypes_typeid as NsdlMarketType_dpmcode, cdslMarketTypes_Description as NsdlMarketType_Description  ", condition);
        }

        /// <summary>
        /// Same lookup, but the translation runs in the direction each table needs. On CDSL a long
        /// CC id becomes its two-digit code before the CDSL table is queried. On NSDL a two-digit
        /// code becomes the long CC id before the NSDL table is queried. So either form reaches the
        /// right table: on NSDL "13" becomes "IN001027", and on CDSL "IN001027" becomes "13".
        /// Unknown values pass unchanged.
        /// </summary>
        private DataTable Fetch_MarketType(string ccid) {
            string cdslExchangeId = "";
            string nsdlCcId = "";
            string condition = null;
            if (Session["dp"].ToString() == "CDSL") {
                if (ccid == "IN001002") {
                    cdslExchangeId = "12";
                } else if (ccid == "IN001019") {
                    cdslExchangeId = "11";
                } else if (ccid == "IN001027") {
                    cdslExchangeId = "13";
                } else {
                    cdslExchangeId = ccid;
                }
                condition = "CdslMarketTypes_ExchangeID = '" + EscapeSql(cdslExchangeId) + "'";
                return oDBEngine.GetDataTable("Master_cdslMarketTypes", "cdslMarketTypes_typeid as NsdlMarketType_dpmcode, cdslMarketTypes_Description as NsdlMarketType_Description  ", condition);
            }
            if (ccid == "12") {
                nsdlCcId = "IN001002";
            } else if (ccid == "11") {
                nsdlCcId = "IN001019";
            } else if (ccid == "13") {
                nsdlCcId = "IN001027";
            } else {
                nsdlCcId = ccid;
            }
            condition = "NsdlMarketType_CCID = '" + EscapeSql(nsdlCcId) + "'";
            return oDBEngine.GetDataTable("Master_NsdlMarketTypes", "NsdlMarketType_dpmcode , NsdlMarketType_Description  ", condition);
        }

        /// <summary>
        /// Appends transaction-type items chosen by segment and by whether the row has a source
        /// CC/CM id. List sizes carry meaning: both lists used when the id is present have 8 items,
        /// the NSDL list without it has 5, and the CDSL list without it has 6. The edit-form
        /// handler tests Items.Count (== 8, &gt; 6) to tell which list was used. Items are only
        /// added, never cleared, so a second call on the same combo repeats them.
        /// </summary>
        private void FillTransCombo(ASPxComboBox CMB, bool CCCMIDExistOrNot) {
            if (Session["dp"].ToString() == "NSDL") {
                if (CCCMIDExistOrNot) {
                    CMB.Items.Add(new ListEditItem("Off-Market", "2"));
                    CMB.Items.Add(new ListEditItem("Inter-Depository(Mkt.)(N)", "31"));
                    CMB.Items.Add(new ListEditItem("Inter-Depository(Mkt.)(E)", "32"));
                    CMB.Items.Add(new ListEditItem("Inter-Depository(OffMkt.)", "4"));
                    CMB.Items.Add(new ListEditItem("Inter-Settlement", "5"));
                    CMB.Items.Add(new ListEditItem("Delivery Out(R)", "61"));
                    CMB.Items.Add(new ListEditItem("Delivery Out(IR)", "62"));
                    CMB.Items.Add(new ListEditItem("CM pool to pool", "7"));
                    return;
                }
                CMB.Items.Add(new ListEditItem("Market", "1"));
                CMB.Items.Add(new ListEditItem("Off-Market", "2"));
                CMB.Items.Add(new ListEditItem("Inter-Depository(Mkt.)(N)", "31"));
                CMB.Items.Add(new ListEditItem("Inter-Depository(Mkt.)(E)", "32"));
                CMB.Items.Add(new ListEditItem("Inter-Depository(OffMkt.)", "4"));
                return;
            }
            if (CCCMIDExistOrNot) {
                CMB.Items.Add(new ListEditItem("Off-Market", "2"));
                CMB.Items.Add(new ListEditItem("Inter-Depository(Mkt.)", "3"));
                CMB.Items.Add(new ListEditItem("Inter-Depository(OffMkt.)", "4"));
                CMB.Items.Add(new ListEditItem("Inter-Settlement", "5"));
                CMB.Items.Add(new ListEditItem("Delivery Out(R)", "61"));
                CMB.Items.Add(new ListEditItem("Delivery Out(IR)", "62"));
                CMB.Items.Add(new ListEditItem("CM pool to pool(N)", "71"));
                CMB.Items.Add(new ListEditItem("CM pool to pool(E)", "72"));
                return;
            }
            CMB.Items.Add(new ListEditItem("Market(N)", "11"));
            CMB.Items.Add(new ListEditItem("Market(E)", "12"));
            CMB.Items.Add(new ListEditItem("On-Market", "13"));
            CMB.Items.Add(new ListEditItem("Off-Market", "2"));
            CMB.Items.Add(new ListEditItem("Inter-Depository(Mkt.)", "3"));
            CMB.Items.Add(new ListEditItem("Inter-Depository(OffMkt.)", "4"));
        }

        /// <summary>
        /// Returns the selected item's value as text, or an empty string when nothing is selected.
        /// </summary>
        private string ComboSelectedValue_Exist(ASPxComboBox Cmb) {
            if (Cmb.SelectedItem != null) {
                return Cmb.SelectedItem.Value.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// True only when the combo has a selected item.
        /// </summary>
        private bool ComboSelectedText_Existbool(ASPxComboBox Cmb) {
            if (Cmb.SelectedItem != null) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the text box's text; an empty text yields string.Empty.
        /// </summary>
        private string AspxTextBoxText_Exist(ASPxTextBox Txt) {
            if (Txt.Text != "") {
                return Txt.Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// True when the text is not empty; text made only of spaces counts as present.
        /// </summary>
        private bool AspxTextBoxText_Existbool(ASPxTextBox Txt) {
            if (Txt.Text != "") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same as AspxTextBoxText_Exist, for a standard TextBox.
        /// </summary>
        private string AspTextBoxText_Exist(TextBox Txt) {
            if (Txt.Text != "") {
                return Txt.Text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Same as AspxTextBoxText_Existbool, for a standard TextBox; the edit-form handler uses it
        /// to guard Substring calls.
        /// </summary>
        private bool AspTextBoxText_Existbool(TextBox Txt) {
            if (Txt.Text != "") {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Works out the segment on every request. A Segmentname session value is used as it is;
        /// otherwise userlastsegment "9" means "NSDL" and any other value means "CDSL". The result
        /// is written to Session["dp"] and to a hidden field that client script reads.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e) {
            if (HttpContext.Current.Session["Segmentname"] != null) {
                string segmentName = HttpContext.Current.Session["Segmentname"].ToString();
                dp = segmentName;
                Session["dp"] = segmentName;
                hdnDPSessionValue.Value = segmentName;
            } else {
                // In this fallback the public dp field keeps the raw userlastsegment value, while
                // Session["dp"] and the hidden field get the segment name.
                dp = HttpContext.Current.Session["userlastsegment"].ToString();
                if (dp == "9") {
                    Session["dp"] = "NSDL";
                    hdnDPSessionValue.Value = "NSDL";
                } else {
                    Session["dp"] = "CDSL";
                    hdnDPSessionValue.Value = "CDSL";
                }
            }
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "heightL", "<script>height();</script>");
            // With no userid in session, a SignOff script is registered to run on the client; the
            // rest of the handler still runs.
            if (HttpContext.Current.Session["userid"] == null) {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            }
            // First request only: the company name is looked up by LastCompany and stored in
            // ViewState for the report header; Rows[0] needs the lookup to return a row. The date
            // comes from Session["VerificationDate"] so it persists across visits, and otherwise
            // defaults to today, which is also stored.
            if (!IsPostBack) {
                DataTable company = oDBEngine.GetDataTable(" tbl_master_company  ", "cmp_Name", "cmp_internalid='" + EscapeSql(Convert.ToString(HttpContext.Current.Session["LastCompany"])) + "' ");
                this.ViewState["CompanyName"] = company.Rows[0]["cmp_Name"].ToString();
                if (Session["VerificationDate"] != null) {
                    dtentrydate.Date = Convert.ToDateTime(Session["VerificationDate"].ToString());
                } else {
                    dtentrydate.Date = DateTime.Today;
                    Session["VerificationDate"] = DateTime.Today.ToString();
                }
                Load_Matched_UnMatchedRecord_InGrids();
                return;
            }
            // Postbacks reload as well, so the grid, the slip combo and DtAllSlipVerify are filled
            // before the event and callback handlers of the request run.
            Load_Matched_UnMatchedRecord_InGrids();
        }

        /// <summary>
        /// Runs when the grid builds its edit form for the row at EditingRowVisibleIndex. It fills
        /// the transaction-type and market combos from that row, attaches client-side lookup
        /// scripts to the text boxes, enables or disables inputs by transaction type, and finally
        /// rebuilds the values dictionary that GvMatchedRecord_RowUpdating sends to the database.
        /// </summary>
        protected void GvMatchedRecord_HtmlEditFormCreated(object sender, ASPxGridViewEditFormEventArgs e) {
            string exchangeCode = "";
            string recordId = "";
            string entryUserRole = "";
            string enteredBy = "";
            DataTable marketTypes = new DataTable();
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "PageLoad", "<script>PageLoad();</script>");
            ASPxGridView grid = GvMatchedRecord;
            int rowIndex = grid.EditingRowVisibleIndex;
            // txtDpIdSource and txtDpId, found further down, both look up the "txtdpid" control,
            // so they refer to the same text box.
            TextBox txtDpIdSource = (TextBox)grid.FindEditFormTemplateControl("txtdpid");
            ASPxTextBox txtId = (ASPxTextBox)grid.FindEditFormTemplateControl("txtid");
            recordId = txtId.Text;
            ASPxTextBox txtEntryUserRole = (ASPxTextBox)grid.FindEditFormTemplateControl("txtEntryUserRole");
            entryUserRole = txtEntryUserRole.Text;
            ASPxTextBox txtEnteredby = (ASPxTextBox)grid.FindEditFormTemplateControl("txtEnteredby");
            enteredBy = txtEnteredby.Text;
            ASPxComboBox comboTranType = (ASPxComboBox)grid.FindEditFormTemplateControl("ComboTranType");
            ASPxTextBox txtSourceCCCMID = (ASPxTextBox)grid.FindEditFormTemplateControl("txtSourceCCCMID");
            // An empty source CC/CM id picks the shorter transaction list; a non-empty one picks
            // the 8-item list.
            if (txtSourceCCCMID.Text.Trim().Equals(string.Empty)) {
                FillTransCombo(comboTranType, false);
            } else {
                FillTransCombo(comboTranType, true);
            }

            // The combo shows the row's TransactionType text, and the code from
            // NsdlOffline_TransactionType is kept in ViewState for the receiving-side market
            // lookup. Building values later reads comboTranType.SelectedItem.Value, so a selection
            // must exist by then.
            string tranTypeText = grid.GetRowValues(rowIndex, "TransactionType").ToString();
            this.ViewState["strTranTypeValue"] = grid.GetRowValues(rowIndex, "NsdlOffline_TransactionType").ToString();
            comboTranType.Text = tranTypeText;

            ASPxComboBox comboMktFrom = (ASPxComboBox)grid.FindEditFormTemplateControl("ComboMktfrm");
            string marketTypeText = grid.GetRowValues(rowIndex, "MarketType").ToString();
            string clientId = grid.GetRowValues(rowIndex, "ClientID").ToString();
            // The sending-side market list comes from the client's exchange through Fetch_Exchange
            // and the one-argument Fetch_MarketType. If the combo has a selection, its value is
            // shown; otherwise the row's MarketType text is shown.
            string exchange = Fetch_Exchange(clientId);
            marketTypes = Fetch_MarketType(exchange);
            BindCombo(comboMktFrom, marketTypes, "NsdlMarketType_Description", "NsdlMarketType_dpmcode");
            comboMktFrom.Text = ComboSelectedText_Existbool(comboMktFrom) ? ComboSelectedValue_Exist(comboMktFrom) : marketTypeText;

            TextBox txtSettFrom = (TextBox)grid.FindEditFormTemplateControl("txtsettfrm");
            // These onkeyup and onblur attributes call client functions by name, and those
            // functions must exist in the page's script for the lookups to work.
            txtSettFrom.Attributes.Add("onkeyup", "CallAjaxSettlementfrm(this,'Searchsettlementfrom',event)");
            TextBox txtDpId = (TextBox)grid.FindEditFormTemplateControl("txtdpid");
            txtDpId.Attributes.Add("onkeyup", "CallAjaxdpid(this,'Searchdpid',event)");
            TextBox txtClientId = (TextBox)grid.FindEditFormTemplateControl("txtclientid");
            txtClientId.Attributes.Add("onkeyup", "CallAjaxclient(this,'Searchclientid',event)");
            TextBox txtCmBpId = (TextBox)grid.FindEditFormTemplateControl("txtcmbpid");
            txtCmBpId.Attributes.Add("onkeyup", "CallAjaxcmbpid(this,'Searchcmbpid',event)");
            txtCmBpId.Attributes.Add("onblur", "CallAjaxMarkettodata(this,'FetchMarketToData',event)");
            ASPxTextBox txtCCCMID = (ASPxTextBox)grid.FindEditFormTemplateControl("txtCCCMID");
            ASPxTextBox txtExchange = (ASPxTextBox)grid.FindEditFormTemplateControl("txtExchange");
            // exchangeCode is the leading part of txtExchange: 8 characters on NSDL, 2 on CDSL.
            // Non-empty text shorter than that makes Substring throw.
            if (Session["dp"].ToString() == "NSDL") {
                exchangeCode = AspxTextBoxText_Existbool(txtExchange) ? txtExchange.Text.Substring(0, 8) : string.Empty;
            } else {
                exchangeCode = AspxTextBoxText_Existbool(txtExchange) ? txtExchange.Text.Substring(0, 2) : string.Empty;
            }
            txtExchange.ReadOnly = true;

            ASPxComboBox comboMarketTypeTo = (ASPxComboBox)grid.FindEditFormTemplateControl("ComboMarketTypeTo");
            string otherMarketTypeText = grid.GetRowValues(rowIndex, "OtherMarketType").ToString();
            // The receiving-side list uses the two-argument lookup with the saved type code and
            // exchangeCode, so transaction codes "31" and "32" switch NSDL rows to the CDSL table.
            marketTypes = Fetch_MarketType(this.ViewState["strTranTypeValue"].ToString(), exchangeCode);
            BindCombo(comboMarketTypeTo, marketTypes, "NsdlMarketType_Description", "NsdlMarketType_dpmcode");
            comboMarketTypeTo.Text = ComboSelectedText_Existbool(comboMarketTypeTo) ? ComboSelectedValue_Exist(comboMarketTypeTo) : otherMarketTypeText.Trim();

            TextBox txtSettlementTo = (TextBox)grid.FindEditFormTemplateControl("txtSettlementto");
            txtSettlementTo.Attributes.Add("onkeyup", "CallAjaxSettlementto(this,'Searchsettlementto',event)");
            // Text made only of spaces is replaced by an empty string.
            if (txtSettlementTo.Text.Trim() == "") {
                txtSettlementTo.Text = "";
            }
            TextBox txtIsin = (TextBox)grid.FindEditFormTemplateControl("txtisin");
            txtIsin.Attributes.Add("onkeyup", "CallAjaxisin(this,'Searchslip',event)");

            ASPxDateEdit dtTran = (ASPxDateEdit)grid.FindEditFormTemplateControl("dttran");
            string tranDateText = grid.GetRowValues(rowIndex, "TransactionDate").ToString();
            // A date already in the editor is kept; otherwise the row's TransactionDate text is
            // parsed. ExecutionDate below follows the same rule.
            dtTran.Date = dtTran.Text == "" ? Convert.ToDateTime(tranDateText) : Convert.ToDateTime(dtTran.Value);
            ASPxDateEdit dtExec = (ASPxDateEdit)grid.FindEditFormTemplateControl("dtexec");
            string execDateText = grid.GetRowValues(rowIndex, "ExecutionDate").ToString();
            dtExec.Date = dtExec.Text == "" ? Convert.ToDateTime(execDateText) : Convert.ToDateTime(dtExec.Value);

            TextBox txtQty = (TextBox)grid.FindEditFormTemplateControl("txtqty");
            ASPxTextBox txtAcceptReject = (ASPxTextBox)grid.FindEditFormTemplateControl("txtAcceptReject");
            TextBox txtRejectReason = (TextBox)grid.FindEditFormTemplateControl("txtRejectReason");
            ASPxTextBox txtCHID = (ASPxTextBox)grid.FindEditFormTemplateControl("txtCHID");

            // Eight items means one of the lists for a row with a CC/CM id. Every input starts
            // enabled and the type text then disables those that do not apply. The type combo is
            // read-only in both branches, so the type cannot change in this form.
            if (comboTranType.Items.Count == 8) {
                comboTranType.ReadOnly = true;
                comboMktFrom.Enabled = true;
                txtSettFrom.Enabled = true;
                comboMarketTypeTo.Enabled = true;
                txtSettlementTo.Enabled = true;
                txtCmBpId.Enabled = true;
                txtDpId.Enabled = true;
                txtClientId.Enabled = true;
                if (tranTypeText == "Off-Market") {
                    txtCmBpId.Enabled = false;
                    txtCCCMID.ReadOnly = true;
                    comboMarketTypeTo.Enabled = false;
                    txtSettlementTo.Enabled = false;
                } else if (tranTypeText == "Inter-Depository(Mkt.)(N)" || tranTypeText == "Inter-Depository(Mkt.)(E)" || tranTypeText == "Inter-Depository(Mkt.)") {
                    txtDpId.Enabled = false;
                    txtClientId.Enabled = false;
                } else if (tranTypeText == "Inter-Depository(OffMkt.)") {
                    txtCmBpId.Enabled = false;
                    txtCCCMID.ReadOnly = true;
                    comboMarketTypeTo.Enabled = false;
                    txtSettlementTo.Enabled = false;
                } else if (tranTypeText == "Inter-Settlement") {
                    txtDpId.Enabled = false;
                    txtClientId.Enabled = false;
                    txtCmBpId.Enabled = false;
                } else if (tranTypeText == "Delivery Out(R)" || tranTypeText == "Delivery Out(IR)") {
                    comboMktFrom.Enabled = false;
                    txtSettFrom.Enabled = false;
                    txtCCCMID.Enabled = false;
                    txtDpId.Enabled = false;
                    txtClientId.Enabled = false;
                    txtCmBpId.Enabled = false;
                } else if (tranTypeText == "CM pool to pool" || tranTypeText == "CM pool to pool(N)" || tranTypeText == "CM pool to pool(E)") {
                    txtDpId.Enabled = false;
                    txtClientId.Enabled = false;
                }
            } else {
                // Shorter lists, used for rows without a CC/CM id. Market types match the first
                // test, which is a separate if, and the else-if chain below handles the other
                // types; a type that matches neither keeps every input enabled.
                comboTranType.ReadOnly = true;
                comboMktFrom.Enabled = true;
                txtSettFrom.Enabled = true;
                comboMarketTypeTo.Enabled = true;
                txtSettlementTo.Enabled = true;
                txtCmBpId.Enabled = true;
                txtDpId.Enabled = true;
                txtClientId.Enabled = true;
                if (tranTypeText == "Market(N)" || tranTypeText == "Market(E)" || tranTypeText == "On-Market" || tranTypeText == "Market") {
                    comboMktFrom.Enabled = false;
                    txtSettFrom.Enabled = false;
                    txtDpId.Enabled = false;
                    txtClientId.Enabled = false;
                }
                if (tranTypeText == "Off-Market") {
                    comboMktFrom.Enabled = false;
                    txtSettFrom.Enabled = false;
                    txtCmBpId.Enabled = false;
                    comboMarketTypeTo.Enabled = false;
                    txtSettlementTo.Enabled = false;
                } else if (tranTypeText == "Inter-Depository(Mkt.)(N)" || tranTypeText == "Inter-Depository(Mkt.)(E)") {
                    comboMktFrom.Enabled = false;
                    txtSettFrom.Enabled = false;
                    txtDpId.Enabled = false;
                    txtClientId.Enabled = false;
                } else if (tranTypeText == "Inter-Depository(OffMkt.)") {
                    comboMktFrom.Enabled = false;
                    txtSettFrom.Enabled = false;
                    txtCmBpId.Enabled = false;
                    txtCCCMID.ReadOnly = true;
                    comboMarketTypeTo.Enabled = false;
                    txtSettlementTo.Enabled = false;
                }
            }

            // values is cleared and rebuilt on every edit-form creation, so it only holds the
            // current row. ISIN keeps the text before the first '['; for example "X123[Name]"
            // gives "X123".
            values.Clear();
            values.Add("RecordID", recordId);
            values.Add("ISIN", txtIsin.Text.Split('[')[0]);
            values.Add("QTY", txtQty.Text);
            values.Add("TranDate", Convert.ToDateTime(dtTran.Value));
            values.Add("ExecDate", Convert.ToDateTime(dtExec.Value));
            values.Add("EntryProfileType", entryUserRole);
            values.Add("EntryUser", enteredBy);
            // "Accept" or an empty text gives an empty AcceptReject and RejectedUser; any other
            // text gives "R" with enteredBy as the rejecting user. RejectReason is kept only for
            // exactly "Reject". For example, "Reject" gives "R", enteredBy and the typed reason.
            values.Add("AcceptReject", txtAcceptReject.Text == "Accept" || txtAcceptReject.Text == string.Empty ? string.Empty : "R");
            values.Add("RejectedUser", txtAcceptReject.Text == "Accept" || txtAcceptReject.Text == string.Empty ? string.Empty : enteredBy);
            values.Add("RejectReason", txtAcceptReject.Text == "Reject" ? txtRejectReason.Text : string.Empty);

            // Each branch below adds the rest of the keys that RowUpdating reads. Items.Count > 6
            // again means the 8-item list, chosen when the row has a CC/CM id.
            string tranTypeValue = comboTranType.SelectedItem.Value.ToString();
            if (tranTypeValue == "1" || tranTypeValue == "11" || tranTypeValue == "12" || tranTypeValue == "13") {
                // cccmId and otherDpId both take the first 8 characters of the CM/BP text, and
                // sourceDpId the first 8 of the DP id box. A non-empty text shorter than 8
                // characters throws.
                string cccmId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty;
                string otherDpId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty;
                string sourceDpId = AspTextBoxText_Existbool(txtDpIdSource) ? txtDpIdSource.Text.Substring(0, 8) : string.Empty;
                if (comboTranType.Items.Count > 6) {
                    values.Add("MarketType", comboMktFrom.SelectedItem.ToString());
                    values.Add("SettlementFrom", txtSettFrom.Text);
                    if (Session["dp"].ToString() == "NSDL") {
                        values.Add("CMBPID", txtCmBpId.Text);
                        values.Add("CCCMID", txtCCCMID.Text);
                        // Hidden fields filled by the client lookups take priority over the typed
                        // or derived text; the same rule holds for hiddensettleto, hdnbplistcode
                        // and hdnCMID below.
                        values.Add("OtherDPID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : sourceDpId);
                        values.Add("CounterClientID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : sourceDpId);
                    } else {
                        values.Add("CMBPID", "");
                        values.Add("CCCMID", cccmId);
                        values.Add("OtherDPID", otherDpId);
                        values.Add("CounterClientID", cccmId + otherDpId);
                    }
                    // SelectedItem.Value is read directly here, so the receiving market combo must
                    // have a selection when the 8-item list is in use.
                    values.Add("OtherMarketType", comboMarketTypeTo.SelectedItem.Value.ToString());
                    values.Add("SettlementNoto", hiddensettleto.Value != "" ? hiddensettleto.Value : txtSettlementTo.Text);
                    values.Add("NSDLDPID", "");
                    values.Add("NSDLClientid", "");
                    values.Add("NSDLSettlement", "");
                    values.Add("CMID", "");
                    values.Add("ClearingHouseID", "");
                    values.Add("OtherClientID", "");
                    values.Add("OtherDepositoryID", "");
                    values.Add("OtherBenID", "");
                    return;
                }
                values.Add("MarketType", "");
                values.Add("SettlementFrom", "");
                if (Session["dp"].ToString() == "NSDL") {
                    values.Add("CMBPID", AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty);
                    values.Add("CMID", "");
                    values.Add("ClearingHouseID", "");
                    values.Add("CounterClientID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : txtDpId.Text);
                } else {
                    values.Add("CMBPID", "");
                    // For "11" and "12" the counter client id is the first 16 characters of the
                    // CM/BP text. For "13" the CM id is the text before the first '[' unless
                    // hdnCMID has a value, e.g. "AB12[Name]" gives "AB12", so typed text without
                    // '[' throws. The clearing house id comes from hdnCHID or, when that is blank,
                    // txtCHID.
                    if (tranTypeValue == "11" || tranTypeValue == "12") {
                        values.Add("CounterClientID", AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 16) : string.Empty);
                        values.Add("CMID", "");
                        values.Add("ClearingHouseID", "");
                    } else if (tranTypeValue == "13") {
                        values.Add("CounterClientID", "");
                        values.Add("CMID", hdnCMID.Value == string.Empty ? txtCmBpId.Text.Substring(0, txtCmBpId.Text.IndexOf("[")) : hdnCMID.Value.Trim());
                        values.Add("ClearingHouseID", hdnCHID.Value.Trim() == string.Empty ? txtCHID.Text : hdnCHID.Value);
                    }
                }
                // CCCMID prefers the client-picked BP list code and falls back to the code cut
                // from txtExchange.
                values.Add("CCCMID", hdnbplistcode.Value != "" ? hdnbplistcode.Value : exchangeCode);
                values.Add("OtherDPID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : txtDpId.Text);
                values.Add("OtherClientID", "");
                values.Add("OtherMarketType", ComboSelectedValue_Exist(comboMarketTypeTo));
                values.Add("SettlementNoto", hiddensettleto.Value != "" ? hiddensettleto.Value : txtSettlementTo.Text);
                values.Add("NSDLDPID", "");
                values.Add("NSDLClientid", "");
                values.Add("NSDLSettlement", "");
                values.Add("OtherDepositoryID", "");
                values.Add("OtherBenID", "");
                return;
            }
            // Off-market: the other DP id and beneficiary id are the first 8 characters of the DP
            // id and client id boxes, and the counter client id joins them. For example "12345678"
            // and "87654321" give "1234567887654321". The two list sizes differ only in whether
            // the sending market and settlement are sent.
            if (tranTypeValue == "2") {
                string otherDpId = AspTextBoxText_Existbool(txtDpId) ? txtDpId.Text.Substring(0, 8) : string.Empty;
                string otherBenId = AspTextBoxText_Existbool(txtClientId) ? txtClientId.Text.Substring(0, 8) : string.Empty;
                if (comboTranType.Items.Count > 6) {
                    values.Add("MarketType", ComboSelectedValue_Exist(comboMktFrom));
                    values.Add("SettlementFrom", txtSettFrom.Text);
                    values.Add("OtherDPID", otherDpId);
                    values.Add("OtherBenID", otherBenId);
                    values.Add("CounterClientID", otherDpId + otherBenId);
                    values.Add("CMBPID", "");
                    values.Add("CCCMID", "");
                    values.Add("OtherMarketType", "");
                    values.Add("SettlementNoto", "");
                } else {
                    values.Add("MarketType", "");
                    values.Add("SettlementFrom", "");
                    values.Add("CMBPID", "");
                    values.Add("CCCMID", "");
                    values.Add("OtherDPID", otherDpId);
                    values.Add("OtherBenID", otherBenId);
                    values.Add("CounterClientID", otherDpId + otherBenId);
                    values.Add("OtherMarketType", "");
                    values.Add("SettlementNoto", "");
                }
                values.Add("NSDLDPID", "");
                values.Add("NSDLClientid", "");
                values.Add("NSDLSettlement", "");
                values.Add("CMID", "");
                values.Add("ClearingHouseID", "");
                values.Add("OtherClientID", "");
                values.Add("OtherDepositoryID", "");
                return;
            }
            // Inter-depository: the BP code comes from the hidden field or exchangeCode and is
            // translated into the form the current segment uses. NSDL maps a two-digit code to the
            // long CC id, e.g. "11" to "IN001019", and CDSL maps the long id back to two digits;
            // unknown codes pass unchanged.
            if (tranTypeValue == "31" || tranTypeValue == "32" || tranTypeValue == "3") {
                string nsdlDpId = AspTextBoxText_Existbool(txtDpId) ? txtDpId.Text.Substring(0, 8) : string.Empty;
                string nsdlCcId = "";
                string cdslExchangeId = "";
                string bpListCode = "";
                string settlementTo = hiddensettleto.Value != "" ? hiddensettleto.Value : txtSettlementTo.Text;
                bpListCode = hdnbplistcode.Value != "" ? hdnbplistcode.Value : exchangeCode;
                if (Session["dp"].ToString() == "NSDL") {
                    if (bpListCode == "12") {
                        nsdlCcId = "IN001002";
                    } else if (bpListCode == "11") {
                        nsdlCcId = "IN001019";
                    } else if (bpListCode == "13") {
                        nsdlCcId = "IN001027";
                    } else {
                        nsdlCcId = bpListCode;
                    }
                } else if (bpListCode == "IN001002") {
                    cdslExchangeId = "12";
                } else if (bpListCode == "IN001019") {
                    cdslExchangeId = "11";
                } else if (bpListCode == "IN001027") {
                    cdslExchangeId = "13";
                } else {
                    cdslExchangeId = bpListCode;
                }
                if (comboTranType.Items.Count > 6) {
                    // The CM/BP text is split by position: the first 8 characters are the DP id
                    // and characters 9 to 16 the beneficiary id, so non-empty text needs at least
                    // 16 characters.
                    string otherDpId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty;
                    string otherBenId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(8, 8) : string.Empty;
                    string cmBpId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty;
                    values.Add("MarketType", ComboSelectedValue_Exist(comboMktFrom));
                    values.Add("SettlementFrom", txtSettFrom.Text);
                    // NSDL sends the counterparty as other DP, beneficiary and joined counter id
                    // with the receiving settlement. CDSL instead sends the DP part as CMBPID and
                    // the settlement as NSDLSettlement, leaving the counterparty keys empty.
                    if (Session["dp"].ToString() == "NSDL") {
                        values.Add("CMBPID", "");
                        values.Add("CCCMID", nsdlCcId);
                        values.Add("OtherDPID", otherDpId);
                        values.Add("OtherBenID", otherBenId);
                        values.Add("NSDLDPID", "");
                        values.Add("NSDLClientid", "");
                        values.Add("NSDLSettlement", "");
                        values.Add("SettlementNoto", settlementTo);
                        values.Add("CounterClientID", otherDpId + otherBenId);
                        values.Add("ClearingHouseID", hdnCHID.Value);
                    } else {
                        values.Add("CMBPID", cmBpId);
                        values.Add("CCCMID", cdslExchangeId);
                        values.Add("OtherDPID", "");
                        values.Add("OtherBenID", "");
                        values.Add("NSDLDPID", "");
                        values.Add("NSDLClientid", "");
                        values.Add("NSDLSettlement", settlementTo);
                        values.Add("SettlementNoto", "");
                        values.Add("CounterClientID", "");
                        values.Add("ClearingHouseID", "");
                    }
                    values.Add("OtherMarketType", ComboSelectedValue_Exist(comboMarketTypeTo));
                    // A fixed depository id literal is sent for this transaction type in both list
                    // sizes.
                    values.Add("OtherDepositoryID", "IN000026");
                    values.Add("CMID", "");
                    values.Add("OtherClientID", "");
                    return;
                }
                string counterDpId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty;
                string counterBenId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(8, 8) : string.Empty;
                values.Add("MarketType", "");
                values.Add("SettlementFrom", "");
                if (Session["dp"].ToString() == "NSDL") {
                    values.Add("CCCMID", nsdlCcId);
                    values.Add("OtherDPID", counterDpId);
                    values.Add("CMBPID", "");
                    values.Add("OtherBenID", counterBenId);
                    values.Add("NSDLDPID", "");
                    values.Add("NSDLClientid", "");
                    values.Add("SettlementNoto", settlementTo);
                    values.Add("CounterClientID", counterDpId + counterBenId);
                    values.Add("ClearingHouseID", hdnCHID.Value);
                    values.Add("NSDLSettlement", "");
                } else {
                    values.Add("CCCMID", cdslExchangeId);
                    values.Add("OtherDPID", "");
                    values.Add("CMBPID", counterDpId);
                    values.Add("OtherBenID", "");
                    // On CDSL with the shorter list, NSDLDPID prefers the client-picked id in
                    // hdnotherddpid over the first 8 characters of the DP id box.
                    values.Add("NSDLDPID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : nsdlDpId);
                    values.Add("NSDLClientid", "");
                    values.Add("NSDLSettlement", settlementTo);
                    values.Add("CounterClientID", "");
                    values.Add("ClearingHouseID", "");
                    values.Add("SettlementNoto", "");
                }
                values.Add("OtherMarketType", ComboSelectedValue_Exist(comboMarketTypeTo));
                values.Add("OtherDepositoryID", "IN000026");
                values.Add("CMID", "");
                values.Add("OtherClientID", "");
                return;
            }
            // Inter-depository off-market: the DP part comes from the "txtdpid" box and the client
            // part from the client id box, 8 characters each. NSDL stores them as other DP,
            // beneficiary and joined counter id, while CDSL stores them in NSDLDPID and
            // NSDLClientid. Only the 8-item list also sends the fixed other-depository id.
            if (tranTypeValue == "4") {
                string dpIdPart = AspTextBoxText_Existbool(txtDpIdSource) ? txtDpIdSource.Text.Substring(0, 8) : string.Empty;
                string clientIdPart = AspTextBoxText_Existbool(txtClientId) ? txtClientId.Text.Substring(0, 8) : string.Empty;
                if (comboTranType.Items.Count > 6) {
                    values.Add("MarketType", ComboSelectedValue_Exist(comboMktFrom));
                    values.Add("SettlementFrom", AspTextBoxText_Exist(txtSettFrom));
                    values.Add("CMBPID", "");
                    values.Add("CCCMID", "");
                    if (Session["dp"].ToString() == "NSDL") {
                        values.Add("OtherDPID", dpIdPart);
                        values.Add("OtherBenID", clientIdPart);
                        values.Add("CounterClientID", dpIdPart + clientIdPart);
                        values.Add("NSDLDPID", "");
                        values.Add("NSDLClientid", "");
                    } else {
                        values.Add("OtherDPID", "");
                        values.Add("OtherBenID", "");
                        values.Add("NSDLDPID", dpIdPart);
                        values.Add("NSDLClientid", clientIdPart);
                        values.Add("CounterClientID", "");
                    }
                    values.Add("OtherMarketType", "");
                    values.Add("SettlementNoto", "");
                    values.Add("OtherDepositoryID", "IN000026");
                    values.Add("NSDLSettlement", "");
                    values.Add("ClearingHouseID", "");
                    values.Add("CMID", "");
                    values.Add("OtherClientID", "");
                    return;
                }
                values.Add("MarketType", "");
                values.Add("SettlementFrom", "");
                values.Add("CMBPID", "");
                values.Add("CCCMID", "");
                if (Session["dp"].ToString() == "NSDL") {
                    values.Add("OtherDPID", dpIdPart);
                    values.Add("OtherBenID", clientIdPart);
                    values.Add("CounterClientID", dpIdPart + clientIdPart);
                    values.Add("NSDLDPID", "");
                    values.Add("NSDLClientid", "");
                } else {
                    values.Add("OtherDPID", "");
                    values.Add("OtherBenID", "");
                    values.Add("NSDLDPID", dpIdPart);
                    values.Add("NSDLClientid", clientIdPart);
                    values.Add("CounterClientID", "");
                }
                values.Add("OtherMarketType", "");
                values.Add("SettlementNoto", "");
                values.Add("OtherDepositoryID", "");
                values.Add("NSDLSettlement", "");
                values.Add("CMID", "");
                values.Add("OtherClientID", "");
                values.Add("ClearingHouseID", "");
                return;
            }
            // Inter-settlement sends the CC/CM id text and the receiving market and settlement;
            // these keys are added only when the 8-item list is in use.
            if (tranTypeValue == "5") {
                if (comboTranType.Items.Count > 6) {
                    values.Add("MarketType", ComboSelectedValue_Exist(comboMktFrom));
                    values.Add("SettlementFrom", AspTextBoxText_Exist(txtSettFrom));
                    values.Add("CMBPID", "");
                    values.Add("CCCMID", AspxTextBoxText_Exist(txtCCCMID));
                    values.Add("OtherDPID", "");
                    values.Add("OtherBenID", "");
                    values.Add("OtherMarketType", ComboSelectedValue_Exist(comboMarketTypeTo));
                    values.Add("SettlementNoto", AspTextBoxText_Exist(txtSettlementTo));
                    values.Add("OtherDepositoryID", "");
                    values.Add("NSDLSettlement", "");
                    values.Add("CounterClientID", "");
                    values.Add("NSDLDPID", "");
                    values.Add("NSDLClientid", "");
                    values.Add("CMID", "");
                    values.Add("OtherClientID", "");
                    values.Add("ClearingHouseID", "");
                    return;
                }
            } else if (tranTypeValue == "61" || tranTypeValue == "62") {
                if (comboTranType.Items.Count > 6) {
                    values.Add("MarketType", "");
                    values.Add("SettlementFrom", "");
                    values.Add("CMBPID", "");
                    values.Add("CCCMID", AspxTextBoxText_Exist(txtCCCMID));
                    values.Add("OtherDPID", "");
                    values.Add("OtherBenID", "");
                    values.Add("OtherMarketType", ComboSelectedValue_Exist(comboMarketTypeTo));
                    values.Add("SettlementNoto", AspTextBoxText_Exist(txtSettlementTo));
                    values.Add("OtherDepositoryID", "");
                    values.Add("NSDLDPID", "");
                    values.Add("NSDLClientid", "");
                    values.Add("NSDLSettlement", "");
                    values.Add("CounterClientID", "");
                    values.Add("CMID", "");
                    values.Add("OtherClientID", "");
                    values.Add("ClearingHouseID", "");
                    return;
                }
            } else if (comboTranType.Items.Count > 6) {
                string cmBpId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(0, 8) : string.Empty;
                string cmBenId = AspTextBoxText_Existbool(txtCmBpId) ? txtCmBpId.Text.Substring(8, 8) : string.Empty;
                string sourceDpId = AspTextBoxText_Existbool(txtDpIdSource) ? txtDpIdSource.Text.Substring(0, 8) : string.Empty;
                values.Add("MarketType", ComboSelectedValue_Exist(comboMktFrom));
                values.Add("SettlementFrom", AspTextBoxText_Exist(txtSettFrom));
                if (Session["dp"].ToString() == "NSDL") {
                    values.Add("CMBPID", cmBpId);
                    values.Add("OtherDPID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : sourceDpId);
                    values.Add("OtherBenID", "");
                    values.Add("CounterClientID", hdnotherddpid.Value != "" ? hdnotherddpid.Value : sourceDpId);
                    values.Add("CMID", "");
                    values.Add("ClearingHouseID", "");
                } else {
                    values.Add("CMBPID", "");
                    values.Add("OtherDPID", cmBpId);
                    values.Add("OtherBenID", cmBenId);
                    values.Add("CounterClientID", cmBpId + cmBenId);
                    values.Add("CMID", "");
                    values.Add("ClearingHouseID", hdnCHID.Value);
                }
                values.Add("CCCMID", hdnbplistcode.Value != "" ? hdnbplistcode.Value : exchangeCode);
                values.Add("OtherMarketType", ComboSelectedValue_Exist(comboMarketTypeTo));
                values.Add("SettlementNoto", hiddensettleto.Value != "" ? hiddensettleto.Value : AspTextBoxText_Exist(txtSettlementTo));
                values.Add("OtherDepositoryID", "");
                values.Add("NSDLDPID", "");
                values.Add("NSDLClientid", "");
                values.Add("NSDLSettlement", "");
                values.Add("OtherClientID", "");
            }
        }

        /// <summary>
        /// Client callback with a parameter like "IN001002~KeyVal". Only the "KeyVal" command
        /// rebinds the receiving market combo, and the code before '~' goes through the
        /// one-argument lookup, so on CDSL this example queries code "12". A parameter without '~'
        /// throws IndexOutOfRangeException.
        /// </summary>
        protected void ComboMarketTypeTo_Callback(object source, CallbackEventArgsBase e) {
            ASPxGridView grid = GvMatchedRecord;
            ASPxComboBox comboMarketTypeTo = (ASPxComboBox)grid.FindEditFormTemplateControl("ComboMarketTypeTo");
            string[] parameters = e.Parameter.ToString().Split('~');
            if (parameters[1] == "KeyVal") {
                DataTable marketTypes = Fetch_MarketType(parameters[0]);
                BindCombo(comboMarketTypeTo, marketTypes, "NsdlMarketType_Description", "NsdlMarketType_dpmcode");
            }
        }

        protected void GvMatchedRecord_RowUpdating(object sender, ASPxDataUpdatingEventArgs e) {
            int affectedRows;
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"])) {
                using (SqlCommand command = new SqlCommand("Update_DeliveryInstruction_Verification", connection)) {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@DP", Session["dp"].ToString());
                    command.Parameters.AddWithValue("@RecordID", values["RecordID"].ToString());
                    command.Parameters.AddWithValue("@MarketFromValue", values["MarketType"].ToString());
                    command.Parameters.AddWithValue("@SettlementFrom", values["SettlementFrom"].ToString());
                    command.Parameters.AddWithValue("@CMBPID", values["CMBPID"].ToString());
                    command.Parameters.AddWithValue("@Exchange", values["CCCMID"].ToString());
                    command.Parameters.AddWithValue("@OtherDPID", values["OtherDPID"].ToString());
                    command.Parameters.AddWithValue("@OtherClientID", values["OtherClientID"].ToString());
                    command.Parameters.AddWithValue("@MarketToValue", values["OtherMarketType"].ToString());
                    command.Parameters.AddWithValue("@SettlementTo", values["SettlementNoto"].ToString());
                    command.Parameters.AddWithValue("@ISIN", values["ISIN"].ToString());
                    command.Parameters.AddWithValue("@QTY", values["QTY"].ToString());
                    // Dates are turned into text and parsed again, so both steps use the current
                    // culture.
                    command.Parameters.AddWithValue("@TransactionDate", Convert.ToDateTime(values["TranDate"].ToString()));
                    command.Parameters.AddWithValue("@ExecutionDate", Convert.ToDateTime(values["ExecDate"].ToString()));
                    command.Parameters.AddWithValue("@CounterClientId", values["CounterClientID"].ToString());
                    command.Parameters.AddWithValue("@NSDLDPID", values["NSDLDPID"].ToString());
                    command.Parameters.AddWithValue("@NSDLClientid", values["NSDLClientid"].ToString());
                    command.Parameters.AddWithValue("@NSDLSettlement", values["NSDLSettlement"].ToString());
                    command.Parameters.AddWithValue("@EntryProfileType", values["EntryProfileType"].ToString());
                    command.Parameters.AddWithValue("@EntryUser", values["EntryUser"].ToString());
                    command.Parameters.AddWithValue("@CMID", values["CMID"].ToString());
                    command.Parameters.AddWithValue("@ClearingHouseID", values["ClearingHouseID"].ToString());
                    // An empty or "Accept" value is sent as SQL NULL; otherwise the text is sent
                    // as varchar.
                    command.Parameters.Add("@AcceptReject", SqlDbType.VarChar).Value = values["AcceptReject"].ToString() == string.Empty || values["AcceptReject"].ToString() == "Accept" ? SqlString.Null : new SqlString(values["AcceptReject"].ToString());
                    // RejectedUser is sent as int, so a non-empty value, taken from txtEnteredby,
                    // must be integer text, or Convert.ToInt32 throws FormatException. For
                    // example, "17" is sent as 17, and an empty value is sent as NULL.
                    command.Parameters.Add("@RejectedUser", SqlDbType.Int).Value = values["RejectedUser"].ToString() == string.Empty || values["RejectedUser"].ToString() == "Accept" ? SqlInt32.Null : new SqlInt32(Convert.ToInt32(values["RejectedUser"].ToString()));
                    command.Parameters.Add("@RejectedReason", SqlDbType.VarChar).Value = values["RejectReason"].ToString() == string.Empty ? SqlString.Null : new SqlString(values["RejectReason"].ToString());
                    connection.Open();
                    affectedRows = command.ExecuteNonQuery();
                    connection.Close();
                }
            }
            // Only when the procedure reports changed rows: the grid's own update is cancelled
            // through e.Cancel, the edit form closes, and the client function OnEditUpdate runs.
            // With zero rows none of these steps happen.
            if (affectedRows > 0) {
                e.Cancel = true;
                GvMatchedRecord.CancelEdit();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "OnEditUpdate()", true);
            }
        }

        protected void CheckBoxListExCtrl1_SelectedIndexChanged(object sender, EventArgs e) {
        }

        /// <summary>
        /// Expects parameters like "prefix|A+B+C+D,E+F+G+H~SlipNumber". The part after '|' is split
        /// on commas, and the command is the text after '~' in the last item, here "SlipNumber". A
        /// parameter without '|' or '~' throws IndexOutOfRangeException.
        /// </summary>
        protected void GvMatchedRecord_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e) {
            string[] parameters = e.Parameters.Split('|');
            string[] items = parameters[1].Split(',');
            string slipList = string.Empty;
            if (items.Length > 0) {
                string command = items[items.Length - 1].Split('~')[1];
                if (command == "SlipNumber") {
                    // The slip list is everything before the first '~'. In the example it is
                    // "A+B+C+D,E+F+G+H", which splits into two slips.
                    slipList = parameters[1].Split('~')[0];
                    string slipText = slipList.Split('~')[0];
                    string[] slips = slipText.Split(',');
                    DataSet slipData = new DataSet();
                    // GetXml writes the table name and column names as element names, so the
                    // procedure must read "Update_NsdlOffline" rows with SlipNumber, SlipType,
                    // BenID and DPID elements.
                    slipData.Tables.Add("Update_NsdlOffline");
                    slipData.Tables[0].Columns.Add("SlipNumber", typeof(string));
                    slipData.Tables[0].Columns.Add("SlipType", typeof(string));
                    slipData.Tables[0].Columns.Add("BenID", typeof(string));
                    slipData.Tables[0].Columns.Add("DPID", typeof(string));
                    foreach (string slip in slips) {
                        string[] slipParts = slip.Split('+');
                        // Each slip must have at least four '+' separated parts, in the order slip
                        // number, type, beneficiary id and DP id. A shorter slip throws before the
                        // try block, so the generic alert is not shown for it.
                        slipData.Tables[0].Rows.Add(new object[] { slipParts[0], slipParts[1], slipParts[2], slipParts[3] });
                    }
                    try {
                        using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"])) {
                            using (SqlCommand sqlCommand = new SqlCommand("Verify_OfflineImport_Verification ", connection)) {
                                sqlCommand.CommandType = CommandType.StoredProcedure;
                                sqlCommand.Parameters.AddWithValue("@doc", slipData.GetXml());
                                sqlCommand.Parameters.AddWithValue("@WhichDP", Session["dp"].ToString());
                                sqlCommand.Parameters.AddWithValue("@VerifierUserID", Session["userid"].ToString());
                                connection.Open();
                                int affectedRows = sqlCommand.ExecuteNonQuery();
                                // On success the verified state is shown by reloading the grid and
                                // slip list, and Session["strSlipValue"] is cleared. Zero affected
                                // rows gives a failure alert, and any exception inside the try
                                // gives a generic one.
                                if (affectedRows > 0) {
                                    ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Successfully Verified.')", true);
                                    Session["strSlipValue"] = null;
                                    Load_Matched_UnMatchedRecord_InGrids();
                                } else {
                                    ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Some Problem to Verify Record.')", true);
                                }
                                connection.Close();
                            }
                        }
                    } catch {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Some Problem Occurred Please Try Again.')", true);
                    }
                }
                // Verify-all ignores the slip text in the parameter. It builds the same XML shape
                // from the third column of every DtAllSlipVerify row, split on '+', and calls a
                // different procedure. DtAllSlipVerify must hold the slip table loaded by
                // Page_Load in the same request.
                if (command == "VerifyAllRecord") {
                    DataSet allSlips = new DataSet();
                    allSlips.Tables.Add("Update_NsdlOffline");
                    allSlips.Tables[0].Columns.Add("SlipNumber", typeof(string));
                    allSlips.Tables[0].Columns.Add("SlipType", typeof(string));
                    allSlips.Tables[0].Columns.Add("BenID", typeof(string));
                    allSlips.Tables[0].Columns.Add("DPID", typeof(string));
                    foreach (DataRow row in DtAllSlipVerify.Rows) {
                        string[] slipParts = row[2].ToString().Split('+');
                        allSlips.Tables[0].Rows.Add(new object[] { slipParts[0], slipParts[1], slipParts[2], slipParts[3] });
                    }
                    try {
                        using (SqlConnection connection = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"])) {
                            using (SqlCommand sqlCommand = new SqlCommand("Verify_DeliveryInstruction_Verification ", connection)) {
                                sqlCommand.CommandType = CommandType.StoredProcedure;
                                sqlCommand.Parameters.AddWithValue("@doc", allSlips.GetXml());
                                sqlCommand.Parameters.AddWithValue("@WhichDP", Session["dp"].ToString());
                                sqlCommand.Parameters.AddWithValue("@VerifierUserID", Session["userid"].ToString());
                                connection.Open();
                                int affectedRows = sqlCommand.ExecuteNonQuery();
                                if (affectedRows > 0) {
                                    ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Successfully Verified.')", true);
                                    Session["strSlipValue"] = null;
                                    Load_Matched_UnMatchedRecord_InGrids();
                                } else {
                                    ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Some Problem to Verify Record.')", true);
                                }
                                connection.Close();
                            }
                        }
                    } catch {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "msg", "alert('Some Problem Occurred Please Try Again.')", true);
                    }
                }
            }
        }

        /// <summary>
        /// Colours data rows by state: "Reject" is red; "Accept" without a verify time is black;
        /// any row with a verify time and not rejected is green; anything else keeps the default
        /// colour. Cell 1 is then overridden: red with a "High Value Slip" tooltip when IsHighValue
        /// is "True", the text form of a boolean true, and black otherwise.
        /// </summary>
        protected void GvMatchedRecord_HtmlRowCreated(object sender, ASPxGridViewTableRowEventArgs e) {
            if (e.RowType != GridViewRowType.Data) {
                return;
            }
            int visibleIndex = e.VisibleIndex;
            string acceptReject = GvMatchedRecord.GetRowValues(visibleIndex, "AcceptReject").ToString();
            string verifyDateTime = GvMatchedRecord.GetRowValues(visibleIndex, "VerifyDateTime").ToString();
            string isHighValue = GvMatchedRecord.GetRowValues(visibleIndex, "IsHighValue").ToString();
            for (int i = 0; i < e.Row.Cells.Count; i++) {
                if (acceptReject == "Reject") {
                    e.Row.Cells[i].Style.Add("color", "Red");
                } else if (acceptReject == "Accept" && verifyDateTime.Trim() == string.Empty) {
                    e.Row.Cells[i].Style.Add("color", "Black");
                } else if (verifyDateTime.Trim() != string.Empty) {
                    e.Row.Cells[i].Style.Add("color", "Green");
                }
            }
            if (isHighValue == "True") {
                e.Row.Cells[1].Style.Add("color", "Red");
                e.Row.Cells[1].ToolTip = "High Value Slip";
                return;
            }
            e.Row.Cells[1].Style.Add("color", "Black");
            e.Row.Cells[1].ToolTip = "Normal Slip";
        }

        protected void dtentrydate_ValueChanged(object sender, EventArgs e) {
            // The date is stored in the session as text, so Page_Load restores it on later first
            // visits, and the grid is reloaded for it.
            Session["VerificationDate"] = dtentrydate.Value.ToString();
            Load_Matched_UnMatchedRecord_InGrids();
        }

        protected void CmbRecordChoser_SelectedIndexChanged(object sender, EventArgs e) {
            // Only the grid is requeried for the newly chosen filter; the slip list keeps the data
            // from this request's Page_Load reload.
            Load_SelectedRecord_InGrids();
        }

        protected void Button1_Click(object sender, EventArgs e) {
            // hdnExportValue is set on the client; only "P", which produces the PDF report, is
            // handled, and other values do nothing.
            if (hdnExportValue.Value == "P") {
                CreateCrystalReport();
            }
        }

        protected void btnshow1_Click(object sender, EventArgs e) {
            Session["VerificationDate"] = dtentrydate.Value.ToString();
            // The filter is reset to index 0, MatchedRecord, before the reload, so Show always
            // starts from the matched view for the stored date.
            CmbRecordChoser.SelectedIndex = 0;
            Load_Matched_UnMatchedRecord_InGrids();
        }

        protected void GvMatchedRecord_CancelRowEditing(object sender, ASPxStartRowEditingEventArgs e) {
            // Cancelling an edit reloads the grid and slip list, so the values typed in the form
            // are not kept.
            Load_Matched_UnMatchedRecord_InGrids();
        }

        protected void GvMatchedRecord_RowUpdated(object sender, ASPxDataUpdatedEventArgs e) {
        }
    }
}

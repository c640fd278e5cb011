/*
 * Shows and saves, per shop, which KDS each table zone is routed from and to. Page_Load opens the
 * shared MySQL connection and fills the shop filter. On first load it calls btnClick, which loads
 * shops, zones, KDS computers and existing mappings and passes them to createKDSTableZoneTable.
 * That method shows or hides the save buttons and places the HTML from genKDSTableZoneTable into
 * showReport. Each zone row carries a hidden hdRowID input and two selects, and saveData reads
 * those posted fields back by position to rewrite kds_kdsidbytablezone.
 */
using System;
using System.Data;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using POSMySQL.POSControl;
using BackOfficeClass.Configuration;
using ClsService;
using ClsUtils;

public partial class Preferences_settingKDSTableZone : System.Web.UI.Page
{
    /// <summary>
    /// Page_Load replaces this with the connection from db.EstablishConnection. Every query helper
    /// and saveData use this one instance, and Page_Unload closes it at the end of each request.
    /// </summary>
    MySqlConnection conn = new MySqlConnection();
    POSMySQL.POSControl.CDBUtil db = new POSMySQL.POSControl.CDBUtil();
    PropertyService property = new PropertyService();
    ClsUtils.Utils util = new Utils();
    CCategory getInfo = new CCategory();
    /// <summary>
    /// Built by saveData and registered as a client script block; it holds both the alert text and
    /// the redirect back to page 1.
    /// </summary>
    public string script = "";
    /// <summary>
    /// Set on each load from the HeadOrBranch column of the first property row.
    /// </summary>
    public string headOrBranch = "";
    public string columnHeaderColor = "#507093";
    public string summaryColor = "#EBEBEB";

    protected void Page_Load(object sender, EventArgs e)
    {
        // Cleared at the start of every request so an error from an earlier postback does not stay
        // on screen.
        lbError.Text = "";
        if (Session["LangID"] == null)
        {
            // Language 2 is the default; the lang == 2 branches elsewhere pick the Thai text.
            Session["LangID"] = 2;
        }
        
        try
        {
            
            string sqls = "SELECT * FROM property";
            int page = 1;

            int langId = Convert.ToInt32(Session["LangID"]);
            setTheme(langId);
            // Hidden on every request; createKDSTableZoneTable shows them again only when the
            // rendered zones table is not empty.
            btnSave1.Visible = false;
            btnSave2.Visible = false;

            conn = db.EstablishConnection();
            DataTable props = db.List(sqls, conn);
            // Rows[0] throws when the property table is empty, and the catch below then shows that
            // message in lbError.
            headOrBranch = props.Rows[0]["HeadOrBranch"].ToString();

            // On postbacks the table is not rebuilt here; the shop dropdown handler or saveData
            // decide what is rendered.
            if (!IsPostBack)
            {
                createDDListShop("-1");

                // The page value comes from the pager links. Convert.ToInt32 throws on non-numeric
                // text, which ends in the catch.
                if (Request.QueryString.Get("page") != null)
                {
                    page = Convert.ToInt32(Request.QueryString.Get("page"));
                }


                // "-1" means all shops, the same value as the "-- All Shop --" dropdown item.
                btnClick("-1",page,false);
            }
        }
        catch (Exception ex)
        {
            // The message and stack trace are written to the page instead of failing the request.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    protected void setTheme(int lang)
    {
        if (lang == 2)
        {
            Label1.Text = "KDS Setting Table Zone";
        }
        else
        {
            Label1.Text = "KDS Setting Table Zone";
        }
    }

    /// <summary>
    /// Fills the shop dropdown with "code : name" items whose values are ProductLevelID. Each shop
    /// is inserted at index i. The "-- All Shop --" item is then inserted at index 0, which shifts
    /// every shop down one place so the shops follow it.
    /// </summary>
    protected void createDDListShop(string shopId)
    {
        DataTable rsShop = getProductLevelData(shopId);

        for (int i = 0; i < rsShop.Rows.Count; i++) 
        {
            ddListShop.Items.Insert(i, rsShop.Rows[i]["ProductLevelCode"].ToString() + " : " + rsShop.Rows[i]["ProductLevelName"].ToString());
            ddListShop.Items[i].Value = (rsShop.Rows[i]["ProductLevelID"].ToString());
        }

        ddListShop.Items.Insert(0, "-- All Shop --");
        ddListShop.Items[0].Value = "-1";
    }


    /// <summary>
    /// Renders one shop filter into the page. Zones are limited to shopId ("-1" for all). KDS
    /// computers and zone mappings are loaded unfiltered and narrowed per shop and zone in
    /// genKDSTableZoneTable. The shopName and export flag passed on are fixed at "" and false, so
    /// this path renders into showReport rather than exporting.
    /// </summary>
    protected void btnClick(string shopId,int page,bool isExport)
    {
        showReport.InnerHtml = "";
        
        int lang = Convert.ToInt32(Session["LangID"]);
        DataTable rs = new DataTable();
        DataTable rsShop = new DataTable();
        DataTable rsZone = new DataTable();
        DataTable rsKDS = new DataTable();
        string shopName = "";

        rsShop = getProductLevelData(shopId);
        rsZone = getTableZoneData(shopId);
        rsKDS = getKDSData();
        rs = getKDSByTableZoneData("-1");

        createKDSTableZoneTable(rsShop, rsZone,rsKDS,rs, lang,page, shopName, false);
    }

   
    protected void btnSave1_Click(object sender, EventArgs e)
    {
        saveData();
    }

    protected void btnSave2_Click(object sender, EventArgs e)
    {
        saveData();
    }
   
    /// <summary>
    /// Changing the shop resets to page 1, because the zone count, and with it the page count,
    /// depends on the filter.
    /// </summary>
    protected void ddListShop_SelectedIndexChanged(object sender, EventArgs e)
    {
        btnClick(ddListShop.SelectedValue, 1, false);
    }

    /// <summary>
    /// Shows the save buttons only when zones exist and builds the HTML. The result is then either
    /// sent as a timestamped .xls download through util.exportToExcel or written into showReport.
    /// </summary>
    protected void createKDSTableZoneTable(DataTable rsShop, DataTable rsZone, DataTable rsKDS, DataTable rs, int lang, int page, string shopName, bool isExport)
    {
        StringBuilder html = new StringBuilder();
        string fileName = "KDS_Table_Zone_" + DateTime.Now.ToString("ddMMyyyyHHmmss") + ".xls";

        if (rsZone.Rows.Count > 0)
        {
            btnSave1.Visible = true;
            btnSave2.Visible = true;
        }
        else
        {
            btnSave1.Visible = false;
            btnSave2.Visible = false;
        }

        html = genKDSTableZoneTable(rsShop, rsZone, rsKDS, rs, lang, page, shopName, isExport);

        if (isExport)
        {
            util.exportToExcel(html.ToString(), fileName);
        }
        else
        {
            showReport.InnerHtml = html.ToString();
        }
    }

    /// <summary>
    /// Rewrites the zone-to-KDS mapping for every zone rendered on the current page in one batch.
    /// Posted fields that share a name arrive comma-joined in form order. As a result, entry i of
    /// arrRowID, arrFromKDS and arrToKDS all belong to the i-th zone row.
    /// </summary>
    protected void saveData()
    {
        try
        {

            StringBuilder sql = new StringBuilder();
            string strSql = "";
            string hdRowID = "";
            string FromKDS = "";
            string ToKDS = "";
            string[] arrSubRowId = null;
            string[] arrRowID = null;
            string[] arrFromKDS = null;
            string[] arrToKDS = null;
            

            int lang = Convert.ToInt32(Session["LangID"]);
            int j = 0;

            // If the field is absent, ToString on null throws, and the catch below reports it.
            hdRowID = Request.Form["hdRowID"].ToString();

            if (Request.Form["ddListFromKDS"] != null)
            {
                FromKDS = Request.Form["ddListFromKDS"].ToString();
            }

            if (Request.Form["ddListToKDS"] != null)
            {
                ToKDS = Request.Form["ddListToKDS"].ToString();
            }

            // Each hdRowID entry has the form "ShopID_ZoneID", e.g. "3_10"; index 1 of the '_'
            // split is the zone id.
            arrRowID = hdRowID.Split(',');
            arrFromKDS = FromKDS.Split(',');
            arrToKDS = ToKDS.Split(',');

            strSql = "";
            // Builds the comma-separated zone id list. Convert.ToInt32 keeps anything but an
            // integer out of the SQL text by throwing into the catch instead.
            for (int i = 0; i < arrRowID.Length; i++) {
                arrSubRowId = arrRowID[i].Split('_');

                if (i != 0)
                {
                    strSql = strSql + ",";
                }

                strSql = strSql + Convert.ToInt32(arrSubRowId[1]);
            }

            if (strSql != "")
            {
                // All zones on the page are cleared first, so deselected zones lose their old
                // mapping and reselected ones are not duplicated.
                sql.Append("\r\n DELETE FROM kds_kdsidbytablezone WHERE 1=1 AND ZoneID IN(" + strSql + ");");
            }

            j = 0;
            // Example: hdRowID "3_10,3_11", From "5,-99" and To "6,7" give DELETE ... IN(10,11)
            // and then INSERT ... VALUES(10,5,6). Zone 11 is skipped because its From select is
            // still on the -99 placeholder, so it ends with no mapping.
            for (int i = 0; i < arrRowID.Length; i++)
            {
                arrSubRowId = arrRowID[i].Split('_');

                // A row is inserted only when both selects hold a real KDS. Choosing just one side
                // removes the zone's mapping.
                if (arrSubRowId.Length == 2 && arrFromKDS[i] != "-99" && arrToKDS[i] != "-99")
                {
                    // j records whether the INSERT header has been written, so the first tuple
                    // follows VALUES and later tuples are comma-prefixed.
                    if (j == 0)
                    {
                        sql.Append("\r\n INSERT INTO kds_kdsidbytablezone(ZoneID,FromKDSID,ToKDSID) VALUES");
                        j = j + 1;
                    }
                    else
                    {
                        sql.Append("\r\n ,");
                    }

                    sql.Append("(" + Convert.ToInt32(arrSubRowId[1]) + "," + Convert.ToInt32(arrFromKDS[i]) + "," + Convert.ToInt32(arrToKDS[i]) + ")");
                }
            }

            
          


            // The DELETE runs even when every zone was left unselected, so clearing all zones on
            // the page removes their saved rows.
            if (sql.ToString() != "")
            {
                // The DELETE and INSERT are sent together as a single command string through
                // db.sqlExecute.
                db.sqlExecute(sql.ToString(), conn);
                if (lang == 2)
                {
                    // Language 2 gets the Thai success text. In both languages the browser alerts
                    // and reloads page 1, which reads the saved mappings back.
                    script = string.Format("alert('{0}');window.location.href='settingKDSTableZone.aspx?page=1';", "แก้ไขข้อมูลสำเร็จ");
                }
                else
                {
                    script = string.Format("alert('{0}');window.location.href='settingKDSTableZone.aspx?page=1';", "Update Success.");
                }
            }
            else
            {
                if (lang == 2)
                {
                    script = string.Format("alert('{0}');window.location.href='settingKDSTableZone.aspx?page=1';", "กรุณาตั้งค่า KDS");
                }
                else
                {
                    script = string.Format("alert('{0}');window.location.href='settingKDSTableZone.aspx?page=1';", "Please Set KDS Data!!!");
                }
            }

            // The true argument makes ASP.NET wrap the script text in script tags.
            this.Page.ClientScript.RegisterClientScriptBlock(this.Page.GetType(), "Alert", script, true);

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    /// <summary>
    /// Builds the table HTML. It writes a header row, then for each shop a banner row followed by
    /// one row per zone with two KDS selects. Zones are paged at 150 per page, and a pager row is
    /// added when there are more than 150 zones.
    /// </summary>
    protected StringBuilder genKDSTableZoneTable(DataTable rsShop, DataTable rsZone, DataTable rsKDS , DataTable rs, int lang, int page, string shopName, bool isExport)
    {
        StringBuilder html = new StringBuilder();
        string noData = "No data.";
        string filter = "";
        string selected = "";
        int numLimit = 150;
        int numPage = 0;
        int start = 0;
        int end = 0;
        // idx and limit bound the zone window for the page. Page 2 gives idx 150 and limit 300, so
        // zones counted 150 through 299 are emitted.
        int idx = page * numLimit - numLimit;
        int limit = page * numLimit;
        int k = 0;
        DataRow[] dr = null;
        DataRow[] drMapping = null;
        DataRow[] drKDS = null;

        DataTable pr = property.getProperty(db, conn);
        // The page count rounds up: 320 zones gives 320/150 = 2 with remainder 20, so numPage
        // becomes 3.
        numPage = rsZone.Rows.Count / numLimit;

        if ((rsZone.Rows.Count % numLimit) != 0)
        {
            numPage = numPage + 1;
        }


        if (lang == 2)
        {
            noData = "ไม่มีข้อมูล";
        }

        html.Append("<table>");

        if (lang == 2)
        {
            html.Append("<tr class='smallTdHeader' style='min-width: 800px; color: White; background-color: #507093;font-weight: bold; height: 40px;'>");
            html.Append("<th align='center' style='min-width: 40px;'>#</th>");
            html.Append("<th align='center' style='min-width: 180px;'>ชื่อโซน</th>");
            html.Append("<th align='center' style='min-width: 100px;'>จาก KDS</th>");
            html.Append("<th align='center' style='min-width: 100px;'>ไปยัง KDS</th>");
            html.Append("</tr>");
        }
        else
        {
            html.Append("<tr class='smallTdHeader' style='min-width: 800px; color: White; background-color: #507093;font-weight: bold; height: 40px;'>");
            html.Append("<th align='center' style='min-width: 40px;'>#</th>");
            html.Append("<th align='center' style='min-width: 180px;'>Zone Name</th>");
            html.Append("<th align='center' style='min-width: 100px;'>From KDS</th>");
            html.Append("<th align='center' style='min-width: 100px;'>To KDS</th>");
            html.Append("</tr>");
        }


        if (rsZone.Rows.Count == 0)
        {
            html.Append("<tr style='min-width:980px;height: 23px;'>");
            html.Append("<td colspan='4' align='center'>" + noData + "</td>");
            html.Append("</tr>");
        }
        else
        {
            // Zones are grouped under shops by ShopID = ProductLevelID. A zone whose shop is not
            // in rsShop is not rendered, but it still counts toward numPage.
            for (int i = 0; i < rsShop.Rows.Count; i++)
            {
                filter = "ShopID = " + rsShop.Rows[i]["ProductLevelID"].ToString();
                dr = rsZone.Select(filter);

                filter = "ProductLevelID = " + rsShop.Rows[i]["ProductLevelID"].ToString();
                // Only KDS computers whose ProductLevelID matches the shop are offered in that
                // shop's selects.
                drKDS = rsKDS.Select(filter);

                if (dr.GetUpperBound(0) >= 0)
                {

                    // At this point k is the number of zones counted before this shop, so the shop
                    // banner appears only on the page where the shop's first zone falls.
                    if ((k >= idx) && (k < limit))
                    {
                        html.Append("<tr style='min-width:980px;height: 23px; color: White; background-color: #507093;'>");
                        html.Append("<td colspan='4' align='left'>Shop : " + HttpUtility.HtmlEncode(rsShop.Rows[i]["ProductLevelCode"].ToString()) + " " + HttpUtility.HtmlEncode(rsShop.Rows[i]["ProductLevelName"].ToString()) + "</td>");
                        html.Append("</tr>");
                    }

                    for (int j = 0; j < dr.Length; j++)
                    {

                        // Existing mappings for the zone decide which options are preselected;
                        // drMapping may hold several rows.
                        filter = "ZoneID = " + dr[j]["ZoneID"].ToString();
                        drMapping = rs.Select(filter);

                        if ((k >= idx) && (k < limit))
                        {
                            // saveData splits this "ShopID_ZoneID" value to recover the zone id,
                            // and pairs it with the two selects in the same row by their order in
                            // the form.
                            html.Append("<tr><input type='hidden' id='hdRowID_" + j + "' name='hdRowID' value='" + HttpUtility.HtmlEncode(rsShop.Rows[i]["ProductLevelID"].ToString() + "_" + dr[j]["ZoneID"].ToString()) + "' />");
                            // The row number restarts at 1 for each shop.
                            html.Append("<td align='center' valign='top'>" + (j + 1) + "</td>");
                            html.Append("<td align='left' valign='top'>" + HttpUtility.HtmlEncode(dr[j]["ZoneName"].ToString()) + "</td>");
                            html.Append("<td align='left' valign='top'>");

                            html.Append("<select name='ddListFromKDS' style='width:100px;'>");
                            // -99 is the value saveData treats as "no KDS chosen".
                            html.Append("<option value='-99'>--Select KDS--</option>");
                            for (int n = 0; n < drKDS.Length; n++)
                            {
                                selected = "";

                                // An option is marked selected when any mapping row for the zone
                                // has that KDS as FromKDSID; the To select below does the same
                                // with ToKDSID.
                                if (drMapping.GetUpperBound(0) >= 0)
                                {
                                    for (int m = 0; m < drMapping.Length; m++)
                                    {
                                        if (drMapping[m]["FromKDSID"].ToString() == drKDS[n]["KDSID"].ToString())
                                        {
                                            selected = "selected";
                                            break;
                                        }
                                    }
                                }

                                html.Append("<option value='" + HttpUtility.HtmlEncode(drKDS[n]["KDSID"].ToString()) + "' " + selected + ">" + HttpUtility.HtmlEncode(drKDS[n]["ComputerName"].ToString()) + "</option>");
                            }
                            html.Append("</select>");
                            html.Append("</td>");
                            html.Append("<td align='left' valign='top'>");

                            html.Append("<select name='ddListToKDS' style='width:100px;'>");
                            html.Append("<option value='-99'>--Select KDS--</option>");
                            for (int n = 0; n < drKDS.Length; n++)
                            {
                                selected = "";

                                if (drMapping.GetUpperBound(0) >= 0)
                                {
                                    for (int m = 0; m < drMapping.Length; m++)
                                    {
                                        if (drMapping[m]["ToKDSID"].ToString() == drKDS[n]["KDSID"].ToString())
                                        {
                                            selected = "selected";
                                            break;
                                        }
                                    }
                                }

                                html.Append("<option value='" + HttpUtility.HtmlEncode(drKDS[n]["KDSID"].ToString()) + "' " + selected + ">" + HttpUtility.HtmlEncode(drKDS[n]["ComputerName"].ToString()) + "</option>");
                            }
                            html.Append("</select>");
                            html.Append("</td>");
                            html.Append("</tr>");
                        }

                        // k advances for every zone of a listed shop, including zones outside the
                        // page window, so paging counts zones rather than shop banners.
                        k = k + 1;
                    }
                }
                


            }

          
            // Pages are linked in blocks of five. Page 7 gives start 6 and end 10. Page 10 is a
            // multiple of five and takes the else branch, so it also gives 6 to 10 instead of
            // starting a new block.
            if (rsZone.Rows.Count > numLimit)
            {
                if ((page % 5) != 0)
                {
                    start = 5 * (page / 5) + 1;
                    end = (5 * (page / 5)) + 5;
                }
                else
                {
                    start = page - 5 + 1;
                    end = page;
                }


                html.Append("<tr><td align='right' colspan='4'>");

                for (int i = 1; i <= numPage; i++)
                {
                    // From the second block onward, "first" and a "..." link to start-1 are
                    // written just before the block's first page number.
                    if (i > 5 && i == start)
                    {
                        html.Append("<a href='settingKDSTableZone.aspx?page=" + 1 + "' onClick='submitForm();'>first </a>");
                        html.Append("<a href='settingKDSTableZone.aspx?page=" + (start - 1) + "' onClick='submitForm();'>... </a>");
                    }


                    if ((i >= start) && (i <= end))
                    {
                        // The current page is printed as plain text rather than a link.
                        if (i != page)
                        {
                            html.Append("<a href='settingKDSTableZone.aspx?page=" + i + "' onClick='submitForm();'>" + i + "</a>");
                        }
                        else
                        {
                            html.Append(i);
                        }
                    }

                    // When more pages follow the block, a "..." link to end+1 and a "last" link
                    // are written after it. If end lies past numPage, the loop never reaches it
                    // and no tail links appear; for example, 3 pages on page 1 give block 1 to 5.
                    if (i == end && i != numPage)
                    {
                        html.Append("<a href='settingKDSTableZone.aspx?page=" + (end + 1) + "' onClick='submitForm();'> ...</a>");
                        html.Append("<a href='settingKDSTableZone.aspx?page=" + numPage + "' onClick='submitForm();'> last</a>");
                    }

                    if (i != numPage)
                    {
                        html.Append(" ");
                    }

                }

                html.Append("</td></tr>");
            }
        }

        html.Append("</table>");

        return html;
    }

    /// <summary>
    /// Returns non-deleted shops. A shopId of "-1" or "" returns all of them; any other value is
    /// parsed with Convert.ToInt32, which throws on non-numeric text.
    /// </summary>
    protected DataTable getProductLevelData(string shopId)
    {
        string sqls = "SELECT * FROM productlevel WHERE deleted=0";
        DataTable rs = new DataTable();

        if ((shopId != "-1") && (shopId != ""))
        {
            sqls = sqls + "\r\n AND ProductLevelID IN(" + Convert.ToInt32(shopId) + ")";
        }

        rs = db.List(sqls, conn);

        return rs;
    }

    /// <summary>
    /// Lists non-deleted computers with ComputerType 3; these supply the options of both KDS
    /// selects.
    /// </summary>
    protected DataTable getKDSData()
    {
        string sqls = "SELECT * FROM computername WHERE Deleted = 0 AND ComputerType = 3";
        DataTable rs = new DataTable();

        rs = db.List(sqls, conn);

        return rs;
    }

    /// <summary>
    /// Returns non-deleted table zones, limited to one ShopID unless shopId is "-1" or "".
    /// </summary>
    protected DataTable getTableZoneData(string shopId)
    {
        string sqls = "";
        DataTable rs = new DataTable();

        sqls = "SELECT * FROM tablezone WHERE Deleted = 0";

        if ((shopId != "-1") && (shopId != ""))
        {
            sqls = sqls + "\r\n AND ShopID = " + Convert.ToInt32(shopId);
        }

        rs = db.List(sqls, conn);

        return rs;
    }

    /// <summary>
    /// Returns zone mappings; "-1" or "" returns every row, which btnClick loads once and
    /// genKDSTableZoneTable filters per zone in memory.
    /// </summary>
    protected DataTable getKDSByTableZoneData(string zoneId)
    {
        string sqls = "";
        DataTable rs = new DataTable();

        sqls = "SELECT * FROM kds_kdsidbytablezone WHERE 1=1";

        if ((zoneId != "-1") && (zoneId != ""))
        {
            sqls = sqls + "\r\n AND ZoneID = " + Convert.ToInt32(zoneId);
        }

        rs = db.List(sqls, conn);

        return rs;
    }

}

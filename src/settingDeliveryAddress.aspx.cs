/*
 * Runs an admin page for a three-level hierarchy of delivery areas kept in the MySQL tables
 * delivery_addressarealv1, delivery_addressarealv2 and delivery_addressarealv3, where a level-2
 * row carries an AreaLV1ID and a level-3 row carries an AreaLV2ID. The "module" query value picks
 * which level's panel is shown. On a first request, Page_Load runs any delete, fills the form for
 * any "edit" id, binds the dropdowns and renders that level's list as an HTML string into a label.
 * The add, edit and cancel buttons post back and write with concatenated SQL, passing ids through
 * toSqlIdList and text through MySqlHelper.EscapeString. They then register a script that alerts
 * and reloads the page by GET, so the list is rebuilt on the next request. The connection opened
 * in Page_Load is shared by every method and closed in Page_Unload, while isFull switches the
 * level-3 address fields, columns and SQL on or off.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MySql.Data.MySqlClient;
using ClsService;
using POSMySQL.POSControl;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public partial class Preferences_settingDeliveryAddress : System.Web.UI.Page
{
    #region pageLoad

    /// <summary>
    /// Replaced in Page_Load by the connection from EstablishConnection. The initial instance gives
    /// Page_Unload an object to close even when Page_Load fails before that assignment.
    /// </summary>
    private MySqlConnection conn = new MySqlConnection();
    /// <summary>
    /// Every query in this page goes through db.List, which returns a DataTable, or db.sqlExecute,
    /// and each call passes conn.
    /// </summary>
    private CDBUtil db = new CDBUtil();
    /// <summary>
    /// Read once per request, only for the isFullAddress setting.
    /// </summary>
    private PropertyService property = new PropertyService();

    /// <summary>
    /// Background of the column-header row in all three tables; the LV1 group rows in the LV2 and
    /// LV3 tables hard-code the same colour as a literal.
    /// </summary>
    public string columnHeaderColor = "#507093";
    /// <summary>
    /// Background of the LV2 group rows in the level-3 table only.
    /// </summary>
    public string summaryColor = "#EBEBEB";
    /// <summary>
    /// True adds Soi, Moo, address, district, city, province and zip code to the level-3 form, list
    /// and SQL. False limits level 3 to code, name and parent.
    /// </summary>
    public bool isFull;

    /// <summary>
    /// Runs on every request but builds the view only when the request is not a postback. On
    /// postbacks it only sets isFull, the language and the connection, and then the button handlers
    /// run.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        // Set on every request, postbacks included, before the button events read it.
        isFull = property.getBoolProperty("isFullAddress");

        // A missing language defaults to 2. The tables use language 2 to pick their alternative
        // no-data text, and the level-3 queries use it as the province langid.
        if (Session["LangID"] == null)
        {
            Session["LangID"] = 2;
        }

        try
        {
            int intLang = Convert.ToInt32(Session["LangID"]);
            // Holds the id to delete and is then reused for the id to edit; "0" is only a starting
            // value and is never used in SQL.
            String idDel = "0";
            // "-1" means "no filter": the get...Data and createDDList methods skip the IN clause
            // for it and return every non-deleted row.
            String idLv1 = "-1";
            String idLv2 = "-1";
            String Module = "";
            DataTable rt = new DataTable();
            DataTable rsAreaLv1 = new DataTable();
            DataTable rsAreaLv2 = new DataTable();

            // Opened before the IsPostBack check, so the button handlers that run after Page_Load
            // on a postback also have a connection.
            conn = db.EstablishConnection();

            // With no "module" value the page shows level 1, so a bare settingDeliveryAddress.aspx
            // lands on the top level.
            if (Request.QueryString.Get("module") == null)
            {
                Module = "lv1";
            }
            else
            {
                Module = Request.QueryString.Get("module").ToString();
            }

            // Postbacks skip this block. The tables and button states stay as the first request
            // left them until a handler's script reloads the page by GET.
            if (!Page.IsPostBack)
            {
                if (Module == "lv1")
                {
                    // Default add mode; an "edit" value below switches to the Edit and Cancel
                    // buttons.
                    btnAdd.Visible = true;
                    btnEdit.Visible = false;
                    btnCancel.Visible = false;

                    lbHeader.Text = "Address Area LV 1";

                    divLV1.Visible = true;
                    divLV2.Visible = false;
                    divLV3.Visible = false;

                    // Delete runs before the edit load and the list, so the list below is already
                    // built without the soft-deleted row. The registered script then alerts and
                    // reloads the same view without the "del" value. A "del" without this
                    // session's "token", as in a link from another site, deletes nothing.
                    if (Request.QueryString.Get("del") != null && Request.QueryString.Get("token") == getDeleteToken())
                    {
                        idDel = Request.QueryString.Get("del").ToString();
                        deleteDeliveryAddressAreaLV1Data(idDel);
                    }

                    // Fills the form from the row whose AreaLV1ID matches the "edit" value, and
                    // hides Add so a submit goes to btnEdit_Click, which reads the same query
                    // value.
                    if (Request.QueryString.Get("edit") != null)
                    {
                        btnAdd.Visible = false;
                        btnEdit.Visible = true;
                        btnCancel.Visible = true;

                        idDel = Request.QueryString.Get("edit").ToString();
                        rt = getDeliveryAddressAreaLV1Data(idDel);
                        setDeliveryAddressAreaLV1(rt);
                    }

                    // The list always shows every non-deleted level-1 row, even while one row is
                    // being edited.
                    rt = getDeliveryAddressAreaLV1Data("-1");
                    lbTable.Text = createDeliveryAddressAreaLV1Table(rt, intLang);

                }
                else if (Module == "lv2")
                {
                    btnAddLv2.Visible = true;
                    btnEditLv2.Visible = false;
                    btnCancelLv2.Visible = false;

                    lbHeader.Text = "Address Area LV 2";
                    divLV1.Visible = false;
                    divLV2.Visible = true;
                    divLV3.Visible = false;

                    // An "lv1ID" value narrows both the parent dropdown and the groups in the list
                    // to that level-1 row. For example, lv1ID=3 shows only area 3 and its level-2
                    // rows.
                    if (Request.QueryString.Get("lv1ID") != null)
                    {
                        idLv1 = Request.QueryString.Get("lv1ID").ToString();
                    }

                    // Bound before the edit load, because setDeliveryAddressAreaLV2 selects the
                    // row's parent in this dropdown. A parent id not among the bound items makes
                    // ListControl.SelectedValue throw, and the catch below then skips the list.
                    createDDListAreaLV1(idLv1);

                    if (Request.QueryString.Get("del") != null && Request.QueryString.Get("token") == getDeleteToken())
                    {
                        idDel = Request.QueryString.Get("del").ToString();
                        deleteDeliveryAddressAreaLV2Data(idDel, idLv1);
                    }

                    if (Request.QueryString.Get("edit") != null)
                    {
                        btnAddLv2.Visible = false;
                        btnEditLv2.Visible = true;
                        btnCancelLv2.Visible = true;

                        idDel = Request.QueryString.Get("edit").ToString();
                        rt = getDeliveryAddressAreaLV2Data(idDel);
                        setDeliveryAddressAreaLV2(rt);
                    }

                    rt = getDeliveryAddressAreaLV2Data("-1");
                    // The level-2 list is grouped under these level-1 rows, so the lv1ID filter
                    // also decides which groups appear.
                    rsAreaLv1 = getDeliveryAddressAreaLV1Data(idLv1);
                    lbTableLv2.Text = createDeliveryAddressAreaLV2Table(rt, rsAreaLv1, intLang);

                }
                else if (Module == "lv3")
                {
                    // These seven controls are hidden only on this first GET when isFull is false.
                    // The handlers also check isFull, so hidden inputs are never written.
                    if (!isFull)
                    {
                        isFull1.Style.Add("display", "none");
                        isFull2.Style.Add("display", "none");
                        isFull3.Style.Add("display", "none");
                        isFull4.Style.Add("display", "none");
                        isFull5.Style.Add("display", "none");
                        isFull6.Style.Add("display", "none");
                        isFull7.Style.Add("display", "none");
                    }

                    btnAddLv3.Visible = true;
                    btnEditLv3.Visible = false;
                    btnCancelLv3.Visible = false;

                    if (Request.QueryString.Get("lv1ID") != null)
                    {
                        idLv1 = Request.QueryString.Get("lv1ID").ToString();
                    }

                    if (Request.QueryString.Get("lv2ID") != null)
                    {
                        idLv2 = Request.QueryString.Get("lv2ID").ToString();
                    }

                    lbHeader.Text = "Address Area LV 3";
                    divLV1.Visible = false;
                    divLV2.Visible = false;
                    divLV3.Visible = true;

                    // Both dropdowns are bound before the edit load, so setDeliveryAddressAreaLV3
                    // can select the row's parent and province.
                    createDDListAreaLV2(idLv2);
                    createDDListProvince(intLang);

                    if (Request.QueryString.Get("del") != null && Request.QueryString.Get("token") == getDeleteToken())
                    {
                        idDel = Request.QueryString.Get("del").ToString();
                        deleteDeliveryAddressAreaLV3Data(idDel, idLv1, idLv2);
                    }

                    if (Request.QueryString.Get("edit") != null)
                    {
                        btnAddLv3.Visible = false;
                        btnEditLv3.Visible = true;
                        btnCancelLv3.Visible = true;

                        idDel = Request.QueryString.Get("edit").ToString();
                        rt = getDeliveryAddressAreaLV3Data(idDel, intLang);
                        setDeliveryAddressAreaLV3(rt);
                    }

                    rt = getDeliveryAddressAreaLV3Data("-1", intLang);
                    // The level-1 and level-2 sets come from the lv1ID and lv2ID filters, while
                    // the level-3 rows are unfiltered. The table walks the filtered parents and
                    // picks their children from all level-3 rows.
                    rsAreaLv1 = getDeliveryAddressAreaLV1Data(idLv1);
                    rsAreaLv2 = getDeliveryAddressAreaLV2Data(idLv2);
                    lbTableLv3.Text = createDeliveryAddressAreaLV3Table(rt, rsAreaLv1, rsAreaLv2, intLang, idLv1, idLv2);

                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the view setup stops the rest of it and shows the message with the
            // stack trace on the page.
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }


    }

    /// <summary>
    /// Closes the connection shared by every query in this request.
    /// </summary>
    protected void Page_Unload(object sender, EventArgs e)
    {
        conn.Close();
    }

    /// <summary>
    /// Fills the level-2 form's parent dropdown with level-1 rows in their "ordering" order. For
    /// example, lv1ID "3" yields one item, and "-1" or "" yields all non-deleted rows.
    /// </summary>
    protected void createDDListAreaLV1(String lv1ID)
    {
        try
        {
            String sql = "SELECT * FROM delivery_addressarealv1 WHERE deleted = 0";

            if (lv1ID != "" && lv1ID != "-1")
            {
                sql += "\r\n AND AreaLV1ID IN(" + toSqlIdList(lv1ID) + ")";
            }

            sql += "\r\n ORDER BY ordering";

            DataTable rs = db.List(sql, conn);

            ddListAreaLV1.DataSource = rs;
            ddListAreaLV1.DataTextField = "AreaLV1Name";
            ddListAreaLV1.DataValueField = "AreaLV1ID";
            ddListAreaLV1.DataBind();

            // With no rows, a single disabled placeholder with value "-1" remains. The level-2
            // handlers then read "-1" as the parent id and pass it into their SQL.
            if (rs.Rows.Count == 0)
            {
                ddListAreaLV1.Items.Insert(0, "No default data.");
                ddListAreaLV1.Items[0].Value = "-1";
                ddListAreaLV1.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    /// <summary>
    /// Same as createDDListAreaLV1 but for level-2 rows, feeding the parent dropdown of the level-3
    /// form; lv2ID "-1" lists every non-deleted row.
    /// </summary>
    protected void createDDListAreaLV2(String lv2ID)
    {
        try
        {
            String sql = "SELECT * FROM delivery_addressarealv2 WHERE deleted = 0";

            if (lv2ID != "" && lv2ID != "-1")
            {
                sql += "\r\n AND AreaLV2ID IN(" + toSqlIdList(lv2ID) + ")";
            }

            sql += "\r\n ORDER BY ordering";

            DataTable rs = db.List(sql, conn);

            ddListAreaLV2.DataSource = rs;
            ddListAreaLV2.DataTextField = "AreaLV2Name";
            ddListAreaLV2.DataValueField = "AreaLV2ID";
            ddListAreaLV2.DataBind();

            if (rs.Rows.Count == 0)
            {
                ddListAreaLV2.Items.Insert(0, "No default data.");
                ddListAreaLV2.Items[0].Value = "-1";
                ddListAreaLV2.Enabled = false;
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

    }

    /// <summary>
    /// Binds provinces in the given language only when isFull is set. Otherwise the dropdown stays
    /// empty and no handler reads it.
    /// </summary>
    protected void createDDListProvince(int lang)
    {
        try
        {
            if (isFull)
            {
                String sql = "SELECT * FROM provinces WHERE langid = " + lang;

                DataTable rs = db.List(sql, conn);

                ddListProvince.DataSource = rs;
                ddListProvince.DataTextField = "ProvinceName";
                ddListProvince.DataValueField = "ProvinceID";
                ddListProvince.DataBind();
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }
    }

    #endregion

    #region SQL

    /// <summary>
    /// Returns an id or comma list unchanged when it is purely integers, so it can go straight into
    /// SQL. For example, "3" or "4, -1" pass as is, and "3 OR 1=1" becomes "NULL". Null and "" come
    /// back as "".
    /// </summary>
    private static String toSqlIdList(String ids)
    {
        if (String.IsNullOrEmpty(ids))
        {
            return ids ?? "";
        }

        // Accepts optional surrounding spaces, an optional minus sign on each number, and commas
        // between numbers, and nothing else.
        if (Regex.IsMatch(ids, @"^\s*-?\d+(\s*,\s*-?\d+)*\s*$"))
        {
            return ids;
        }

        // Any other text becomes the SQL keyword NULL. "IN(NULL)" and "= NULL" match no rows, so
        // the statement selects or changes nothing.
        return "NULL";
    }

    /// <summary>
    /// URL-encodes a query value, then escapes it for a single-quoted JavaScript string, for the
    /// location.replace scripts the handlers register.
    /// </summary>
    private static String toScriptUrlValue(String value)
    {
        return HttpUtility.JavaScriptStringEncode(HttpUtility.UrlEncode(value ?? ""));
    }

    /// <summary>
    /// URL-encodes a query value, then HTML-attribute-encodes it for the single-quoted href
    /// attributes built in the level-3 table.
    /// </summary>
    private static String toHtmlUrlValue(String value)
    {
        return HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(value ?? ""));
    }

    /// <summary>
    /// A random value kept in the session and written into every Delete link. Page_Load only
    /// deletes when the request carries it, which a page on another site cannot know.
    /// </summary>
    private String getDeleteToken()
    {
        // Created once per session on first use, and then the same value is written into every
        // Delete link and compared in Page_Load.
        if (Session["DeleteToken"] == null)
        {
            byte[] token = new byte[16];
            new System.Security.Cryptography.RNGCryptoServiceProvider().GetBytes(token);
            // Sixteen random bytes become 32 hex characters once BitConverter's dashes are
            // removed.
            Session["DeleteToken"] = BitConverter.ToString(token).Replace("-", "");
        }

        return Session["DeleteToken"].ToString();
    }

    /// <summary>
    /// Returns non-deleted level-1 rows by "ordering", all of them for "-1" or "", otherwise those
    /// whose AreaLV1ID is in the list. On failure it returns an empty table and leaves the error in
    /// lbError.
    /// </summary>
    protected DataTable getDeliveryAddressAreaLV1Data(String id)
    {
        DataTable rt = new DataTable();

        try
        {
            String sql = "SELECT * FROM delivery_addressarealv1 WHERE deleted = 0";

            if (id != "" && id != "-1")
            {
                sql += " AND AreaLV1ID IN(" + toSqlIdList(id) + ")";
            }

            sql += " ORDER BY ordering";

            rt = db.List(sql, conn);
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rt;
    }

    /// <summary>
    /// Level-2 counterpart of getDeliveryAddressAreaLV1Data, filtering on AreaLV2ID with the same
    /// "-1" rule and the same empty result on failure.
    /// </summary>
    protected DataTable getDeliveryAddressAreaLV2Data(String id)
    {
        DataTable rt = new DataTable();

        try
        {
            String sql = "SELECT * FROM delivery_addressarealv2 WHERE deleted = 0";

            if (id != "" && id != "-1")
            {
                sql += " AND AreaLV2ID IN(" + toSqlIdList(id) + ")";
            }

            sql += " ORDER BY ordering";

            rt = db.List(sql, conn);
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rt;
    }

    protected DataTable getDeliveryAddressAreaLV3Data(String id, int lang)
    {
        DataTable rt = new DataTable();

        try
        {

            // The left join keeps level-3 rows whose province has no row in this language. Their
            // ProvinceName comes back empty, so the table cell is blank.
            String sql = "SELECT * FROM delivery_addressarealv3 AS d LEFT JOIN provinces AS p ON(d.ProvinceID = p.ProvinceID AND p.langid = " + lang + ") WHERE d.deleted = 0";

            if (id != "" && id != "-1")
            {
                sql += " AND d.AreaLV3ID IN(" + toSqlIdList(id) + ")";
            }

            sql += " ORDER BY d.ordering";

            rt = db.List(sql, conn);
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rt;
    }

    /// <summary>
    /// The new id is the row count plus one, and the count includes soft-deleted rows, since
    /// deletes only set Deleted. For example, 4 rows, one of them deleted, give the id 5.
    /// </summary>
    protected DataTable getNewDeliveryAddressAreaLV1ID()
    {
        DataTable rt = new DataTable();

        try
        {
            String sql = "SELECT (COUNT(*)+1) AS NewAreaLV1ID FROM delivery_addressarealv1";

            rt = db.List(sql, conn);

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rt;

    }

    /// <summary>
    /// Level-2 counterpart of getNewDeliveryAddressAreaLV1ID: all rows counted, plus one.
    /// </summary>
    protected DataTable getNewDeliveryAddressAreaLV2ID()
    {
        DataTable rt = new DataTable();

        try
        {

            String sql = "SELECT (COUNT(*)+1) AS NewAreaLV2ID FROM delivery_addressarealv2";

            rt = db.List(sql, conn);

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rt;

    }

    /// <summary>
    /// Level-3 counterpart of getNewDeliveryAddressAreaLV1ID: all rows counted, plus one.
    /// </summary>
    protected DataTable getNewDeliveryAddressAreaLV3ID()
    {
        DataTable rt = new DataTable();

        try
        {

            String sql = "SELECT (COUNT(*)+1) AS NewAreaLV3ID FROM delivery_addressarealv3";

            rt = db.List(sql, conn);

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        return rt;

    }

    #endregion

    #region set/delete

    /// <summary>
    /// Only the first row is used. With no rows, for example an edit id that is deleted or not
    /// numeric, the form stays blank.
    /// </summary>
    protected void setDeliveryAddressAreaLV1(DataTable rs)
    {
        if (rs.Rows.Count > 0)
        {
            txtAreaLV1Code.Text = rs.Rows[0]["AreaLV1Code"].ToString();
            txtAreaLV1Name.Text = rs.Rows[0]["AreaLV1Name"].ToString();
        }
    }

    protected void setDeliveryAddressAreaLV2(DataTable rs)
    {
        if (rs.Rows.Count > 0)
        {
            txtAreaLV2Code.Text = rs.Rows[0]["AreaLV2Code"].ToString();
            txtAreaLV2Name.Text = rs.Rows[0]["AreaLV2Name"].ToString();
            // Selects the row's current parent in the dropdown, which Page_Load bound beforehand.
            ddListAreaLV1.SelectedValue = rs.Rows[0]["AreaLV1ID"].ToString();
        }
    }

    protected void setDeliveryAddressAreaLV3(DataTable rs)
    {
        if (rs.Rows.Count > 0)
        {
            txtAreaLV3Code.Text = rs.Rows[0]["AreaLV3Code"].ToString();
            txtAreaLV3Name.Text = rs.Rows[0]["AreaLV3Name"].ToString();
            ddListAreaLV2.SelectedValue = rs.Rows[0]["AreaLV2ID"].ToString();

            if (isFull)
            {
                txtSoi.Text = rs.Rows[0]["Soi"].ToString();
                txtMoo.Text = rs.Rows[0]["Moo"].ToString();
                // Joins the two columns that the add and edit handlers split at 250 characters. A
                // 300-character address saved as 250 plus 50 is shown whole again.
                txtAddress.Text = rs.Rows[0]["Address1"].ToString() + rs.Rows[0]["Address2"].ToString();

                txtDistrict.Text = rs.Rows[0]["District"].ToString();
                txtCity.Text = rs.Rows[0]["City"].ToString();
                // Needs createDDListProvince to have bound the same language first, or this
                // selection throws and Page_Load's catch shows the error.
                ddListProvince.SelectedValue = rs.Rows[0]["ProvinceID"].ToString();
                txtZipCode.Text = rs.Rows[0]["ZipCode"].ToString();
            }
        }
    }

    /// <summary>
    /// Soft-deletes one level-1 row by setting Deleted, so it drops out of every query that filters
    /// on deleted = 0, while its level-2 rows are left untouched.
    /// </summary>
    protected void deleteDeliveryAddressAreaLV1Data(String id)
    {
        String sql = "";
        String runJavascript = "";

        try
        {
            // An empty "del" value runs nothing and registers an empty script, so the page just
            // renders.
            if (id != "")
            {
                sql = "UPDATE delivery_addressarealv1 SET Deleted=1 WHERE AreaLV1ID=" + toSqlIdList(id) + ";";

                db.sqlExecute(sql, conn);

                runJavascript = "alert('Delete Success.');location.replace('settingDeliveryAddress.aspx?module=lv1');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        // When the update throws, the script is still empty, so no reload happens and the error in
        // lbError stays visible.
        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Level-2 soft delete. lv1ID only carries the current filter into the reload URL.
    /// </summary>
    protected void deleteDeliveryAddressAreaLV2Data(String id, String lv1ID)
    {
        String sql = "";
        String runJavascript = "";

        try
        {
            if (id != "")
            {
                sql = "UPDATE delivery_addressarealv2 SET Deleted = 1 WHERE AreaLV2ID = " + toSqlIdList(id) + ";";

                db.sqlExecute(sql, conn);

                // The reload keeps the level-1 filter the user came from; toScriptUrlValue keeps
                // the query value inside the JavaScript string.
                runJavascript = "alert('Delete Success.');location.replace('settingDeliveryAddress.aspx?module=lv2&lv1ID=" + toScriptUrlValue(lv1ID) + "');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Level-3 soft delete; lv1ID and lv2ID only rebuild the reload URL so the same filtered view
    /// returns.
    /// </summary>
    protected void deleteDeliveryAddressAreaLV3Data(String id, String lv1ID, String lv2ID)
    {
        String sql = "";
        String runJavascript = "";

        try
        {
            if (id != "")
            {
                sql = "UPDATE delivery_addressarealv3 SET Deleted = 1 WHERE AreaLV3ID = " + toSqlIdList(id) + ";";

                db.sqlExecute(sql, conn);

                runJavascript = "alert('Delete Success.');location.replace('settingDeliveryAddress.aspx?module=lv3&lv1ID=" + toScriptUrlValue(lv1ID) + "&lv2ID=" + toScriptUrlValue(lv2ID) + "');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    #endregion

    #region AddEditCancel

    /// <summary>
    /// Inserts a level-1 row with the next count-based id, Deleted 0 and Ordering 0, then reloads
    /// the level-1 view.
    /// </summary>
    protected void btnAdd_Click(object sender, EventArgs e)
    {
        String txtCode = txtAreaLV1Code.Text;
        String txtName = txtAreaLV1Name.Text;

        String sql = "";
        String runJavascript = "";

        int NewAreaLV1ID = 0;
        DataTable rt = new DataTable();

        try
        {
            // An empty name only alerts. No reload happens, so the typed code stays in the form.
            if (txtName != "")
            {
                // An empty result means the count query failed and already wrote to lbError, so
                // the insert is skipped.
                rt = getNewDeliveryAddressAreaLV1ID();

                if (rt.Rows.Count > 0)
                {
                    NewAreaLV1ID = Convert.ToInt32(rt.Rows[0]["NewAreaLV1ID"]);

                    sql = "INSERT INTO delivery_addressarealv1(AreaLV1ID,AreaLV1Code,AreaLV1Name,Deleted,Ordering) VALUES("
                        + NewAreaLV1ID + ",'" + MySqlHelper.EscapeString(txtCode) + "','" + MySqlHelper.EscapeString(txtName) + "',0,0);";

                    db.sqlExecute(sql, conn);

                    // Only set after the insert. When the id query fails it returns no rows,
                    // nothing is inserted, and the error is left in lbError.
                    runJavascript = "alert('Add data success.');location.replace('settingDeliveryAddress.aspx?module=lv1');";
                }
            }
            else
            {
                runJavascript = "alert('Please insert Address Area Level 1 Name');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        // Registered on every path. The key is shared by all handlers, so at most one of these
        // scripts runs per response.
        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Updates the level-1 row named by the "edit" query value with the form's code and name, then
    /// reloads without "edit" so the form returns to add mode.
    /// </summary>
    protected void btnEdit_Click(object sender, EventArgs e)
    {
        String txtCode = txtAreaLV1Code.Text;
        String txtName = txtAreaLV1Name.Text;

        String sql = "";
        String runJavascript = "";
        String id = "0";

        try
        {
            if (txtName != "")
            {
                // Without an "edit" value, a non-empty name changes nothing and no script runs.
                if (Request.QueryString.Get("edit") != null)
                {
                    id = Request.QueryString.Get("edit").ToString();

                    sql = "UPDATE delivery_addressarealv1 SET AreaLV1Code = '" + MySqlHelper.EscapeString(txtCode) + "',AreaLV1Name = '" + MySqlHelper.EscapeString(txtName) + "' WHERE AreaLV1ID = " + toSqlIdList(id) + ";";

                    db.sqlExecute(sql, conn);

                    runJavascript = "alert('Edit success.');location.replace('settingDeliveryAddress.aspx?module=lv1');";
                }
            }
            else
            {
                runJavascript = "alert('Please insert Address Area Level 1 Name');";
            }

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Dropping "edit" from the URL clears the form and restores the Add button.
    /// </summary>
    protected void btnCancel_Click(object sender, EventArgs e)
    {
        Response.Redirect("settingDeliveryAddress.aspx?module=lv1");
    }

    /// <summary>
    /// Inserts a level-2 row under the parent chosen in the dropdown, then reloads the level-2 view
    /// with the lv1ID filter that was in the URL.
    /// </summary>
    protected void btnAddLv2_Click(object sender, EventArgs e)
    {
        String txtCode = txtAreaLV2Code.Text;
        String txtName = txtAreaLV2Name.Text;
        // The new row's parent comes from the dropdown, not from the URL. With only the
        // placeholder bound, this is "-1".
        String idLv1 = ddListAreaLV1.SelectedValue;

        String sql = "";
        String runJavascript = "";
        String id = "-1";

        // Used only for the reload URL. Without it the reload gets lv1ID=-1, which lists every
        // level-1 group.
        if (Request.QueryString.Get("lv1ID") != null)
        {
            id = Request.QueryString.Get("lv1ID").ToString();
        }

        int NewAreaLV2ID = 0;
        DataTable rt = new DataTable();

        try
        {
            if (txtName != "")
            {
                rt = getNewDeliveryAddressAreaLV2ID();

                if (rt.Rows.Count > 0)
                {
                    NewAreaLV2ID = Convert.ToInt32(rt.Rows[0]["NewAreaLV2ID"]);

                    sql = "INSERT INTO delivery_addressarealv2(AreaLV2ID,AreaLV1ID,AreaLV2Code,AreaLV2Name,Deleted,Ordering) VALUES("
                            + NewAreaLV2ID + "," + toSqlIdList(idLv1) + ",'" + MySqlHelper.EscapeString(txtCode) + "','" + MySqlHelper.EscapeString(txtName) + "',0,0);";

                    db.sqlExecute(sql, conn);

                    runJavascript = "alert('Add data success.');location.replace('settingDeliveryAddress.aspx?module=lv2&lv1ID=" + toScriptUrlValue(id) + "');";
                }
            }
            else
            {
                runJavascript = "alert('Please insert Address Area Level 2 Name');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Updates code, name and parent of the level-2 row named by "edit", so choosing another
    /// dropdown item moves the row under a different level-1 area.
    /// </summary>
    protected void btnEditLv2_Click(object sender, EventArgs e)
    {
        String txtCode = txtAreaLV2Code.Text;
        String txtName = txtAreaLV2Name.Text;
        String idLv1 = ddListAreaLV1.SelectedValue;

        String sql = "";
        String runJavascript = "";
        String id = "-1";
        String idLv2 = "0";

        if (Request.QueryString.Get("lv1ID") != null)
        {
            id = Request.QueryString.Get("lv1ID").ToString();
        }

        try
        {
            if (txtName != "")
            {
                if (Request.QueryString.Get("edit") != null)
                {
                    idLv2 = Request.QueryString.Get("edit").ToString();

                    // Both ids pass toSqlIdList. A non-numeric "edit" value gives "= NULL" and
                    // updates no row.
                    sql = "UPDATE delivery_addressarealv2 SET AreaLV2Code = '" + MySqlHelper.EscapeString(txtCode) + "',AreaLV2Name = '" + MySqlHelper.EscapeString(txtName) + "',AreaLV1ID = " + toSqlIdList(idLv1) + " WHERE AreaLV2ID = " + toSqlIdList(idLv2) + ";";

                    db.sqlExecute(sql, conn);

                    runJavascript = "alert('Edit success.');location.replace('settingDeliveryAddress.aspx?module=lv2&lv1ID=" + toScriptUrlValue(id) + "');";
                }
            }
            else
            {
                runJavascript = "alert('Please insert Address Area Level 2 Name');";
            }

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Reloads the level-2 view with the same lv1ID filter but without "edit"; the value goes into
    /// the URL as read, without encoding.
    /// </summary>
    protected void btnCancelLv2_Click(object sender, EventArgs e)
    {
        String id = "-1";

        if (Request.QueryString.Get("lv1ID") != null)
        {
            id = Request.QueryString.Get("lv1ID").ToString();
        }

        Response.Redirect("settingDeliveryAddress.aspx?module=lv2&lv1ID=" + id);
    }

    /// <summary>
    /// Inserts a level-3 row under the level-2 area chosen in the dropdown, with or without address
    /// columns depending on isFull, then returns to the same filtered level-3 view.
    /// </summary>
    protected void btnAddLv3_Click(object sender, EventArgs e)
    {
        String txtCode = txtAreaLV3Code.Text;
        String txtName = txtAreaLV3Name.Text;
        String idLv2 = ddListAreaLV2.SelectedValue;

        String sql = "";
        String runJavascript = "";
        String idLv1 = "-1";
        // The lv2ID filter from the URL, used only for the reload; the parent itself comes from
        // the dropdown in idLv2.
        String idLv2Edit = "-1";

        if (Request.QueryString.Get("lv1ID") != null)
        {
            idLv1 = Request.QueryString.Get("lv1ID").ToString();
        }

        if (Request.QueryString.Get("lv2ID") != null)
        {
            idLv2Edit = Request.QueryString.Get("lv2ID").ToString();
        }

        int NewAreaLV3ID = 0;
        DataTable rt = new DataTable();

        try
        {
            if (txtName != "")
            {
                rt = getNewDeliveryAddressAreaLV3ID();

                if (rt.Rows.Count > 0)
                {
                    NewAreaLV3ID = Convert.ToInt32(rt.Rows[0]["NewAreaLV3ID"]);

                    if (isFull)
                    {
                        String txtSoi = this.txtSoi.Text;
                        String txtMoo = this.txtMoo.Text;

                        String txtAddress = this.txtAddress.Text;

                        String txtDistrict = this.txtDistrict.Text;
                        String txtCity = this.txtCity.Text;

                        String idProvince = this.ddListProvince.SelectedValue;

                        String txtZipCode = this.txtZipCode.Text;

                        String txtAddress1 = "";
                        String txtAddress2 = "";

                        // Address1 takes the first 250 characters and Address2 the rest. For
                        // example, 400 characters give 250 and 150, and 250 or fewer leave
                        // Address2 empty.
                        if (txtAddress.Length > 250)
                        {
                            txtAddress1 = txtAddress.Substring(0, 250);
                            txtAddress2 = txtAddress.Substring(250, txtAddress.Length - 250);
                        }
                        else
                        {
                            txtAddress1 = txtAddress;
                        }

                        // CountryID is always written as 0, and the province id comes from the
                        // dropdown through toSqlIdList.
                        sql = "INSERT INTO delivery_addressarealv3(AreaLV3ID,AreaLV2ID,AreaLV3Code,AreaLV3Name,Soi,Moo,Address1,Address2,District,City,ProvinceID,CountryID,ZipCode,Deleted,Ordering) VALUES("
                                + NewAreaLV3ID + "," + toSqlIdList(idLv2) + ",'" + MySqlHelper.EscapeString(txtCode) + "','" + MySqlHelper.EscapeString(txtName) + "','" + MySqlHelper.EscapeString(txtSoi) + "','" + MySqlHelper.EscapeString(txtMoo) + "','" + MySqlHelper.EscapeString(txtAddress1) + "','" + MySqlHelper.EscapeString(txtAddress2) + "','"
                                + MySqlHelper.EscapeString(txtDistrict) + "','" + MySqlHelper.EscapeString(txtCity) + "'," + toSqlIdList(idProvince) + ",0,'" + MySqlHelper.EscapeString(txtZipCode) + "',0,0);";
                    }
                    else
                    {
                        // Without isFull only the base columns are listed, so the address columns
                        // are not set by this insert.
                        sql = "INSERT INTO delivery_addressarealv3(AreaLV3ID,AreaLV2ID,AreaLV3Code,AreaLV3Name,Deleted,Ordering) VALUES("
                        + NewAreaLV3ID + "," + toSqlIdList(idLv2) + ",'" + MySqlHelper.EscapeString(txtCode) + "','" + MySqlHelper.EscapeString(txtName) + "',0,0);";
                    }


                    db.sqlExecute(sql, conn);

                    runJavascript = "alert('Add data success.');location.replace('settingDeliveryAddress.aspx?module=lv3&lv1ID=" + toScriptUrlValue(idLv1) + "&lv2ID=" + toScriptUrlValue(idLv2Edit) + "');";
                }
            }
            else
            {
                runJavascript = "alert('Please insert Address Area Level 3 Name');";
            }
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);

    }

    /// <summary>
    /// Updates the level-3 row named by "edit"; with isFull it also rewrites every address column,
    /// using the same 250-character split as btnAddLv3_Click.
    /// </summary>
    protected void btnEditLv3_Click(object sender, EventArgs e)
    {
        String txtCode = txtAreaLV3Code.Text;
        String txtName = txtAreaLV3Name.Text;
        String idLv2 = ddListAreaLV2.SelectedValue;

        String sql = "";
        String runJavascript = "";
        String idLv3 = "0";
        String idLv1 = "-1";
        String idLv2Edit = "-1";

        if (Request.QueryString.Get("lv1ID") != null)
        {
            idLv1 = Request.QueryString.Get("lv1ID").ToString();
        }

        if (Request.QueryString.Get("lv2ID") != null)
        {
            idLv2Edit = Request.QueryString.Get("lv2ID").ToString();
        }


        try
        {
            if (txtName != "")
            {
                if (Request.QueryString.Get("edit") != null)
                {
                    idLv3 = Request.QueryString.Get("edit").ToString();
                    
                    if (isFull)
                    {
                        String txtSoi = this.txtSoi.Text;
                        String txtMoo = this.txtMoo.Text;

                        String txtAddress = this.txtAddress.Text;

                        String txtDistrict = this.txtDistrict.Text;
                        String txtCity = this.txtCity.Text;

                        String idProvince = this.ddListProvince.SelectedValue;

                        String txtZipCode = this.txtZipCode.Text;

                        String txtAddress1 = "";
                        String txtAddress2 = "";

                        if (txtAddress.Length > 250)
                        {
                            txtAddress1 = txtAddress.Substring(0, 250);
                            txtAddress2 = txtAddress.Substring(250, txtAddress.Length - 250);
                        }
                        else
                        {
                            txtAddress1 = txtAddress;
                        }

                        sql = "UPDATE delivery_addressarealv3 SET AreaLV3Code = '" + MySqlHelper.EscapeString(txtCode) + "',AreaLV3Name = '" + MySqlHelper.EscapeString(txtName) + "',AreaLV2ID = " + toSqlIdList(idLv2) + "\r\n"
                            + " ,Soi = '" + MySqlHelper.EscapeString(txtSoi) + "',Moo = '" + MySqlHelper.EscapeString(txtMoo) + "',Address1 = '" + MySqlHelper.EscapeString(txtAddress1) + "',Address2 = '" + MySqlHelper.EscapeString(txtAddress2) + "',District = '" + MySqlHelper.EscapeString(txtDistrict) + "',City = '" + MySqlHelper.EscapeString(txtCity) + "'"
                            + "\r\n ,ProvinceID = " + toSqlIdList(idProvince) + ",ZipCode = '" + MySqlHelper.EscapeString(txtZipCode) + "'"
                            + "\r\n WHERE AreaLV3ID = " + toSqlIdList(idLv3) + ";";

                    }
                    else
                    {
                        // Without isFull the address columns are left as stored, so switching the
                        // setting off does not clear them.
                        sql = "UPDATE delivery_addressarealv3 SET AreaLV3Code = '" + MySqlHelper.EscapeString(txtCode) + "',AreaLV3Name = '" + MySqlHelper.EscapeString(txtName) + "',AreaLV2ID = " + toSqlIdList(idLv2) + " WHERE AreaLV3ID = " + toSqlIdList(idLv3) + ";";
                    }

                    db.sqlExecute(sql, conn);

                    runJavascript = "alert('Edit success.');location.replace('settingDeliveryAddress.aspx?module=lv3&lv1ID=" + toScriptUrlValue(idLv1) + "&lv2ID=" + toScriptUrlValue(idLv2Edit) + "');";
                }
            }
            else
            {
                runJavascript = "alert('Please insert Address Area Level 3 Name');";
            }

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        ScriptManager.RegisterStartupScript(this, this.GetType(), "reference_script", runJavascript, true);
    }

    /// <summary>
    /// Reloads the level-3 view with the same lv1ID and lv2ID filters but without "edit"; the
    /// values go into the URL as read.
    /// </summary>
    protected void btnCancelLv3_Click(object sender, EventArgs e)
    {
        String id = "-1";
        String idLv2 = "-1";

        if (Request.QueryString.Get("lv1ID") != null)
        {
            id = Request.QueryString.Get("lv1ID").ToString();
        }

        if (Request.QueryString.Get("lv2ID") != null)
        {
            idLv2 = Request.QueryString.Get("lv2ID").ToString();
        }

        Response.Redirect("settingDeliveryAddress.aspx?module=lv3&lv1ID=" + id + "&lv2ID=" + idLv2);
    }

    #endregion

    #region createTable

    /// <summary>
    /// Builds the level-1 list as a six-column HTML table string with row numbers from 1, encoded
    /// code and name, and Set, Edit and Delete links.
    /// </summary>
    protected String createDeliveryAddressAreaLV1Table(DataTable rs, int lang)
    {
        String strReturn = "";
        String noResult = "No data.";

        try
        {
            // Language 2 swaps in the alternative no-data text; any other language keeps "No
            // data.".
            if (lang == 2)
            {
                noResult = "ไม่มีข้อมูล";
            }

            strReturn += "<table>";

            strReturn += "<tr class='smallTdHeader' style='min-width: 980px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            strReturn += "<th align='center' style='min-width: 60px;'>#</th>";
            strReturn += "<th align='center' style='min-width: 100px;'>Address Area LV1 Code</th>";
            strReturn += "<th align='center' style='min-width: 150px;'>Address Area LV1 Name</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Area LV2</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Edit</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Delete</th>";
            strReturn += "</tr>";

            if (rs.Rows.Count == 0)
            {
                strReturn += "<tr style='min-width:980px;height: 23px;'>";
                strReturn += "<td colspan='6' align='center'>" + noResult + "</td>";
                strReturn += "</tr>";
            }
            else
            {
                for (int i = 0; i < rs.Rows.Count; i++)
                {
                    strReturn += "<tr>";
                    strReturn += "<td align='center' style='padding-left:10px;'>" + (i + 1) + "</td>";

                    // Stored text is HTML-encoded before it goes into the markup; the numeric ids
                    // in the links below are written as stored.
                    strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rs.Rows[i]["AreaLV1Code"].ToString()) + "</td>";
                    strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rs.Rows[i]["AreaLV1Name"].ToString()) + "</td>";

                    // Set opens the level-2 view filtered to this area, and Edit reopens this view
                    // with the row loaded into the form.
                    strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv2&lv1ID=" + rs.Rows[i]["AreaLV1ID"].ToString() + "'>Set</a></td>";
                    strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv1&edit=" + rs.Rows[i]["AreaLV1ID"].ToString() + "'>Edit</a></td>";
                    // The link carries the session token that Page_Load requires; the confirm
                    // handler stops the navigation when the user declines.
                    strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv1&del=" + rs.Rows[i]["AreaLV1ID"].ToString() + "&token=" + getDeleteToken() + "' OnClick='return confirm(\"Do you want to delete?\");'>Delete</></td>";

                    strReturn += "</tr>";
                }
            }

            strReturn += "</table>";

        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }


        return strReturn;

    }

    /// <summary>
    /// Builds the level-2 list grouped under each row of rsLv1: a header row with the level-1 name,
    /// then that area's level-2 rows, or a no-data row when it has none.
    /// </summary>
    protected String createDeliveryAddressAreaLV2Table(DataTable rs, DataTable rsLv1, int lang)
    {
        String strReturn = "";
        String filter = "";
        String noResult = "No data.";
        DataRow[] rw = null;

        try
        {
            if (lang == 2)
            {
                noResult = "ไม่มีข้อมูล";
            }

            strReturn += "<table>";

            // A back link to the level-1 view, spanning all seven columns.
            strReturn += "<tr><td colspan='7' align='right'><a href='settingDeliveryAddress.aspx?module=lv1'>Area LV1</a></td></tr>";

            strReturn += "<tr class='smallTdHeader' style='min-width: 980px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            strReturn += "<th align='center' style='min-width: 60px;'>#</th>";
            strReturn += "<th align='center' style='min-width: 100px;'>Address Area LV2 Code</th>";
            strReturn += "<th align='center' style='min-width: 150px;'>Address Area LV2 Name</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Set Branch</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Area LV3</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Edit</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Delete</th>";
            strReturn += "</tr>";

            // When there are no level-2 rows at all, one no-data row replaces every group header.
            if (rs.Rows.Count == 0)
            {
                strReturn += "<tr style='min-width:980px;height: 23px;'>";
                strReturn += "<td colspan='7' align='center'>" + noResult + "</td>";
                strReturn += "</tr>";
            }
            else
            {
                for (int j = 0; j < rsLv1.Rows.Count; j++)
                {
                    filter = "AreaLV1ID = " + rsLv1.Rows[j]["AreaLV1ID"].ToString();
                    // DataTable.Select picks this area's level-2 rows out of the full set, keeping
                    // their order.
                    rw = rs.Select(filter);

                    strReturn += "<tr style='min-width:980px;height: 23px; color: White; background-color: #507093;'>";
                    strReturn += "<td colspan='7' align='left'>LV1 : " + HttpUtility.HtmlEncode(rsLv1.Rows[j]["AreaLV1Name"].ToString()) + "</td>";
                    strReturn += "</tr>";

                    // An upper bound of 0 or more means the array has at least one row.
                    if (rw.GetUpperBound(0) >= 0)
                    {
                        for (int i = 0; i < rw.Length; i++)
                        {
                            strReturn += "<tr>";
                            // Numbering restarts at 1 in each level-1 group.
                            strReturn += "<td align='center' style='padding-left:10px;'>" + (i + 1) + "</td>";

                            strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rw[i]["AreaLV2Code"].ToString()) + "</td>";
                            strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rw[i]["AreaLV2Name"].ToString()) + "</td>";
                            
                            // Set Branch opens addDeliveryAddressShopLink.aspx with this level-2
                            // id and its level-1 id; the remaining links return here with the
                            // lv1ID filter kept.
                            strReturn += "<td align='center' style='padding-left:10px;'><a href='addDeliveryAddressShopLink.aspx?id=" + rw[i]["AreaLV2ID"].ToString() + "&lv1ID=" + rsLv1.Rows[j]["AreaLV1ID"].ToString() + "'>Set Branch</a></td>";
                            strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv3&lv1ID=" + rsLv1.Rows[j]["AreaLV1ID"].ToString() + "&lv2ID=" + rw[i]["AreaLV2ID"].ToString() + "'>Set</a></td>";
                            strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv2&lv1ID=" + rsLv1.Rows[j]["AreaLV1ID"].ToString() + "&edit=" + rw[i]["AreaLV2ID"].ToString() + "'>Edit</a></td>";
                            strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv2&lv1ID=" + rsLv1.Rows[j]["AreaLV1ID"].ToString() + "&del=" + rw[i]["AreaLV2ID"].ToString() + "&token=" + getDeleteToken() + "' OnClick='return confirm(\"Do you want to delete?\");'>Delete</></td>";

                            strReturn += "</tr>";
                        }
                    }
                    else
                    {
                        strReturn += "<tr style='min-width:980px;height: 23px;'>";
                        strReturn += "<td colspan='7' align='center'>" + noResult + "</td>";
                        strReturn += "</tr>";
                    }
                }
            }

            strReturn += "</table>";
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }


        return strReturn;
    }

    /// <summary>
    /// Builds the level-3 list grouped by level 1 and then level 2, with seven extra address
    /// columns when isFull is set; lv1ID and lv2ID are only carried into the links.
    /// </summary>
    protected String createDeliveryAddressAreaLV3Table(DataTable rs, DataTable rsLv1, DataTable rsLv2, int lang, String lv1ID, String lv2ID)
    {
        String strReturn = "";
        String filter = "";
        String noResult = "No data.";

        // The number of extra address columns, which widens every colspan: 5 without isFull and 12
        // with it.
        int full = 0;

        DataRow[] rw = null;
        DataRow[] rwLv3 = null;

        try
        {
            if (lang == 2)
            {
                noResult = "ไม่มีข้อมูล";
            }

            if (isFull)
            {
                full = 7;
            }

            strReturn += "<table>";

            // Back links to levels 1 and 2; the level-2 link keeps the current lv1ID.
            strReturn += "<tr><td colspan='" + (5 + full) + "' align='right'><a href='settingDeliveryAddress.aspx?module=lv1'>Area LV1</a>&nbsp;|&nbsp;<a href='settingDeliveryAddress.aspx?module=lv2&lv1ID=" + toHtmlUrlValue(lv1ID) + "'>Area LV2</a></td></tr>";
            
            strReturn += "<tr class='smallTdHeader' style='min-width: 980px; color: White; background-color: " + columnHeaderColor + ";font-weight: bold; height: 40px;'>";
            strReturn += "<th align='center' style='min-width: 60px;'>#</th>";
            strReturn += "<th align='center' style='min-width: 100px;'>Address Area LV3 Code</th>";
            strReturn += "<th align='center' style='min-width: 150px;'>Address Area LV3 Name</th>";

            if (isFull)
            {
                strReturn += "<th align='center' style='min-width: 100px;'>Soi</th>";
                strReturn += "<th align='center' style='min-width: 60px;'>Moo</th>";
                strReturn += "<th align='center' style='min-width: 250px;'>Address</th>";
                strReturn += "<th align='center' style='min-width: 100px;'>District</th>";
                strReturn += "<th align='center' style='min-width: 100px;'>City</th>";
                strReturn += "<th align='center' style='min-width: 100px;'>Province</th>";
                strReturn += "<th align='center' style='min-width: 80px;'>Zip Code</th>";
            }

            strReturn += "<th align='center' style='min-width: 60px;'>Edit</th>";
            strReturn += "<th align='center' style='min-width: 60px;'>Delete</th>";
            strReturn += "</tr>";

            // When there are no level-3 rows at all, a single no-data row is rendered and no group
            // rows appear.
            if (rs.Rows.Count == 0)
            {
                strReturn += "<tr style='min-width:980px;height: 23px;'>";
                strReturn += "<td colspan='" + (5 + full) + "' align='center'>" + noResult + "</td>";
                strReturn += "</tr>";
            }
            else
            {
                // Only level-2 rows inside the filtered rsLv2 count. A level-1 area with none of
                // them there produces no rows at all, not even its header.
                for (int k = 0; k < rsLv1.Rows.Count; k++)
                {
                    filter = "AreaLV1ID = " + rsLv1.Rows[k]["AreaLV1ID"].ToString();
                    rw = rsLv2.Select(filter);

                    if (rw.GetUpperBound(0) >= 0)
                    {
                        for (int j = 0; j < rw.Length; j++)
                        {
                            filter = "AreaLV2ID = " + rw[j]["AreaLV2ID"].ToString();
                            rwLv3 = rs.Select(filter);

                            // The level-1 header is written before its first level-2 group, so it
                            // appears once per area, and only when that area has level-2 rows.
                            if (j == 0)
                            {
                                strReturn += "<tr style='min-width:980px;height: 23px; color: White; background-color: #507093;'>";
                                strReturn += "<td colspan='" + (5 + full) + "' align='left'>LV1 : " + HttpUtility.HtmlEncode(rsLv1.Rows[k]["AreaLV1Name"].ToString()) + "</td>";
                                strReturn += "</tr>";
                            }

                            strReturn += "<tr style='min-width:980px;height: 23px; background-color: " + summaryColor + ";'>";
                            strReturn += "<td colspan='" + (5 + full) + "' align='left'>&nbsp;&nbsp;&nbsp;LV2 : " + HttpUtility.HtmlEncode(rw[j]["AreaLV2Name"].ToString()) + "</td>";
                            strReturn += "</tr>";

                            // A level-2 group with no level-3 rows gets its own no-data row under
                            // the group header.
                            if (rwLv3.GetUpperBound(0) >= 0)
                            {
                                for (int i = 0; i < rwLv3.Length; i++)
                                {
                                    strReturn += "<tr>";
                                    strReturn += "<td align='center' style='padding-left:10px;'>" + (i + 1) + "</td>";

                                    strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["AreaLV3Code"].ToString()) + "</td>";
                                    strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["AreaLV3Name"].ToString()) + "</td>";

                                    if (isFull)
                                    {
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["Soi"].ToString()) + "</td>";
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["Moo"].ToString()) + "</td>";

                                        // Shows Address1 and Address2 joined into one cell,
                                        // matching the form's single address box.
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["Address1"].ToString() + rwLv3[i]["Address2"].ToString()) + "</td>";
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["District"].ToString()) + "</td>";
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["City"].ToString()) + "</td>";
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["ProvinceName"].ToString()) + "</td>";
                                        strReturn += "<td align='left'>" + HttpUtility.HtmlEncode(rwLv3[i]["ZipCode"].ToString()) + "</td>";
                                    }

                                    // Both filters go back into the Edit and Delete links, so
                                    // after an edit or delete the reload shows the same groups.
                                    strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv3&edit=" + rwLv3[i]["AreaLV3ID"].ToString() + "&lv1ID=" + toHtmlUrlValue(lv1ID) + "&lv2ID=" + toHtmlUrlValue(lv2ID) + "'>Edit</a></td>";
                                    strReturn += "<td align='center' style='padding-left:10px;'><a href='settingDeliveryAddress.aspx?module=lv3&del=" + rwLv3[i]["AreaLV3ID"].ToString() + "&lv1ID=" + toHtmlUrlValue(lv1ID) + "&lv2ID=" + toHtmlUrlValue(lv2ID) + "&token=" + getDeleteToken() + "' OnClick='return confirm(\"Do you want to delete?\");'>Delete</></td>";

                                    strReturn += "</tr>";
                                }
                            }
                            else
                            {
                                strReturn += "<tr style='min-width:980px;height: 23px;'>";
                                strReturn += "<td colspan='" + (5 + full) + "' align='center'>" + noResult + "</td>";
                                strReturn += "</tr>";
                            }
                        }
                    }
                }
            }

            strReturn += "</table>";
        }
        catch (Exception ex)
        {
            lbError.Text = ex.Message + " : " + ex.StackTrace;
        }

        // After a failure this is the HTML built so far, possibly without its closing table tag,
        // and lbError holds the error.
        return strReturn;

    }

    #endregion
    
}

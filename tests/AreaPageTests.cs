/*
 * Exercises the three area levels end to end: each test opens the running page through Browser,
 * follows a list row's Edit, Delete or Set link or clicks a form button, then checks the alert,
 * the redirect or script target, and the rows read back through Db. Level-2 rows point at a
 * level-1 ID and level-3 rows at a level-2 ID, so seeds go top down. All tests share one database
 * and one site, which is why Browser.cs turns off parallel test runs.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>The three levels' jobs, through the running page with the shipped settings.</summary>
public class AreaPageTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each one starts from empty area tables.
    /// </summary>
    public AreaPageTests() => Db.Empty();

    private static void SeedLevels()
    {
        // Inserts are positional and follow each table's column order; Zone A hangs under North
        // (ID 1), so South starts with no level-2 children.
        Db.Execute("INSERT INTO delivery_addressarealv1 VALUES (1,'N','North',0,0),(2,'S','South',0,0);"
            + "INSERT INTO delivery_addressarealv2 VALUES (1,1,'ZA','Zone A',0,0);");
    }

    /// <summary>
    /// Pairs alternate name and value: Fields("a","1","b","2") gives a=1 and b=2. A repeated name
    /// keeps its last value, and an odd count throws at pairs[i + 1].
    /// </summary>
    private static Dictionary<string, string> Fields(params string[] pairs)
    {
        var fields = new Dictionary<string, string>();
        for (int i = 0; i < pairs.Length; i += 2)
            fields[pairs[i]] = pairs[i + 1];
        return fields;
    }

    [Fact]
    public void Level1_AddSavesAndListsTheArea()
    {
        var page = new Browser().Open(Browser.PageUrl).Click("btnAdd", Fields("txtAreaLV1Code", "N1", "txtAreaLV1Name", "North"));

        Assert.Equal("Add data success.", page.Alert);
        var rows = Db.Rows("SELECT * FROM delivery_addressarealv1");
        Assert.Equal("North", rows.Rows[0]["AreaLV1Name"]);
        Assert.Equal(1, rows.Rows[0]["AreaLV1ID"]);
        Assert.Contains(">North</td>", page.FollowScript().Html);
    }

    [Fact]
    public void Level1_EditFromTheListSavesAndCancelReturns()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv1");
        var edit = page.Link("North", "Edit");

        Assert.Equal("North", page.Open(edit).Value("txtAreaLV1Name"));
        // Cancel answers with an HTTP redirect back to the level-1 list, which Browser records but
        // does not follow.
        Assert.EndsWith("settingDeliveryAddress.aspx?module=lv1", page.Click("btnCancel").Redirect);

        // The edit form is opened again because Html now holds the redirect response, which has no
        // form to post.
        page.Open(edit).Click("btnEdit", Fields("txtAreaLV1Name", "Far North"));
        Assert.Equal("Edit success.", page.Alert);
        Assert.Equal("Far North", Db.Rows("SELECT AreaLV1Name FROM delivery_addressarealv1 WHERE AreaLV1ID = 1").Rows[0][0]);
    }

    [Fact]
    public void Level1_DeleteIsSoftAndDropsTheRowFromTheList()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv1");
        var delete = page.Link("North", "Delete");

        // Opening only module and del, instead of the list's full Delete href, must change nothing
        // and show no alert.
        Assert.Equal("", page.Open("?module=lv1&del=1").Alert);
        // The Deleted column reads back as sbyte, so the expected value is cast to compare equal.
        Assert.Equal((sbyte)0, Db.Rows("SELECT Deleted FROM delivery_addressarealv1 WHERE AreaLV1ID = 1").Rows[0][0]);

        page.Open(delete);

        Assert.Equal("Delete Success.", page.Alert);
        Assert.DoesNotContain(">North</td>", page.Html);
        Assert.Contains(">South</td>", page.Html);
        // The row is still there with Deleted set, so it leaves the list because of the flag, not
        // because the row is removed.
        Assert.Equal((sbyte)1, Db.Rows("SELECT Deleted FROM delivery_addressarealv1 WHERE AreaLV1ID = 1").Rows[0][0]);
    }

    [Fact]
    public void Level2_AddFromTheSetLinkSavesUnderThatLevel1()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv1");
        page.Open(page.Link("South", "Set"));

        Assert.Equal("2", page.Value("ddListAreaLV1"));
        page.Click("btnAddLv2", Fields("txtAreaLV2Code", "ZB", "txtAreaLV2Name", "Zone B"));
        Assert.Equal("Add data success.", page.Alert);
        Assert.Equal(2, Db.Rows("SELECT AreaLV1ID FROM delivery_addressarealv2 WHERE AreaLV2Name = 'Zone B'").Rows[0][0]);
        // The list puts a header row before each level-1 area's rows, then numbers each row from 1
        // before its code and name.
        Assert.Contains("LV1 : South</td></tr><tr><td align='center' style='padding-left:10px;'>1</td><td align='left'>ZB</td><td align='left'>Zone B</td>", page.FollowScript().Html);
    }

    [Fact]
    public void Level2_EditMovesTheRowAndCancelReturns()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv2");
        var edit = page.Link("Zone A", "Edit");

        Assert.Equal("Zone A", page.Open(edit).Value("txtAreaLV2Name"));
        // Cancel returns to the list filtered by the row's parent, lv1ID=1 for Zone A.
        Assert.EndsWith("settingDeliveryAddress.aspx?module=lv2&lv1ID=1", page.Click("btnCancelLv2").Redirect);

        // Without lv1ID the dropdown holds every level-1 area, so the row can move.
        page.Open("?module=lv2&edit=1").Click("btnEditLv2", Fields("ddListAreaLV1", "2", "txtAreaLV2Name", "Zone Z"));
        Assert.Equal("Edit success.", page.Alert);
        var row = Db.Rows("SELECT * FROM delivery_addressarealv2").Rows[0];
        Assert.Equal(2, row["AreaLV1ID"]);
        Assert.Equal("Zone Z", row["AreaLV2Name"]);
    }

    [Fact]
    public void Level2_DeleteIsSoftAndReturnsToTheGroup()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv2&lv1ID=1");
        page.Open(page.Link("Zone A", "Delete"));

        Assert.Equal("Delete Success.", page.Alert);
        Assert.Contains("location.replace('settingDeliveryAddress.aspx?module=lv2&lv1ID=1')", page.Html);
        Assert.DoesNotContain(">Zone A</td>", page.Html);
        Assert.Equal((sbyte)1, Db.Rows("SELECT Deleted FROM delivery_addressarealv2").Rows[0][0]);
    }

    [Fact]
    public void Level3_AddFromTheSetLinkWritesOnlyTheBaseColumns()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv2");
        page.Open(page.Link("Zone A", "Set"));

        // With isFullAddress off in the shipped web.config, the form's address rows are rendered
        // hidden.
        Assert.Contains("<tr id=\"isFull3\" style=\"display:none;\">", page.Html);
        // txtAddress is posted anyway; Address1 staying empty shows the page writes only code,
        // name and parent in this mode.
        page.Click("btnAddLv3", Fields("txtAreaLV3Code", "R1", "txtAreaLV3Name", "Road 1", "txtAddress", "ignored"));
        Assert.Equal("Add data success.", page.Alert);
        var row = Db.Rows("SELECT * FROM delivery_addressarealv3").Rows[0];
        Assert.Equal(1, row["AreaLV2ID"]);
        Assert.Equal("", row["Address1"]);
        var list = page.FollowScript();
        Assert.Equal(Browser.PageUrl + "?module=lv3&lv1ID=1&lv2ID=1", list.Url.ToString());
        Assert.Contains("LV2 : Zone A</td></tr><tr><td align='center' style='padding-left:10px;'>1</td><td align='left'>R1</td><td align='left'>Road 1</td>", list.Html);
    }

    [Fact]
    public void Level3_EditFromTheListSavesAndCancelReturns()
    {
        SeedLevels();
        // Zone B under South gives the edit a second parent to move to, and Soi is set so the test
        // can check that a default-mode edit leaves it alone.
        Db.Execute("INSERT INTO delivery_addressarealv2 VALUES (2,2,'ZB','Zone B',0,0);"
            + "INSERT INTO delivery_addressarealv3 (AreaLV3ID,AreaLV2ID,AreaLV3Code,AreaLV3Name,Soi) VALUES (1,1,'R1','Road 1','kept');");
        var page = new Browser().Open("?module=lv3&lv1ID=1&lv2ID=1");
        var edit = page.Link("Road 1", "Edit");

        Assert.Equal("Road 1", page.Open(edit).Value("txtAreaLV3Name"));
        Assert.EndsWith("settingDeliveryAddress.aspx?module=lv3&lv1ID=1&lv2ID=1", page.Click("btnCancelLv3").Redirect);

        // Without lv1ID and lv2ID the parent dropdown offers every level-2 area, including Zone B
        // (ID 2).
        page.Open("?module=lv3&edit=1").Click("btnEditLv3", Fields("ddListAreaLV2", "2", "txtAreaLV3Name", "Road 2"));
        Assert.Equal("Edit success.", page.Alert);
        var row = Db.Rows("SELECT * FROM delivery_addressarealv3").Rows[0];
        Assert.Equal(2, row["AreaLV2ID"]);
        Assert.Equal("Road 2", row["AreaLV3Name"]);
        Assert.Equal("kept", row["Soi"]);
    }

    [Fact]
    public void Level3_DeleteIsSoftAndReturnsToTheGroup()
    {
        SeedLevels();
        Db.Execute("INSERT INTO delivery_addressarealv3 (AreaLV3ID,AreaLV2ID,AreaLV3Code,AreaLV3Name) VALUES (1,1,'R1','Road 1');");
        var page = new Browser().Open("?module=lv3&lv1ID=1&lv2ID=1");
        page.Open(page.Link("Road 1", "Delete"));

        Assert.Equal("Delete Success.", page.Alert);
        Assert.Contains("location.replace('settingDeliveryAddress.aspx?module=lv3&lv1ID=1&lv2ID=1')", page.Html);
        Assert.Equal((sbyte)1, Db.Rows("SELECT Deleted FROM delivery_addressarealv3").Rows[0][0]);
    }

    [Fact]
    public void EmptyNameIsRefusedAndNothingIsSaved()
    {
        SeedLevels();
        var browser = new Browser();

        // Click also posts every input the form shows, so the name is sent as the empty form holds
        // it rather than left out.
        Assert.Equal("Please insert Address Area Level 1 Name", browser.Open("?module=lv1").Click("btnAdd", Fields("txtAreaLV1Code", "X")).Alert);
        // The edit form for ID 1 comes filled with North, and the name is then blanked.
        Assert.Equal("Please insert Address Area Level 1 Name", browser.Open("?module=lv1&edit=1").Click("btnEdit", Fields("txtAreaLV1Name", "")).Alert);
        Assert.Equal("Please insert Address Area Level 2 Name", browser.Open("?module=lv2").Click("btnAddLv2").Alert);
        Assert.Equal("Please insert Address Area Level 3 Name", browser.Open("?module=lv3").Click("btnAddLv3").Alert);

        // The count stays 2 only if neither seeded row lost its name or took the code X.
        Assert.Equal(2L, Db.Rows("SELECT COUNT(*) FROM delivery_addressarealv1 WHERE AreaLV1Code <> 'X' AND AreaLV1Name <> ''").Rows[0][0]);
        Assert.Equal(1L, Db.Rows("SELECT COUNT(*) FROM delivery_addressarealv2").Rows[0][0]);
        Assert.Equal(0L, Db.Rows("SELECT COUNT(*) FROM delivery_addressarealv3").Rows[0][0]);
    }

    [Fact]
    public void Level2_WithoutLv1IdListsEveryGroupAndWithOneOnlyThatGroup()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv2");

        Assert.Contains("LV1 : North", page.Html);
        Assert.Contains("LV1 : South", page.Html);
        Assert.Contains("<option value=\"2\">South</option>", page.Html);

        page.Open("?module=lv2&lv1ID=2");
        Assert.DoesNotContain("LV1 : North", page.Html);
        Assert.DoesNotContain("<option value=\"1\">", page.Html);
        // South has no level-2 rows, so its header is followed by a single message row spanning
        // the table's seven columns.
        Assert.Contains("LV1 : South</td></tr><tr style='min-width:980px;height: 23px;'><td colspan='7' align='center'>ไม่มีข้อมูล", page.Html);
    }

    [Fact]
    public void IdsThatAreNotNumberListsMatchNoRow()
    {
        SeedLevels();
        var page = new Browser().Open("?module=lv1");
        // The list's Delete href is reused with its del value replaced by the URL-encoded text 1
        // OR 1=1; no row may be flagged and North must stay listed.
        page.Open(page.Link("North", "Delete").Replace("del=1", "del=" + System.Uri.EscapeDataString("1 OR 1=1")));

        Assert.Equal(0L, Db.Rows("SELECT COUNT(*) FROM delivery_addressarealv1 WHERE Deleted = 1").Rows[0][0]);
        Assert.Contains(">North</td>", page.Html);

        page.Open("?module=lv2&lv1ID=1x");
        // A non-numeric lv1ID leaves the dropdown on its -1 placeholder and lists no group.
        Assert.Contains("<option selected=\"selected\" value=\"-1\">No default data.</option>", page.Html);
        Assert.DoesNotContain("LV1 :", page.Html);
    }

    [Fact]
    public void Level3_ListGroupsOnlyLevel1AreasWithLevel2ChildrenAndFollowsTheFilters()
    {
        SeedLevels();
        // East gets Zone E and, under it, Road 2, while Road 1 sits under Zone A; South has no
        // level-2 child.
        Db.Execute("INSERT INTO delivery_addressarealv1 VALUES (3,'E','East',0,0);"
            + "INSERT INTO delivery_addressarealv2 VALUES (2,3,'ZE','Zone E',0,0);"
            + "INSERT INTO delivery_addressarealv3 (AreaLV3ID,AreaLV2ID,AreaLV3Code,AreaLV3Name) VALUES (1,1,'R1','Road 1'),(2,2,'R2','Road 2');");
        var page = new Browser().Open("?module=lv3");

        Assert.Contains("LV1 : North", page.Html);
        Assert.Contains("LV1 : East", page.Html);
        // South, which has no level-2 child, forms no group in the level-3 list.
        Assert.DoesNotContain("LV1 : South", page.Html);
        Assert.Contains(">Road 1</td>", page.Html);

        // Filtering on East and Zone E hides North's rows and limits the level-2 dropdown to
        // East's children.
        page.Open("?module=lv3&lv1ID=3&lv2ID=2");
        Assert.DoesNotContain("LV1 : North", page.Html);
        Assert.DoesNotContain(">Road 1</td>", page.Html);
        Assert.Contains(">Road 2</td>", page.Html);
        Assert.Contains("<option value=\"2\">Zone E</option>", page.Html);
        Assert.DoesNotContain("Zone A</option>", page.Html);
    }
}

/*
 * Runs level-3 tests with full-address mode on. FullAddressSetting is an xUnit class fixture:
 * built once before the first test of FullAddressTests, it flips isFullAddress from false to true
 * in src/web.config and restarts the site, and on disposal it writes the saved text back and
 * restarts again. FullAddressTests reseeds one level-1 and one level-2 area before each test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// Turns isFullAddress on in src/web.config for the tests of this class, and puts the file back
/// as it was when they end, pass or fail. The web server is restarted on each change, as Mono
/// does not always pick up a change to web.config while it runs.
/// </summary>
public class FullAddressSetting : IDisposable
{
    /// <summary>
    /// Four directories up from the test output folder; web.config and run.sh are found from there.
    /// </summary>
    private static readonly string root = Path.Combine(AppContext.BaseDirectory, "../../../../");
    private static readonly string path = Path.Combine(root, "src/web.config");
    /// <summary>
    /// Read before any write, so Dispose can restore the file exactly.
    /// </summary>
    private readonly string original = File.ReadAllText(path);

    public FullAddressSetting()
    {
        try
        {
            // Only the exact text key="isFullAddress" value="false" is replaced; if the file
            // differs, it is written back unchanged.
            File.WriteAllText(path, original.Replace("key=\"isFullAddress\" value=\"false\"", "key=\"isFullAddress\" value=\"true\""));
            RestartWebServer();
        }
        catch
        {
            // A constructor that throws yields no fixture to dispose, so the file is restored here
            // before the error goes on.
            Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        File.WriteAllText(path, original);
        RestartWebServer();
    }

    private static void RestartWebServer()
    {
        // The call blocks until run.sh restart ends, and the test fails unless it exits with code
        // 0.
        using (var run = Process.Start(Path.Combine(root, "run.sh"), "restart"))
        {
            run.WaitForExit();
            Assert.Equal(0, run.ExitCode);
        }
    }
}

/// <summary>Level 3 in full-address mode, through the running page.</summary>
public class FullAddressTests : IClassFixture<FullAddressSetting>
{
    public FullAddressTests()
    {
        Db.Empty();
        Db.Execute("INSERT INTO delivery_addressarealv1 VALUES (1,'N','North',0,0);"
            + "INSERT INTO delivery_addressarealv2 VALUES (1,1,'ZA','Zone A',0,0);");
    }

    [Fact]
    public void Level3_ShowsTheAddressRowsProvincesAndColumns()
    {
        var page = new Browser().Open("?module=lv3");

        // All seven isFull rows carry no display:none, unlike the hidden rows in default mode.
        for (int i = 1; i <= 7; i++)
            Assert.Contains("<tr id=\"isFull" + i + "\">", page.Html);
        Assert.Contains("<option value=\"2\">เชียงใหม่</option>", page.Html);
        Assert.DoesNotContain("Chiang Mai", page.Html);
        Assert.Contains(">Soi</th><th align='center' style='min-width: 60px;'>Moo</th><th align='center' style='min-width: 250px;'>Address</th><th align='center' style='min-width: 100px;'>District</th><th align='center' style='min-width: 100px;'>City</th><th align='center' style='min-width: 100px;'>Province</th><th align='center' style='min-width: 80px;'>Zip Code</th>", page.Html);
    }

    [Fact]
    public void Level3_AddSplitsTheAddressAt250AndListsItJoined()
    {
        // 300 characters, 250 of a then 50 of b, so the text crosses the split point.
        var address = new string('a', 250) + new string('b', 50);
        var page = new Browser().Open("?module=lv3&lv1ID=1&lv2ID=1").Click("btnAddLv3", new Dictionary<string, string>
        {
            ["txtAreaLV3Code"] = "R1", ["txtAreaLV3Name"] = "Road 1", ["txtSoi"] = "Soi 5", ["txtMoo"] = "Moo 2", ["txtAddress"] = address,
            ["txtDistrict"] = "Bang Rak", ["txtCity"] = "Silom", ["ddListProvince"] = "3", ["txtZipCode"] = "10500",
        });

        Assert.Equal("Add data success.", page.Alert);
        var row = Db.Rows("SELECT * FROM delivery_addressarealv3").Rows[0];
        // Address1 takes the first 250 characters and Address2 the remaining 50, and the list
        // shows them joined again.
        Assert.Equal(address.Substring(0, 250), row["Address1"]);
        Assert.Equal(address.Substring(250), row["Address2"]);
        Assert.Equal(3, row["ProvinceID"]);
        // Province ID 3 chosen in the dropdown is listed by its Thai name.
        Assert.Contains("<td align='left'>Road 1</td><td align='left'>Soi 5</td><td align='left'>Moo 2</td><td align='left'>" + address + "</td><td align='left'>Bang Rak</td><td align='left'>Silom</td><td align='left'>ภูเก็ต</td><td align='left'>10500</td>", page.FollowScript().Html);
    }

    [Fact]
    public void Level3_EditFillsTheFormAndOverwritesEveryAddressField()
    {
        // Positional insert of a full row: Address1 holds 250 a, Address2 holds bb, and the
        // province is 2.
        Db.Execute("INSERT INTO delivery_addressarealv3 VALUES (1,1,'R1','Road 1','Soi 5','Moo 2','" + new string('a', 250) + "','bb','Bang Rak','Silom',2,0,'10500',0,0);");
        var page = new Browser().Open("?module=lv3&lv1ID=1&lv2ID=1");
        page.Open(page.Link("Road 1", "Edit"));

        // The form joins the two columns into one 252-character address.
        Assert.Equal(new string('a', 250) + "bb", page.Value("txtAddress"));
        Assert.Equal("2", page.Value("ddListProvince"));
        Assert.Equal("Moo 2", page.Value("txtMoo"));

        // Only these fields change; the rest are posted as the form prefilled them.
        page.Click("btnEditLv3", new Dictionary<string, string> { ["txtSoi"] = "Soi 9", ["txtMoo"] = "", ["txtAddress"] = "1 Main Road" });
        Assert.Equal("Edit success.", page.Alert);
        var row = Db.Rows("SELECT * FROM delivery_addressarealv3").Rows[0];
        Assert.Equal("Soi 9", row["Soi"]);
        Assert.Equal("", row["Moo"]);
        Assert.Equal("1 Main Road", row["Address1"]);
        // The 11-character address fits in Address1, so Address2 is overwritten with an empty
        // string.
        Assert.Equal("", row["Address2"]);
        // District was posted unchanged from the form, so it keeps its value.
        Assert.Equal("Bang Rak", row["District"]);
    }
}

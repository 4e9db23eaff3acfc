using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the running page as a browser does: keeps the session cookie, posts the form with its
/// hidden fields, its current input values and the clicked button, and reads the page's scripts.
/// </summary>
public class Browser
{
    public const string PageUrl = "http://127.0.0.1:8089/settingDeliveryAddress.aspx";

    private readonly HttpClient client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

    public Uri Url { get; private set; }
    public string Html { get; private set; }
    public string Redirect { get; private set; }

    public Browser Open(string url)
    {
        Url = new Uri(Url ?? new Uri(PageUrl), url);
        return Read(client.GetAsync(Url).Result);
    }

    /// <summary>Posts the form as shown, with the given fields changed, as a click on the button.</summary>
    public Browser Click(string button, Dictionary<string, string> changes = null)
    {
        var form = Fields();
        foreach (var change in changes ?? new Dictionary<string, string>())
            form[change.Key] = change.Value;
        form[button] = "x";
        var action = WebUtility.HtmlDecode(Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
        Url = new Uri(Url, action);
        return Read(client.PostAsync(Url, new FormUrlEncodedContent(form)).Result);
    }

    /// <summary>Follows the page's location.replace script, as the browser does after the alert.</summary>
    public Browser FollowScript() => Open(Match(@"location\.replace\('([^']*)'\)"));

    public string Alert => Match(@"alert\('([^']*)'\)");

    public string Value(string name) => Fields()[name];

    /// <summary>The href of the link with this text in the table row that shows rowText.</summary>
    public string Link(string rowText, string linkText)
    {
        var row = Html.Split("<tr").First(r => r.Contains(">" + rowText + "</td>"));
        return Regex.Match(row, "<a href='([^']*)'[^>]*>" + linkText + "<").Groups[1].Value;
    }

    public Dictionary<string, string> Fields()
    {
        var fields = new Dictionary<string, string>();
        foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
        {
            var attributes = Regex.Matches(input.Value, "(\\w+)=\"([^\"]*)\"").ToDictionary(a => a.Groups[1].Value, a => WebUtility.HtmlDecode(a.Groups[2].Value));
            if (attributes["type"] != "submit")
                fields[attributes["name"]] = attributes.GetValueOrDefault("value", "");
        }
        foreach (Match select in Regex.Matches(Html, "<select name=\"(\\w+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[2].Value, "<option( selected=\"selected\")? value=\"([^\"]*)\"");
            var chosen = options.FirstOrDefault(o => o.Groups[1].Success) ?? options.FirstOrDefault();
            if (chosen != null)
                fields[select.Groups[1].Value] = WebUtility.HtmlDecode(chosen.Groups[2].Value);
        }
        return fields;
    }

    private Browser Read(HttpResponseMessage response)
    {
        Html = response.Content.ReadAsStringAsync().Result;
        Redirect = response.Headers.Location?.ToString();
        Assert.True(response.IsSuccessStatusCode || Redirect != null, Html);
        return this;
    }

    private string Match(string pattern) => Regex.Match(Html, pattern, RegexOptions.Singleline).Groups[1].Value;
}

/// <summary>Reads and resets the page's tables through the same database the site uses.</summary>
public static class Db
{
    private const string ConnectionString = "Server=127.0.0.1;Port=3306;Database=delivery_settings;Uid=delivery;Pwd=delivery;CharSet=utf8mb4;SslMode=Disabled";

    public static DataTable Rows(string sql)
    {
        using var conn = new MySqlConnection(ConnectionString);
        var rows = new DataTable();
        new MySqlDataAdapter(sql, conn).Fill(rows);
        return rows;
    }

    public static void Execute(string sql)
    {
        using var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        new MySqlCommand(sql, conn).ExecuteNonQuery();
    }

    public static void Empty() => Execute("DELETE FROM delivery_addressarealv1; DELETE FROM delivery_addressarealv2; DELETE FROM delivery_addressarealv3;");
}

// Drives the running page (sh start.sh) over HTTP as a browser does. Each test sets up its own rows;
// the tests of one class run one at a time, so they share the database safely.
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;
using Xunit;

public class PageTests
{
    const string Url = "http://127.0.0.1:8080/settingKDSTableZone.aspx";
    const string Db = "Server=127.0.0.1;Port=3306;Database=pos;Uid=root;Pwd=;CharSet=utf8mb4;SslMode=Disabled";
    /// <summary>
    /// xUnit builds a new PageTests for each test, so each test gets its own client and a fresh run
    /// of the constructor.
    /// </summary>
    readonly HttpClient web = new HttpClient();

    public PageTests()
    {
        // Empties the five tables and leaves one property row with HeadOrBranch 1;
        // ErrorsAreShownInLbError later removes that row to make the page fail.
        Exec("DELETE FROM productlevel; DELETE FROM computername; DELETE FROM tablezone; DELETE FROM kds_kdsidbytablezone;"
            + " DELETE FROM property; INSERT INTO property (HeadOrBranch) VALUES (1)");
    }

    static long Exec(string sql, params object[] values)
    {
        using var conn = new MySqlConnection(Db);
        conn.Open();
        var cmd = new MySqlCommand(sql, conn);
        for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
        cmd.ExecuteNonQuery();
        return cmd.LastInsertedId;
    }

    /// <summary>
    /// Renders the mapping table as "zone:from&gt;to" entries in ZoneID order joined by spaces, so
    /// a test can compare the whole table with one string; no rows gives an empty string.
    /// </summary>
    static string Mappings()
    {
        using var conn = new MySqlConnection(Db);
        conn.Open();
        var rows = new List<string>();
        using var reader = new MySqlCommand("SELECT ZoneID, FromKDSID, ToKDSID FROM kds_kdsidbytablezone ORDER BY ZoneID", conn).ExecuteReader();
        while (reader.Read()) rows.Add($"{reader[0]}:{reader[1]}>{reader[2]}");
        return string.Join(" ", rows);
    }

    static long Shop(string code) => Exec("INSERT INTO productlevel (ProductLevelCode, ProductLevelName) VALUES (@p0, @p1)", code, "ร้าน " + code);
    /// <summary>
    /// Type defaults to 3 and Deleted to 0; the first test adds a type 1 row and a deleted row to
    /// check that neither appears among a shop's KDS options.
    /// </summary>
    static long Kds(string name, long shop, int type = 3, int deleted = 0) =>
        Exec("INSERT INTO computername (ComputerName, ComputerType, ProductLevelID, Deleted) VALUES (@p0, @p1, @p2, @p3)", name, type, shop, deleted);
    static long Zone(string name, long shop) => Exec("INSERT INTO tablezone (ZoneName, ShopID) VALUES (@p0, @p1)", name, shop);
    /// <summary>
    /// Binds by column order, so the table's columns must be zone, from KDS and to KDS, the order
    /// Mappings reads them in.
    /// </summary>
    static void Map(long zone, long from, long to) => Exec("INSERT INTO kds_kdsidbytablezone VALUES (@p0, @p1, @p2)", zone, from, to);

    string Get(string query = "") => web.GetStringAsync(Url + query).Result;

    // Posts the page's form back with the given fields, as the browser does for a Save or a shop change.
    string PostBack(string page, params (string name, object value)[] fields)
    {
        // Copies the hidden state fields from the page last fetched, so each post must be given
        // the page from the Get just before it; repeated field names stay as separate pairs, which
        // is how several rows post together.
        var form = new[] { "__VIEWSTATE", "__EVENTVALIDATION" }
            .Select(name => KeyValuePair.Create(name, Regex.Match(page, $"id=\"{name}\" value=\"([^\"]*)\"").Groups[1].Value))
            .Concat(fields.Select(f => KeyValuePair.Create(f.name, f.value.ToString())));
        return web.PostAsync(Url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    /// <summary>
    /// One table row's fields: hdRowID is the shop ID and zone ID joined by an underscore, and -99
    /// as a KDS value means nothing is chosen.
    /// </summary>
    static (string, object)[] Row(long shop, long zone, object from, object to) =>
        new (string, object)[] { ("hdRowID", $"{shop}_{zone}"), ("ddListFromKDS", from), ("ddListToKDS", to) };

    /// <summary>
    /// Expected dropdown markup, with the -99 placeholder always placed before the KDS options.
    /// </summary>
    static string Select(string name, params string[] options) =>
        $"<select name='{name}' style='width:100px;'><option value='-99'>--Select KDS--</option>{string.Concat(options)}</select>";

    /// <summary>
    /// Singleline lets the lazy match cross line breaks inside the span.
    /// </summary>
    static string LbError(string page) => Regex.Match(page, "<span id=\"lbError\"[^>]*>(.*?)</span>", RegexOptions.Singleline).Groups[1].Value;

    [Fact]
    public void OpenPageGroupsZonesByShopOfferingThatShopsKdsWithSavedChoicesSelected()
    {
        long a = Shop("A01"), b = Shop("B01");
        long k1 = Kds("KDS-A1", a), k2 = Kds("KDS-A2", a);
        Kds("POS-A", a, type: 1);
        // Only KDS-A1 and KDS-A2 should be offered for shop A: the type 1 row, the deleted row and
        // shop B's KDS are all left out.
        Kds("KDS-OLD", a, deleted: 1);
        Kds("KDS-B", b);
        long zoneA = Zone("ZoneA", a);
        Zone("ZoneB", b);
        // ZoneA maps from KDS-A2 to KDS-A1, so the From list marks k2 selected and the To list
        // marks k1.
        Map(zoneA, k2, k1);

        string page = Get();

        Assert.Contains("<option value=\"-1\">-- All Shop --</option>", page);
        Assert.Contains($"<option value=\"{b}\">B01 : ร้าน B01</option>", page);
        int[] order = new[] { "Shop : A01 ร้าน A01", ">ZoneA<", "Shop : B01 ร้าน B01", ">ZoneB<" }.Select(s => page.IndexOf(s)).ToArray();
        // Positions must be found and ascending; a missing text gives -1, which sorts before
        // order[0] and fails the check, e.g. 120,300,500,-1.
        Assert.True(order[0] >= 0 && order.SequenceEqual(order.OrderBy(i => i)), string.Join(",", order));
        Assert.Contains(Select("ddListFromKDS", $"<option value='{k1}' >KDS-A1</option>", $"<option value='{k2}' selected>KDS-A2</option>")
            + "</td><td align='left' valign='top'>"
            + Select("ddListToKDS", $"<option value='{k1}' selected>KDS-A1</option>", $"<option value='{k2}' >KDS-A2</option>"), page);
        Assert.Contains("id=\"btnSave1\"", page);
    }

    [Fact]
    public void OpenPageWithoutZonesSaysNoDataAndHidesSave()
    {
        Kds("KDS-A1", Shop("A01"));

        string page = Get();

        Assert.Contains("<td colspan='4' align='center'>ไม่มีข้อมูล</td>", page);
        Assert.DoesNotContain("btnSave", page);
    }

    [Fact]
    public void ChoosingAShopListsOnlyItsZones()
    {
        long a = Shop("A01"), b = Shop("B01");
        Zone("ZoneA", a);
        Zone("ZoneB", b);

        // Naming ddListShop as __EVENTTARGET posts back as the dropdown's change would.
        string page = PostBack(Get(), ("__EVENTTARGET", "ddListShop"), ("ddListShop", b));

        Assert.Contains(">ZoneB<", page);
        Assert.DoesNotContain("ZoneA", page);
    }

    [Fact]
    public void SaveReplacesThePostedZonesRowsAndClearsThemWhenNothingIsChosen()
    {
        long a = Shop("A01");
        long k1 = Kds("K1", a), k2 = Kds("K2", a);
        long z1 = Zone("Z1", a), z2 = Zone("Z2", a), z3 = Zone("Z3", a);
        Map(z1, k1, k1);
        Map(z2, k1, k2);
        Map(z3, k2, k2);

        // Z1 changes to K2>K1, Z2 has no From KDS so its row goes, and Z3 is posted unchanged,
        // giving the two rows checked below.
        string page = PostBack(Get(), new[] { ("ddListShop", (object)"-1"), ("btnSave1", "Save") }
            .Concat(Row(a, z1, k2, k1)).Concat(Row(a, z2, -99, k2)).Concat(Row(a, z3, k2, k2)).ToArray());

        Assert.Contains("alert('แก้ไขข้อมูลสำเร็จ');window.location.href='settingKDSTableZone.aspx?page=1';", page);
        string saved = $"{z1}:{k2}>{k1} {z3}:{k2}>{k2}";
        Assert.Equal(saved, Mappings());

        // Z3 now has a From KDS but no To KDS and is cleared too, so a row survives only when both
        // lists are chosen.
        page = PostBack(Get(), new[] { ("ddListShop", (object)"-1"), ("btnSave2", "Save") }
            .Concat(Row(a, z1, -99, -99)).Concat(Row(a, z2, -99, -99)).Concat(Row(a, z3, k1, -99)).ToArray());

        Assert.Contains("alert('แก้ไขข้อมูลสำเร็จ')", page);
        Assert.Equal("", Mappings());
    }

    [Fact]
    public void PagesShow150ZonesEachWithBlocksOfFivePageLinks()
    {
        // Adds 751 zones, Zone0001 to Zone0751, to one shop; the four-digit padding gives the
        // exact names the checks below look for.
        Exec("INSERT INTO tablezone (ZoneName, ShopID) SELECT CONCAT('Zone', LPAD(seq, 4, '0')), @p0 FROM seq_1_to_751", Shop("A01"));
        const string link = "<a href='settingKDSTableZone.aspx?page=";

        // At 150 zones a page, page 2 holds Zone0151 to Zone0300, and 751 zones make 6 pages, the
        // last holding only Zone0751.
        string page = Get("?page=2");

        Assert.Contains(">Zone0151<", page);
        Assert.Contains(">Zone0300<", page);
        Assert.DoesNotContain(">Zone0150<", page);
        Assert.DoesNotContain(">Zone0301<", page);
        // Page 2 sits in the first block of five links, so it shows no first link and an unlinked
        // current number, and both ... and last jump to page 6.
        Assert.Contains($">1</a> 2 {link}3' onClick='submitForm();'>3</a>", page);
        Assert.Contains($"{link}6' onClick='submitForm();'> ...</a>{link}6' onClick='submitForm();'> last</a>", page);
        Assert.DoesNotContain("first", page);

        page = Get("?page=6");

        Assert.Contains(">Zone0751<", page);
        // Page 6 opens the second block: first goes to page 1, ... goes back to page 5, and the
        // current page is plain text.
        Assert.Contains($"{link}1' onClick='submitForm();'>first </a>{link}5' onClick='submitForm();'>... </a>6</td>", page);
    }

    [Fact]
    public void ErrorsAreShownInLbError()
    {
        Zone("Z1", Shop("A01"));

        // A page value that is not a number brings an error message mentioning format into
        // lbError.
        Assert.Contains("format", LbError(Get("?page=abc")));

        Exec("DELETE FROM property");

        // The error shown then names position 0, the first row of the now empty property table.
        Assert.Contains("position 0", LbError(Get()));
    }
}

/*
 * Checks AppData's row readers, its stream catalogue parsing and its HTML stripping, each in a
 * fresh AppRun. The readers take either an explicit item index or a shared counter that
 * InitArrayCounter restarts. Catalogue rows built by Row go through SetStreamData, and a theme row
 * goes through SetSpecData, before the resulting entries are inspected.
 */
using System.Linq;
using Xunit;

public class AppDataTests
{
    /// <summary>
    /// Every test parses its JSON through this one helper, so all inputs use the same constructor
    /// arguments.
    /// </summary>
    static JSONObject J(string json) => new JSONObject(json, -2, true, true);

    // A catalogue row in get_lecture.php's order, with the "CCSSTT" category last.
    static string Row(string idx, string title, string cat) =>
        $"[\"{idx}\",\"{title}\",\"c\",\"s\",\"\",\"\",\"\",5,\"\",\"t0\",\"t1\",\"Y\",\"y\",\"N\",\"\",\"a\",\"1:00\",\"\",\"\",\"\",\"g\",{cat}]";

    [Fact]
    public void ReadersTakeIndexedOrCountedItemsWithDefaults()
    {
        using var run = new AppRun();
        var a = run.App;
        // Items: 0 a string, 1 a number, 2 null, 3 to 5 the flags "Y", "y" and "N", 6 the number
        // 95, 7 true; index 8 is past the end.
        var row = J("[\"x\", 7, null, \"Y\", \"y\", \"N\", 95, true]");
        Assert.Equal("x", a._STR_A(row, 0));
        // The string reader gives "" for a number and for null, and the number and bool readers
        // give 0 or false past the end.
        Assert.Equal("", a._STR_A(row, 1));
        Assert.Equal("", a._STR_A(row, 2));
        Assert.Equal(7, a._INT_A(row, 1));
        Assert.Equal(0, a._INT_A(row, 8));
        Assert.Equal(7L, a._LON_A(row, 1));
        Assert.Equal(95f, a._FLT_A(row, 6));
        Assert.Equal(0f, a._FLT_A(row, 8));
        Assert.True(a._BOL_A(row, 7));
        Assert.False(a._BOL_A(row, 8));
        // The expected results read "Y" and "y" as true, and "N" and a non-flag string such as "x"
        // as false.
        Assert.Equal(new[] { true, true, false, false }, new[] { 3, 4, 5, 0 }.Select(i => a._BOY_A(row, i)));

        // With the counter restarted, each reader called without an index takes the next item, so
        // the calls below walk items 0 to 7 in order.
        a.InitArrayCounter();
        Assert.Equal("x", a._STR_A(row));
        Assert.Equal(7, a._INT_A(row));
        Assert.Equal("", a._STR_A(row));
        Assert.True(a._BOY_A(row));
        Assert.True(a._BOY_A(row));
        Assert.False(a._BOY_A(row));
        Assert.Equal(95, a._INT_A(row));
        Assert.True(a._BOL_A(row));
    }

    [Fact]
    public void StreamRowsReadFlagsValuesAndCategoryDigits()
    {
        using var run = new AppRun();
        var a = run.App;
        a.streamData.Clear();
        // The expected keys show that the duplicate idx "1", the empty idx, the two-item row and
        // the row with category "ab0000" add nothing, and that insertion order is kept.
        a.SetStreamData(J("[" + string.Join(",",
            Row("1", "<strong>A</strong>&nbsp;1", "\"020305\""),
            Row("2", "B", "\"12\""),
            Row("3", "C", "null"),
            Row("4", "D", "\"ab0000\""),
            Row("1", "dup", "\"040000\""),
            Row("", "no idx", "\"010000\""),
            "[\"5\",\"short\"]") + "]"));

        Assert.Equal(new[] { "1", "2", "3" }, a.streamData.Keys);
        var s = a.streamData["1"];
        // The strong tag becomes b, and &nbsp; becomes a space.
        Assert.Equal("<b>A</b> 1", s.title);
        // "020305" splits into the two-digit numbers 2, 3 and 5, while a too-short "12" and a null
        // category both come out as 10, 0, 0.
        Assert.Equal(new[] { 2, 3, 5 }, s.category);
        // Flags come from row items 11 to 14 ("Y", "y", "N", ""), values from items 15 to 20,
        // viewCount from item 7 and updateTime from item 10.
        Assert.Equal(new[] { true, true, false, false }, s.flags);
        Assert.Equal(new[] { "a", "1:00", "", "", "", "g" }, s.values);
        Assert.Equal(5, s.viewCount);
        Assert.Equal("t1", s.updateTime);
        Assert.Equal(new[] { 10, 0, 0 }, a.streamData["2"].category);
        Assert.Equal(new[] { 10, 0, 0 }, a.streamData["3"].category);

        // A theme_data row reads its category from its first item, in the same two-digit way.
        a.SetSpecData(J("{\"theme_data\":[[\"030201\",\"T\"]]}"));
        Assert.Equal(new[] { 3, 2, 1 }, Assert.Single(a.themeData).category);
    }

    [Fact]
    public void StripHtmlKeepsTextAndBoldAndDropsLayoutTags()
    {
        using var run = new AppRun();
        var a = run.App;
        Assert.Equal("plain", a.StripHTML("plain"));
        // Expected: &nbsp; becomes a space, both br forms become newlines, and p and hr are
        // dropped.
        Assert.Equal("a b\nc\nd", a.StripHTML("<p>a&nbsp;b<br />c<br>d</p><hr />"));
        Assert.Equal("<b>x</b>", a.StripHTML("<div><span><strong>x</strong></span></div>"));
        // Expected: font, span and div tags are dropped with their attributes, while b and i are
        // kept.
        Assert.Equal("red text", a.StripHTML("<font color=\"red\">red</font> <span style=\"s\">text</span>"));
        Assert.Equal("<i>k</i> q", a.StripHTML("<i>k</i> <div class=\"c\">q</div>"));
        Assert.Equal("w", a.StripHTML("<font size=\"2\"><font color=\"red\">w</font></font>"));
    }
}

// Stand-in for the hidden-value tables (Bits, ResourceStrings, StringTable) that the shipped code
// read its own numbers and strings from. Nothing is decoded: each lookup returns a placeholder made
// from its id (the id itself, or the id as text).
public static class Bits
{
    public static int Get(int id) => id;

    public static int oy(int id) => id;
}

public static class ResourceStrings
{
    public static string GetCachedString(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

public static class StringTable
{
    public static string LookupString(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

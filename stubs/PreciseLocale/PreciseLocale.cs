// Stand-in for the PreciseLocale plug-in (a device query): the region of the current culture.
using System;
using System.Globalization;

public static class PreciseLocale
{
    public static string GetRegion()
    {
        try { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        catch (ArgumentException) { return "US"; }
    }
}

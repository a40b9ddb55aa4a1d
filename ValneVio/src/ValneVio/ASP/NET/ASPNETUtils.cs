/*
 * Builds a sorted list of Value/Text pairs from every region that the runtime's specific cultures
 * map to, with the three-letter ISO region code as Value and the English name as Text.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ValneVio.ASP.NET
{
    public class ASPNETUtils
    {
        public ASPNETUtils()
        {
        }

        public static List<DDLStructure> GetCountries()
        {
            // Several cultures share one region, for example en-US and es-US. Distinct drops the
            // repeats because the struct's default equality compares both fields, and OrderBy then
            // sorts by Text.
            return CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                     .Select(a => new RegionInfo(a.Name))
                     .Select(a => new DDLStructure { Value = a.ThreeLetterISORegionName, Text = a.EnglishName })
                     .Distinct()
                     .OrderBy(a => a.Text)
                     .ToList();
        }

        public struct DDLStructure
        {
            private string _value;
            private string _text;

            public string Value
            {
                get { return _value; }
                set { _value = value; }
            }

            public string Text
            {
                get { return _text; }
                set { _text = value; }
            }
        }
    }
}

/*
 * Describes the LED strip chip types known to this code. It says which types use four bytes per
 * colour, which belong to the LEC2Types and LSSSPITypes groups, and the display name of each. The
 * group properties build a new list on every read, so callers may change the result freely. Names,
 * by contrast, hands out one shared dictionary.
 */
using System;
using System.Collections.Generic;


namespace ValneVio.LEDNET3
{
    public static class StripType
    {
        /// <summary>
        /// Returns 4 for types in RGBWTypes and 3 for every other value, Unknown included. Each
        /// call builds a fresh list for the lookup.
        /// </summary>
        public static byte GetBytesPerColor(AvTypes t)
        {
            if (RGBWTypes.Contains(t))
                return 4;

            return 3;
        }

        public static List<AvTypes> RGBWTypes
        {
            get
            {
                return new List<AvTypes> { 
                    AvTypes.WS2811_RGBW, 
                    AvTypes.SOLTETIX_RGBW, 
                    AvTypes.DMX_RGBW,
                    AvTypes.STRIP_TM1814
                };
            }
        }

        /// <summary>
        /// Every member here also appears, in the same order, at the start of LSSSPITypes.
        /// </summary>
        public static List<AvTypes> LEC2Types
        {
            get
            {
                return new List<AvTypes> { 
                    AvTypes.D705Normal,
                    AvTypes.STRIP_APA102_65536, 
                    AvTypes.TM1809HighSpeed,
                    AvTypes.TM1809LowSpeed,
                    AvTypes.SM16716,
                    AvTypes.WS2801_3x8bit,
                    AvTypes.APA102,
                    AvTypes.APA102_double
                };
            }
        }
        
        /// <summary>
        /// Includes two of the RGBW types, WS2811_RGBW and STRIP_TM1814, but none of the SOLTETIX,
        /// DMX or LD1510 types.
        /// </summary>
        public static List<AvTypes> LSSSPITypes
        {
            get
            {
                return new List<AvTypes> { 
                    AvTypes.D705Normal,
                    AvTypes.STRIP_APA102_65536, 
                    AvTypes.TM1809HighSpeed,
                    AvTypes.TM1809LowSpeed,
                    AvTypes.SM16716,
                    AvTypes.WS2801_3x8bit,
                    AvTypes.APA102,
                    AvTypes.APA102_double,
                    AvTypes.UCS9812,
                    AvTypes.MBI6120,
                    AvTypes.LPD8806,
                    AvTypes.TM1829_H,
                    AvTypes.TM1829_L,
                    AvTypes.WS2811_RGBW,
                    AvTypes.STRIP_TM1914_H, 
                    AvTypes.STRIP_TM1914_L,
                    AvTypes.STRIP_PL9823, 
                    AvTypes.STRIP_TM1814
                };
            }
        }
        
       /// <summary>
       /// Has an entry for every AvTypes member except Unknown, so looking up Unknown through the
       /// indexer throws KeyNotFoundException. Display names do not always match member names:
       /// APA102 shows as APA102_480k, while STRIP_APA102_65536 shows as APA102.
       /// </summary>
       static Dictionary<AvTypes, string> dictNames = new Dictionary<AvTypes, string>
        {
            { AvTypes.D705Normal, "D705 Strip" },
            { AvTypes.STRIP_APA102_65536, "APA102" },
            { AvTypes.TM1809HighSpeed, "TM1809H" },
            { AvTypes.TM1809LowSpeed, "TM1809L" },
            { AvTypes.SM16716, "SM16716" },
            { AvTypes.WS2801_3x8bit, "WS2801_965k" },
            { AvTypes.APA102, "APA102_480k" },
            { AvTypes.APA102_double, "APA102_1.1Mhz" },

            { AvTypes.UCS9812, "UCS9812" },
            { AvTypes.MBI6120, "MBI6120" },
            { AvTypes.LPD8806, "LPD8806" },
            { AvTypes.TM1829_H, "TM1829_H" },
            { AvTypes.TM1829_L, "TM1829_L" },
            { AvTypes.WS2811_RGBW, "WS2811_RGBW" },

            { AvTypes.SOLTETIX_RGBW, "STRIP_RGBW" },
            { AvTypes.SOLTETIX_RGB, "STRIP_RGB" },
            { AvTypes.DMX_RGBW, "DMX_RGBW" },
            { AvTypes.DMX_RGB, "DMX_RGB" },

            {AvTypes.STRIP_TM1914_H ,  "TM1914_H"    },
            {AvTypes.STRIP_TM1914_L ,  "TM1914_L"    },
            {AvTypes.STRIP_LD1510_8b,  "LD1510_8b"},
            {AvTypes.STRIP_LD1510_12b,  "LD1510_12b" }, 
            {AvTypes.STRIP_LD1510_8b_500Khz,  "LD1510_8b_500Khz"}, 
            {AvTypes.STRIP_LD1510_12b_500Khz,  "LD1510_12b_500Khz"}, 
            {AvTypes.STRIP_PL9823,  "PL9823"}, 
            {AvTypes.STRIP_TM1814,  "TM1814"}, 
	     };

        public static Dictionary<AvTypes, string> Names
        {
            // Returns the shared dictionary itself, so a change made by one caller is seen by all.
            get { return dictNames; }
        }

        /// <summary>
        /// Members from D705Normal onward number upward from 0, ending with STRIP_TM1814 at 25,
        /// while Unknown sits apart at 0xFF. Inserting a member in the middle shifts every later
        /// value.
        /// </summary>
        public enum AvTypes : int
        {
            Unknown = 0xFF,
            D705Normal = 0x0,
            STRIP_APA102_65536,
            TM1809HighSpeed,
            TM1809LowSpeed,
            SM16716,
            WS2801_3x8bit,
            APA102,
            APA102_double,
            UCS9812,
            MBI6120,
            LPD8806,
            TM1829_H,
            TM1829_L,

            WS2811_RGBW,
            SOLTETIX_RGBW,
            SOLTETIX_RGB,
            DMX_RGBW,
            DMX_RGB,

            STRIP_TM1914_H,
            STRIP_TM1914_L,
            STRIP_LD1510_8b,
            STRIP_LD1510_12b,
            STRIP_LD1510_8b_500Khz,
            STRIP_LD1510_12b_500Khz,
            STRIP_PL9823,
            STRIP_TM1814,
	    }
    }
}

/*
 * Holds the five repeat counts that the blank optimizer writes into points. The first four setters
 * pass the stored byte to MathUtils.PutToRange with bounds 0 and 50, while BlankAtStart is stored
 * exactly as given.
 */
using ValneVio.Mathematics;

namespace ValneVio.Laser.Blanking
{
    public class BlankSettings
    {
        /// <summary>
        /// Field order differs from property order: bbb backs BlankToBlankMultiplier (default 0),
        /// bab BlankToLaserMultiplier (15), lbb LaserToBlankMultiplier (10), lab
        /// LaserAfterBlankMultiplier (0) and bas BlankAtStart (30).
        /// </summary>
        private byte bbb = 0, bab = 15, lbb = 10, lab = 0, bas = 30;

        public BlankSettings()
        {
        }

        // LaserBlankBorder
        public byte LaserToBlankMultiplier
        {
            get => lbb;
            set
            {
                lbb = value;
                MathUtils.PutToRange(ref lbb, (byte)0, (byte)50);
            }
        }

        // BlankBlankBorder
        public byte BlankToBlankMultiplier
        {
            get => bbb;
            set
            {
                bbb = value;
                MathUtils.PutToRange(ref bbb, (byte)0, (byte)50);
            }
        }

        // BlankAxisBorder
        public byte BlankToLaserMultiplier
        {
            get => bab;
            set
            {
                bab = value;
                MathUtils.PutToRange(ref bab, (byte)0, (byte)50);
            }
        }

        // LaserAxisBorder
        public byte LaserAfterBlankMultiplier
        {
            get => lab;
            set
            {
                lab = value;
                MathUtils.PutToRange(ref lab, (byte)0, (byte)50);
            }
        }

        // BlankAtStart
        public byte BlankAtStart
        {
            get => bas;
            set { bas = value; }
        }

        /// <summary>
        /// The fields are copied directly, so values pass across without going through the setters.
        /// </summary>
        public BlankSettings Clone()
        {
            BlankSettings r = new BlankSettings();
            r.lbb = this.lbb;
            r.bbb = this.bbb;
            r.bab = this.bab;
            r.lab = this.lab;
            r.bas = this.bas;

            return r;
        }
    }
}

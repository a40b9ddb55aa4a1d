/*
 * Converts angles between degrees and radians using double-precision π and returns float, so 90
 * degrees gives about 1.5708.
 */
namespace ValneVio.Mathematics {
    public static class Angles {
        public static float DegToRad(float angleInDeg) {
            return (float)(angleInDeg / 180.0f * System.Math.PI);
        }
        public static float RadToDeg(float angleInRad) {
            return (float)(angleInRad / System.Math.PI * 180.0);
        }
    }
}

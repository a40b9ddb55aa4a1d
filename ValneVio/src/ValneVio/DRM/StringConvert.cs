namespace ValneVio.DRM
{
    /// <summary>
    /// Encodes each byte as two letters counted back from 'z': the quotient and remainder by 26.
    /// For example, 200 gives 7 and 18, which become "sh", and FromAlphabet turns "sh" back into 7
    /// * 26 + 18 = 200. Quotients never exceed 9, so first letters fall between 'q' and 'z'.
    /// </summary>
    public class StringConvert
    {
        public StringConvert()
        { }

        public static string ToAlphabet(byte[] input)
        {
            string alphas = string.Empty;

            for (int i = 0; i < input.Length; ++i)
            {
                byte number1 = (byte)(input[i] / 26);
                byte number2 = (byte)(input[i] % 26);
                alphas += ((char)('z' - number1)).ToString();
                alphas += ((char)('z' - number2)).ToString();
            }
            return alphas;
        }

        /// <summary>
        /// Expects an even-length string; with an odd length, the last pass reads past the end and
        /// throws.
        /// </summary>
        public static byte[] FromAlphabet(string input)
        {
            byte[] numbers = new byte[input.Length / 2];

            for (int i = 0; i < input.Length; i += 2)
            {
                int index1 = 'z' - input[i];
                int index2 = 'z' - (input[i + 1]);
                numbers[i / 2] = (byte)(index1 * 26 + index2);
            }

            return numbers;
        }
    }
}

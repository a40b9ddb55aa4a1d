/*
 * Evaluates the arithmetic text passed as the binding parameter, with x standing for the bound
 * value, and returns a double; ConvertBack is not supported. Convert pulls every number into a
 * list, then Calc walks the text through NextToken and folds each right operand into its left one
 * strictly left to right, so "1+2*3" yields 9.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ValneVio.WPF
{
    public class MathConverter : IValueConverter
    {
        private static readonly char[] _mathChars = new[] { '+', '-', '*', '/', '%', '(', ')' };
        private static readonly List<string> _bracketChars = new List<string>() { "(", ")" };
        private static readonly List<string> _mathOpChars = new List<string>() { "+", "-", "*", "/", "%" };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string cleaned = (parameter as string);
            cleaned = cleaned.Replace(" ", string.Empty);
            // A negative value becomes "(0-v)", so "x+1" with -5 reads "(0-5)+1" and the minus is
            // parsed as an operator, not as part of a number.
            cleaned = cleaned.Replace("x", value.ToString().StartsWith("-") ? "(0" + value.ToString() + ")" : value.ToString());

            List<double> expr = new List<double>();
            // Splitting on operators and brackets leaves the numbers in text order; any piece that
            // does not parse throws.
            var parts = cleaned.Split(_mathChars);
            foreach (var part in parts)
            {
                if (part != string.Empty)
                {
                    double number;
                    if (double.TryParse(part, out number))
                    {
                        expr.Add(number);
                    }
                    else
                    {
                        throw new InvalidCastException();
                    }
                }
            }

            // Calc removes one list entry per operator, leaving the result in slot 0: for "3*2+1"
            // the list goes [3,2,1], [6,1], [7].
            Calc(ref cleaned, ref expr, 0);

            return expr[0];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// index is the slot holding the running left value; a "(" after an operator recurses at
        /// index+1 so the bracket collapses into the right operand first, and ")" returns to the
        /// caller.
        /// </summary>
        private void Calc(ref string s, ref List<double> expr, int index)
        {
            string token;
            while ((token = NextToken(s)) != string.Empty)
            {
                s = s.Remove(0, token.Length);
                if (_bracketChars.Contains(token))
                {
                    if (token == "(")
                    {
                        Calc(ref s, ref expr, index);
                    }
                    else if (token == ")")
                    {
                        break;
                    }
                }
                if (_mathOpChars.Contains(token))
                {
                    string nextToken = NextToken(s);
                    if (nextToken == "(")
                    {
                        s = s.Remove(0, nextToken.Length);
                        Calc(ref s, ref expr, index + 1);
                    }
                    // The operand token must equal the next stored number; otherwise, as with a
                    // trailing operator, FormatException is thrown.
                    if (expr.Count > (index + 1) && (nextToken == "(" || double.Parse(nextToken) == expr[index + 1]))
                    {
                        switch (token)
                        {
                            case "+": expr[index] = expr[index] + expr[index + 1]; break;
                            case "-": expr[index] = expr[index] - expr[index + 1]; break;
                            case "*": expr[index] = expr[index] * expr[index + 1]; break;
                            case "/": expr[index] = expr[index] / expr[index + 1]; break;
                            case "%": expr[index] = expr[index] % expr[index + 1]; break;
                        }
                        expr.RemoveAt(index + 1);
                    }
                    else
                    {
                        throw new FormatException("Wrong response!");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the leading number, or a single operator or bracket character, or empty once the
        /// text is used up.
        /// </summary>
        private string NextToken(string s)
        {
            if (s == string.Empty) { return string.Empty; }
            string res = string.Empty;
            foreach (char c in s)
            {
                if (_mathChars.Contains(c))
                {
                    if (res != string.Empty) { return res; }
                    return c.ToString();
                }
                res += c.ToString();
            }
            return res;
        }
    }
}

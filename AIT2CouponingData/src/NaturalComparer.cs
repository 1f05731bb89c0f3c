using System;

namespace AIT2CouponingData
{
    /// <summary>
    /// Natural order: digit runs are compared by numeric value, other characters by char code.
    /// "file9" sorts before "file10" because 9 &lt; 10.
    /// </summary>
    public static class NaturalComparer
    {
        public static int Compare(string x, string y)
        {

            // null sorts before any string. Two nulls are equal.
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            int lenX = x.Length;
            int lenY = y.Length;

            for (int posX = 0, posY = 0; posX < lenX && posY < lenY; posX++, posY++)
            {

                // A digit run starts only where both strings have a digit at the same step. Both
                // runs are read to their ends before comparing.
                if (Char.IsDigit(x[posX]) && Char.IsDigit(y[posY]))
                {
                    long number_x = 0;
                    while (posX < lenX)
                    {
                        if (!Char.IsDigit(x[posX]))
                        {
                            break;
                        }
                        number_x = number_x * 10 + x[posX] - '0';
                        posX++;
                    }
                    long number_y = 0;
                    while (posY < lenY)
                    {
                        if (!Char.IsDigit(y[posY]))
                        {
                            break;
                        }
                        number_y = number_y * 10 + y[posY] - '0';
                        posY++;
                    }

                    if (number_x != number_y)
                    {
                        return (number_x > number_y) ? 1 : -1;
                    }
                }
                // After the digit runs, both indices point at the first non-digit, so that
                // character is compared here too.
                if (posX < lenX && posY < lenY && x[posX] != y[posY])
                {
                    return (x[posX] > y[posY]) ? 1 : -1;
                }
            }

            // If every compared part matched, the shorter string sorts first. "a2" vs "a02": both
            // numbers are 2, so the result is 2 - 3 = -1.
            return lenX - lenY;
        }
    }
}

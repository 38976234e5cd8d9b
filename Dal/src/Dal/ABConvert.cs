using System.Collections.Generic;

namespace Dal
{
    public static class ABConvert
    {
        /// <summary>
        /// 异或(~)的数，也就是进入后要剔除的部分
        /// </summary>
        static readonly ulong Xor;
        static readonly ulong Add;

        /// <summary>
        /// 字符=>数字的表
        /// </summary>
        static readonly Dictionary<char, ushort> toDigitTable;

        /// <summary>
        /// 特定顺序。其值为对应下标要转为对应字符需要减去的值
        /// </summary>
        static readonly ushort[] toDigitIndex;

        /// <summary>
        /// BV号含有的字符集合。且顺序与字符=>数字的顺序有关。
        /// </summary>
        static readonly string charTable;
        public static string BVTable
        {
            get => charTable;
        }

        /// <summary>
        /// The public BV encoding: base-58 digits 0 to 5 stand at positions 11, 10, 3, 8, 4, 6 of
        /// the 12-character id, and positions 2, 5, 7, 9 always hold 1, 4, 1, 7, which Add carries
        /// as digits 6 to 9.
        /// </summary>
        static ABConvert()
        {
            charTable = "fZodR9XQDSUm21yCkr6zBqiveYah8bt4xsWpHnJE7jL5VG3guMTKNPAwcF";
            toDigitTable = new Dictionary<char, ushort>();
            for (ushort i = 0; i < charTable.Length; i++)
                toDigitTable.Add(charTable[i], i);
            toDigitIndex = new ushort[] { 11, 10, 3, 8, 4, 6, 2, 5, 7, 9 };
            Xor = 177451812;
            Add = 8728348608 + toDigitTable['1'] * Pow(58, 6) + toDigitTable['4'] * Pow(58, 7) + toDigitTable['1'] * Pow(58, 8) + toDigitTable['7'] * Pow(58, 9);
        }

        /// <summary>
        /// 将BV号转为av号
        /// </summary>
        /// <param name="bv">完整的BV串</param>
        /// <returns>返回解析后的av号</returns>
        public static string ToAVString(string bv) => $"av{ToAVNumber(bv)}";
        /// <summary>
        /// Reads ten base-58 digits from the positions in toDigitIndex, with position i weighted by
        /// 58^i. A character outside the table throws KeyNotFoundException, and a string too short
        /// for an index throws IndexOutOfRangeException.
        /// </summary>
        public static ulong ToAVNumber(string bv)
        {
            ulong av = 0;
            for (ushort i = 0; i < 10; i++)//遍历bv字符的特定顺序
                av += toDigitTable[bv[toDigitIndex[i]]]
                    * Pow(58, i);
            // Undoes ToBVString in reverse order: subtract first, then XOR. Subtraction wraps
            // around on ulong if av is less than Add.
            return (av - Add) ^ Xor;
        }
        /// <summary>
        /// 将av号转为BV号
        /// </summary>
        /// <param name="av">av号</param>
        /// <returns>返回转换后的BV号</returns>
        public static string ToBVString(string av) => ToBVString(ulong.Parse(av));
        public static string ToBVString(ulong av)
        {
            char[] result = new char[10];
            // XOR comes before the add so that ToAVNumber can undo the two steps in the opposite
            // order.
            av = (av ^ Xor) + Add;
            for (ushort i = 0; i < 10; i++)
                result[toDigitIndex[i] - 2] = charTable[System.Convert.ToInt32(av / (Pow(58, i)) % 58)];

            return $"BV{new string(result)}";
        }

        /// <summary>
        /// 整数幂
        /// </summary>
        static ulong Pow(ulong value, ulong exponent)
        {
            ulong result = 1;
            for (uint i = 0; i < exponent; i++)
                result *= value;
            return result;
        }

    }
}

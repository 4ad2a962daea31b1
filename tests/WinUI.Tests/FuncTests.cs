/*
 * Pins down the Func helpers used for reading server rows and for the login. Each test feeds edge
 * inputs and checks the exact result: null, DBNull, blank or unparsable text, full-width
 * characters, empty list items, and midpoint decimals. Helpers that are also extensions are called
 * both ways, as Func.X(value) and as value.X(), so both call forms are covered.
 */
using System;
using System.Collections.Generic;
using Normetro.Frame.Common;
using Xunit;

namespace WinUI.Tests
{
    /// <summary>The rules of Func that reading server rows and the login rest on.</summary>
    public class FuncTests
    {
        [Fact]
        public void ConversionsTolerateNullDbNullAndText()
        {
            Assert.Equal(0, Func.ConvertInt(null));
            Assert.Equal(0, Func.ConvertInt(DBNull.Value));
            // "12.0" gives 12, so ConvertInt accepts text with a decimal part. In the next line,
            // the argument 15 is what text that does not parse ("abc") falls back to.
            Assert.Equal(12, Func.ConvertInt("12.0"));
            Assert.Equal(15, "abc".ConvertInt(15));
            Assert.Equal("", Func.ConvertStr(DBNull.Value));
            // Empty text gives 0 when no fallback is passed. With a fallback, text that does not
            // parse gives that fallback, as "x" giving 1 shows.
            Assert.Equal(0m, Func.ConvertMoney(""));
            Assert.Equal(1m, Func.ConvertMoney("x", 1m));
            Assert.Equal(12.5m, Func.ConvertMoney("12.50"));
            Assert.True(Func.ConvertFlg("1"));
            Assert.True(Func.ConvertFlg(true));
            // ConvertFlg is true for "1" or true, and false for DBNull and "0".
            Assert.False(Func.ConvertFlg(DBNull.Value));
            Assert.False(Func.ConvertFlg("0"));
            Assert.Equal(new DateTime(2026, 12, 13), Func.ConvertDate("2026-12-13"));
        }

        [Fact]
        public void IsNullCoversNullDbNullAndBlankText()
        {
            Assert.True(Func.IsNull(null));
            Assert.True(Func.IsNull(DBNull.Value));
            Assert.True("  ".IsNull());
            Assert.False("0".IsNull());
            // IsNull is about missing values only: whitespace-only text counts as null, while "0"
            // and the number 0 do not.
            Assert.False(Func.IsNull(0));
        }

        /// <summary>
        /// The login sends Encrypt(password) and keeps it in the settings; a remembered password put back
        /// into the box is already a cipher (32 or more characters) and must not be encrypted again.
        /// </summary>
        [Fact]
        public void EncryptRoundTripsAndLeavesCipherAlone()
        {
            string cipher = "abc".Encrypt();
            Assert.NotEqual("abc", cipher);
            Assert.True(cipher.Length >= 32);
            Assert.Equal("abc", Func.Decrypt(cipher));
            Assert.Equal(cipher, cipher.Encrypt());
            Assert.Equal("密码", Func.Decrypt("密码".Encrypt()));
            // Empty text encrypts to empty text, so the rule that a cipher has at least 32
            // characters does not hold for the empty password.
            Assert.Equal("", "".Encrypt());
        }

        [Fact]
        public void ToDbcTurnsFullWidthIntoHalfWidth()
        {
            Assert.Equal("127.0.0.1:80", "１２７．０．０．１：８０".ToDBC());
            // The ideographic space U+3000 becomes an ordinary space, just as the full-width
            // digits, dot, colon and letters become their ASCII forms.
            Assert.Equal("A B", "Ａ\u3000Ｂ".ToDBC());
        }

        [Fact]
        public void JoinAndSplitKeepPositions()
        {
            Assert.Equal("1,2,3", Func.Join(new List<int> { 1, 2, 3 }));
            Assert.Equal("a\tb", new List<string> { "a", "b" }.Join("\t"));
            // The empty item between the two commas is kept, so "c" stays at index 2. DBNull gives
            // an empty array rather than one empty item.
            Assert.Equal(new[] { "a", "", "c" }, Func.Split("a,,c"));
            Assert.Empty(Func.Split(DBNull.Value));
        }

        [Fact]
        public void RoundIsHalfAwayFromZero()
        {
            // 2.345 rounds to 2.35 and -2.345 to -2.35, not to the even 2.34, and 2.5 rounds to 3.
            // Round2 returns text with two decimals, so 0.999 becomes "1.00".
            Assert.Equal(2.35m, Func.Round(2.345m));
            Assert.Equal(-2.35m, Func.Round(-2.345m));
            Assert.Equal(3m, Func.Round(2.5m, 0));
            Assert.Equal("1.00", Func.Round2(0.999m));
        }
    }
}

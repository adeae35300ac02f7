/*
 * Tests BGC sealing and conversion, both directly through BGCfile and through a Mover that carries
 * FTPSendAction. They check the sealed file's records, the HMAC over the lines before the closing
 * record, file-type detection and conversion to codepage 858. Write and Settings are shared with
 * the FileMover and Processor tests.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Actions;
using BGC;
using FileMover;
using log4net;
using Xunit;

namespace Transport.Tests {

    public class BGCTests {
        /// <summary>
        /// Two lines with Å, Ä and Ö, used by the seal, upload, failure and alert-mail tests.
        /// </summary>
        public const string Lb = "110001234567261213LEVERANTÖRSBETALNINGAR\n14 Åke Ärlig Östra\n";
        /// <summary>
        /// 32 hex digits, the length Sealer accepts; the fixed part of the expected closing record
        /// depends on this key.
        /// </summary>
        private const string TestKey = "1234567890ABCDEF1234567890ABCDEF";

        /// <summary>
        /// Settings as the actions read them; only the test mode and the seal key vary between
        /// callers.
        /// </summary>
        public static NameValueCollection Settings(bool testMode, string sealKey) {
            return new NameValueCollection {
                { "CustomerId", "22" }, { "TestMode", testMode.ToString() }, { "SealKey", sealKey },
                { "FtpLogin", "bgc" }, { "FtpPassw", "secret" }, { "BGCServer", "127.0.0.1:2121" }
            };
        }

        public static string Write(string content) {
            // Each call makes a new temp folder, so every test's pay.txt and its Archive stay
            // apart.
            string filename = Path.Combine(Directory.CreateTempSubdirectory().FullName, "pay.txt");
            File.WriteAllText(filename, content);
            return filename;
        }

        [Theory]
        [InlineData(true, "BFEP.ILBZZ.K022")]
        [InlineData(false, "BFEP.ILBLB.K022")]
        public void SealsAndUploadsAnLbFile(bool testMode, string destination) {
            string filename = Write(Lb);
            string folder = Path.GetDirectoryName(filename);
            string uploaded = Path.Combine("/tmp/transport/ftp", destination);
            // Removes an upload left by an earlier run, so the comparison below sees only this
            // run's file.
            File.Delete(uploaded);
            Mover mover = new Mover(LogManager.GetLogger("Tests"));
            mover.ActionBag.AddAction(new FTPSendAction());

            Assert.True(mover.ApplyActionsAndArchive(filename, Settings(testMode, "00112233445566778899AABBCCDDEEFF"), folder));

            Assert.True(File.Exists(Path.Combine(folder, "Archive", "pay.txt")));
            // The signed file comes back in the action's file bag, so Mover moves it into Archive
            // beside the input.
            string signed = File.ReadAllText(Path.Combine(folder, "Archive", "pay_signed.bgc"));
            // On .NET, code page 858 is only available once this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Assert.Equal(Encoding.GetEncoding(858).GetBytes(signed), File.ReadAllBytes(uploaded));
        }

        [Fact]
        public void SealRecordsCarryKeyCheckValueAndHmac() {
            string filename = Write(Lb);
            new BGCfile(filename).WriteSignedFile(filename + ".bgc", TestKey);

            string[] lines = File.ReadAllLines(filename + ".bgc");
            string date = DateTime.Today.ToString("yyMMdd");
            // The opening record is 00, the yyMMdd date and HMAC, padded to 80 characters.
            Assert.Equal(("00" + date + "HMAC").PadRight(80), lines[0]);
            Assert.Equal(4, lines.Length);
            // The closing record splits its 80 columns as 2 + 6 for 99 and the date, then 32 for a
            // fixed value under TestKey, 32 for the HMAC at column 40, and 8 blanks at column 72.
            Assert.Equal("99" + date + "FF365893D899291C3BF505FB3175E880", lines[3].Substring(0, 40));
            Assert.Equal(new string(' ', 8), lines[3].Substring(72));
            // The HMAC covers the lines before it, with Å, Ä and Ö in their 7-bit forms.
            string sealedText = string.Concat(lines.Take(3)).Replace('Å', ']').Replace('Ä', '[').Replace('Ö', '\\');
            // The three lines are joined without line ends before hashing, and only the first 16
            // bytes of the HMAC are compared.
            byte[] hmac = HMACSHA256.HashData(Convert.FromHexString(TestKey), Encoding.ASCII.GetBytes(sealedText));
            Assert.Equal(Convert.ToHexString(hmac, 0, 16), lines[3].Substring(40, 32));
        }

        [Theory]
        [InlineData("110001234567261213LEVERANTÖRSBETALNINGAR", "LB")]
        [InlineData("0120261213AUTOGIRO", "AG")]
        [InlineData("0120261213LÖN", "KI")]
        [InlineData("0120261213OTHER", "?")]
        public void DetectsTheFileTypeFromTheFirstLine(string firstLine, string fileType) {
            // Only the first line, padded to 80, decides the type; text of no known kind gives
            // "?".
            Assert.Equal(fileType, new BGCfile(Write(firstLine.PadRight(80) + "\n")).FileType);
        }

        [Fact]
        public void ConvertsToCodepage858() {
            // Each of the six letters becomes one byte, and the "\n" ending becomes 13, 10.
            Assert.Equal(new byte[] { 143, 142, 153, 134, 132, 148, 13, 10 }, new BGCfile(Write("ÅÄÖåäö\n")).ConvertToCodepage858());
            // Content holding € is expected to throw a plain Exception.
            Assert.Throws<Exception>(() => new BGCfile(Write("5 €\n")).ConvertToCodepage858());
        }
    }
}

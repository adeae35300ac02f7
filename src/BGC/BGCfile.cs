/*
 * Loads a BGC text file into memory as lines, identifies its type from the first line, and can
 * produce a sealed copy or a byte image for upload. WriteSignedFile inserts an opening record and
 * appends a closing record built from Sealer's GetKVV and GetHmac output over the normalized
 * bytes. It changes the in-memory lines, so later calls such as ConvertToCodepage858 see the
 * sealed content.
 */
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace BGC {

    public class BGCfile {
        private List<string> lines;
        public string FileType { get; private set; }

        public BGCfile(string filename) {
            // ReadLine drops line terminators, so the stored lines hold no CR or LF.
            StreamReader reader = new StreamReader(filename,Encoding.Default);
            lines = new List<string>();
            while (!reader.EndOfStream) {
                lines.Add(reader.ReadLine());
            }
            reader.Close();

            FileType = DetectFileType();
        }

        private string DetectFileType() {
            // An empty file makes lines[0] throw. Because && short-circuits, a length check
            // applies only once a prefix matches: an "11" line needs at least 40 characters and an
            // "01" line at least 18, or Substring throws.
            string line = lines[0];
            if ((line.Substring(0,2) == "11") && (line.Substring(18,22) == "LEVERANTÖRSBETALNINGAR")) {
                return "LB";
            }
            if ((line.Substring(0,2) == "01") && (line.Substring(10,8) == "AUTOGIRO")) {
                return "AG";
            }
            if ((line.Substring(0,2) == "01") && (line.Substring(10,3) == "LÖN")) {
                return "KI";
            }
            return "?";
        }

        //--------------------------------------
        // Public interface
        //--------------------------------------
        public void WriteSignedFile(string filename, string key) {
            // The opening record is inserted before the HMAC is computed, so the HMAC covers it
            // too; each call inserts another pair of records.
            InsertSealOpeningRecord();
            InsertTamperProtectionRecord(key);

            StreamWriter writer = new StreamWriter(filename,false,Encoding.Default);

            foreach (string line in lines) {
                writer.WriteLine(line);
            }
            writer.Close();
        }

        public static string ConvertToYYMMDD (System.DateTime date) {
            // The "u" format starts with yyyy-MM-dd, so characters 2 to 9 are yy-MM-dd, and
            // removing the dashes leaves yyMMdd.
            return date.ToString("u").Substring(2,8).Replace("-","");
        }

        //==============================================================

        private void InsertSealOpeningRecord() {
            lines.Insert(0,"00" + ConvertToYYMMDD(System.DateTime.Today) + "HMAC                                                                    ");
        }

        private void InsertTamperProtectionRecord(string key) {
            Sealer sealer = new Sealer(key);
            lines.Add("99" + ConvertToYYMMDD(System.DateTime.Today) + sealer.GetKVV() + sealer.GetHmac(GetNormalizedBytes()) + "        ");
        }

        public byte[] GetNormalizedBytes() {
            List<byte> list = new List<byte>();

            // Lines are concatenated with no separators, one byte per character.
            foreach (string line in lines) {
                for (int i = 0; i < line.Length; i++) {
                    char c = line[i];
                    list.Add(TranslateCharTo7bitASCII(c));
                }
            }
            return list.ToArray();
        }

        private byte TranslateCharTo7bitASCII(char c) {
            // Printable ASCII passes through, the ten listed letters map to fixed values, and
            // anything else, such as a tab, becomes 195; for example "AÖ" gives 65, 92.
            if ((c >= ' ') && (c <= '~')) {
                return (byte)c;
            }

            switch (c) {
                case 'É':
                    return 64;
                case 'Ä':
                    return 91;
                case 'Ö':
                    return 92;
                case 'Å':
                    return 93;
                case 'Ü':
                    return 94;
                case 'é':
                    return 96;
                case 'ä':
                    return 123;
                case 'ö':
                    return 124;
                case 'å':
                    return 125;
                case 'ü':
                    return 126;

            }

            return 195;
        }

        public byte[] ConvertToCodepage858() {
            List<byte> list = new List<byte>();

            foreach (string line in lines) {
                for (int i = 0; i < line.Length; i++) {
                    char c = line[i];
                    list.Add(TranslateCharToCodepage858(c));
                }
                // CR LF follows every line, including the last.
                list.Add(13);
                list.Add(10);
            }
            return list.ToArray();
        }

        private byte TranslateCharToCodepage858(char c) {
            switch (c) {
                case 'Å':
                    return 143;
                case 'Ä':
                    return 142;
                case 'Ö':
                    return 153;
                case 'Ü':
                    return 154;
                case 'É':
                    return 144;
                case 'å':
                    return 134;
                case 'ä':
                    return 132;
                case 'ö':
                    return 148;
                case 'ü':
                    return 129;
                case 'é':
                    return 130;
                default:
                    // Since c >= ' ' is already implied by c > '~', this test is just c > '~':
                    // such a character throws, while anything at or below '~', control characters
                    // included, is cast to a byte unchanged.
                    if ((c >= ' ') && (c > '~')) {
                        throw new System.Exception(string.Format("Invalid character in file: '{0}'", c));
                    }
                    return (byte)c;
            }


        }
    }
}

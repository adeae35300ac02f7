using System;
using System.Security.Cryptography;
using System.Text;

namespace BGC {

    /// <summary>
    /// Seals BGC content with HMAC-SHA256 under a key of 32 hex digits; the seal is the first 128
    /// bits of the HMAC as upper-case hex.
    /// </summary>
    public class Sealer {
        private byte[] key;

        public Sealer(string key) {
            if (key == null || key.Length != 32) {
                throw new ArgumentException("The seal key must be 32 hex digits");
            }
            this.key = Convert.FromHexString(key);
        }

        public string GetHmac(byte[] data) {
            using (HMACSHA256 hmac = new HMACSHA256(key)) {
                return Convert.ToHexString(hmac.ComputeHash(data), 0, 16);
            }
        }

        // Key check value: the seal of "00000000".
        public string GetKVV() {
            return GetHmac(Encoding.ASCII.GetBytes("00000000"));
        }
    }
}

/*
 * Returns true only when the argument equals "Ett" exactly, case included, and false for any other
 * value or for null; no other effect leaves the method.
 */
using System.Net.Mail;
using System.Collections.Generic;

namespace Actions
{
    public class SendMassEmail
    {
        public SendMassEmail()
        {
        }
        public bool SendEmails(string addressFile)
        {
            List<string> StoredNames = new List<string>();
            StoredNames.Add("noll");
            StoredNames.Add("ett");

            bool EndStatus = false;
            if (addressFile == "Ett") { EndStatus = true; }
            return EndStatus;

        }
    }




}

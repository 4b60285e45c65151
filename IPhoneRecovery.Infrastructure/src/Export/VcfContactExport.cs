/*
 * Builds every card in one StringBuilder, one card for each contact in the container's order. The
 * whole text is written once, after the loop, so a failure while building writes nothing. Lines
 * end in CRLF, and every value passes through Escape. The output is UTF-8 without a byte order
 * mark, and the VCF folder is created if it is missing.
 */
using System.IO;
using System.Text;
using IPhoneRecovery.Models.Contacts;

namespace IPhoneRecovery.Infrastructure.Export
{
    /// <summary>
    /// Writes contacts as vCard 3.0 cards into one file, &lt;directory&gt;/VCF/Contacts.vcf. An
    /// existing file is overwritten.
    /// </summary>
    public static class VcfContactExport
    {
        public static void ExportToFile(string directory, ContactsContainer contacts)
        {
            // CreateDirectory also returns a folder that already exists, so repeated exports reuse
            // it.
            DirectoryInfo dir = Directory.CreateDirectory(Path.Combine(directory, "VCF"));
            var sb = new StringBuilder();
            foreach (Contact contact in contacts.Items)
            {
                sb.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
                // N always keeps all five parts in vCard order; a null or empty part becomes an
                // empty field through Escape.
                sb.Append("N:" + Escape(contact.LastName) + ";" + Escape(contact.FirstName) + ";" + Escape(contact.MiddleName) + ";" + Escape(contact.Prefix) + ";" + Escape(contact.Suffix) + "\r\n");
                sb.Append("FN:" + Escape(contact.FullName.Trim()) + "\r\n");
                if (!string.IsNullOrEmpty(contact.Nickname)) sb.Append("NICKNAME:" + Escape(contact.Nickname) + "\r\n");
                // ORG is written when either part is present, and the missing part stays empty; a
                // department alone gives "ORG:;Sales".
                if (!string.IsNullOrEmpty(contact.Organization) || !string.IsNullOrEmpty(contact.Department))
                    sb.Append("ORG:" + Escape(contact.Organization) + ";" + Escape(contact.Department) + "\r\n");
                if (!string.IsNullOrEmpty(contact.JobTitle)) sb.Append("TITLE:" + Escape(contact.JobTitle) + "\r\n");
                foreach (ContactNumber number in contact.ContactNumbers)
                    sb.Append("TEL;TYPE=" + Type(number.LabelFormated()) + ":" + Escape(number.Number) + "\r\n");
                foreach (ContactEmailAddress email in contact.ContactEmailAddresses)
                    sb.Append("EMAIL;TYPE=" + Type(email.LabelFormated()) + ":" + Escape(email.Email) + "\r\n");
                foreach (ContactAddress address in contact.ContactAddresses)
                    sb.Append("ADR:;;" + Escape(address.Street) + ";" + Escape(address.City) + ";" + Escape(address.StateOrCounty) + ";" + Escape(address.Postcode) + ";" + Escape(address.Country) + "\r\n");
                foreach (ContactHomePage homePage in contact.ContactHomePages)
                    sb.Append("URL:" + Escape(homePage.HomePageUrl) + "\r\n");
                if (!string.IsNullOrEmpty(contact.Note)) sb.Append("NOTE:" + Escape(contact.Note) + "\r\n");
                sb.Append("END:VCARD\r\n");
            }
            File.WriteAllText(Path.Combine(dir.FullName, "Contacts.vcf"), sb.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// vCard text escaping: backslash, comma, semicolon and line breaks.
        /// </summary>
        private static string Escape(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // Backslash is replaced first so the backslashes added for the other characters are
            // not doubled. CRLF is replaced before a lone LF, so a Windows line break becomes one
            // \n and leaves no stray CR. Example: "a;b" becomes "a\;b".
            return value.Replace("\\", "\\\\").Replace(",", "\\,").Replace(";", "\\;").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// A label as a TYPE parameter value: letters and digits only, "other" when none are left.
        /// </summary>
        private static string Type(string label)
        {
            var sb = new StringBuilder();
            // A null label counts as empty and so gives "other".
            foreach (char ch in label ?? string.Empty)
                if (char.IsLetterOrDigit(ch)) sb.Append(char.ToLowerInvariant(ch));
            return sb.Length > 0 ? sb.ToString() : "other";
        }
    }
}

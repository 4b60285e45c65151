/*
 * Recovers contact names and phone numbers from an iOS address-book SQLite file in two ways: it
 * reads the ABPerson table through SQLite, and it carves record bytes directly out of the raw
 * file. Recover is the entry point. It first calls GetNormalContacts, which loads the whole file
 * into lpBuf and lists each ABPerson ROWID and First value in lstContact. It then calls
 * RecoverContacts, which walks lpBuf page by page, parses record headers by hand and returns a
 * ListView of carved name and phone rows, dropping those that IsIOS6NormalContact matches to
 * lstContact. Recover turns each remaining row into a Contact marked Recovered and clears lpBuf at
 * the end, so the carving helpers only have data while Recover runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using IPhoneRecovery.Models.Contacts;
using System.Data.SQLite;
using System.Data;

namespace IPhoneRecovery.ContactsModule.Services
{
    public class SalimsContactsSQLiteRecovery
    {
        /// <summary>
        /// In-memory copy of the whole database file. GetNormalContacts fills it, and
        /// RecoverContacts and its helpers read it. RecoverContacts also overwrites some bytes in
        /// it while looking for phone numbers. Recover sets it to null when it finishes.
        /// </summary>
        private byte[] lpBuf;

        /// <summary>
        /// Result of Recover. It is cleared at the start of each call and then gets one Contact per
        /// carved row.
        /// </summary>
        public List<Contact> TContacts = new List<Contact>();
        /// <summary>
        /// ABPerson rows read through SQLite. The item text is the ROWID and subitem 1 is the First
        /// value. Rows are only ever added, so rows from earlier Recover calls stay here and take
        /// part in later filtering.
        /// </summary>
        public ListView lstContact = new ListView();

        /// <summary>
        /// Reads the file twice. The first read copies the raw bytes into lpBuf for carving. The
        /// second opens the file through SQLite and lists each ABPerson row id and first name in
        /// lstContact. Any exception is rethrown once the reader and connection are closed.
        /// </summary>
        private void GetNormalContacts(string sqliteDatabaseFileFullPath)
        {
            SQLiteConnection sq = null;
            SQLiteCommand cmd = null;
            SQLiteDataReader dr = null;

            try
            {
                // The raw bytes are read before the connection opens. RecoverContacts depends on
                // this buffer being set and fails on a null lpBuf.
                lpBuf = File.ReadAllBytes(sqliteDatabaseFileFullPath);
                sq = new SQLiteConnection("Data Source=" + sqliteDatabaseFileFullPath);
                cmd = new SQLiteCommand();
                sq.OpenAndReturn();
                cmd = sq.CreateCommand();
                // Only the row id and the First column are read, because these are the only values
                // IsIOS6NormalContact compares against.
                cmd.CommandText = "SELECT ROWID, First FROM ABPerson";
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // GetValue returns DBNull, not null, for a SQL NULL, and DBNull converts to an
                    // empty string. A row with no first name therefore still gets an empty subitem
                    // 1.
                    if (dr.GetValue(0) != null)
                    {
                        // The ROWID text becomes the item text. IsIOS6NormalContact later matches
                        // it against recID.ToString(), so a row id of 5 is stored as "5".
                        ListViewItem lvi1 = lstContact.Items.Add(dr.GetValue(0).ToString());
                        if (dr.GetValue(1) != null)
                            lvi1.SubItems.Add(dr.GetValue(1).ToString());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Each object is null-checked because the exception may be thrown before it
                // exists, for example when File.ReadAllBytes cannot open the path.
                if (dr != null)
                    dr.Close();
                dr = null;
                if (sq != null)
                {
                    sq.Close();
                    sq.Dispose();
                }
                sq = null;
            }
        }

        /// <summary>
        /// Fills TContacts from the rows that RecoverContacts carves out of the file.
        /// GetNormalContacts must run first, because it both loads lpBuf and builds the lstContact
        /// list that is used to skip existing contacts.
        /// </summary>
        public void Recover(string sqliteDatabaseFileFullPath, ref BackgroundWorker worker)
        {
            try
            {
                // Only TContacts is reset here. lstContact keeps the rows from earlier calls.
                TContacts.Clear();
                GetNormalContacts(sqliteDatabaseFileFullPath);
                // Each returned row has the running count as its item text, the assembled name as
                // subitem 1 and the phone as subitem 2. The loop below reads those two subitems.
                ListView lv = RecoverContacts(sqliteDatabaseFileFullPath);
                if (lv != null)
                {
                    for (int i = 0; i < lv.Items.Count; i++)
                    {
                        Contact c = new Contact { Recovered = true };

                        // The name keeps the trailing space that RecoverContacts adds, for example
                        // "Ann Lee ".
                        c.FirstName = lv.Items[i].SubItems[1].Text;
                        c.ContactNumbers = new List<ContactNumber>();
                        // Each carved row yields exactly one number, so ContactNumbers always
                        // holds a single entry here.
                        c.ContactNumbers.Add(new ContactNumber { Number = lv.Items[i].SubItems[2].Text });
                        TContacts.Add(c);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The buffer is released whether recovery succeeded or threw. A later
                // RecoverContacts call made outside Recover would meet a null lpBuf.
                lpBuf = null;
            }
        }

        /// <summary>
        /// Decodes bytes as UTF-8, the text encoding of the database. It returns an empty string when the span
        /// starts at or past the end, or when it would reach the last byte. For example, with a
        /// 10-byte array, start 5 and length 5 returns "" because 5 + 5 &gt;= 10.
        /// </summary>
        private string mySubStr(byte[] b, int start, int length)
        {
            double blength = b.LongLength;
            if (start >= blength)
            {
                return "";
            }
            else if (start + length >= blength)
            {
                return "";
            }
            else
            {
                // Negative start or length values are not caught by the checks above, and
                // Encoding.GetString throws ArgumentOutOfRangeException for them.
                return Encoding.UTF8.GetString(b, start, length);
            }

        }



        /// <summary>
        /// Combines two bytes into one value: the low 7 bits of each are kept, with the first byte
        /// as the high part. This is the layout of a two-byte SQLite variable-length integer.
        /// Example: 0x81, 0x05 gives 1 * 128 + 5 = 133, and 0x82, 0x10 gives 2 * 128 + 16 = 272.
        /// </summary>
        private int GetValue(byte c1, byte c2)
        {
            int vc1;
            int vc2;
            int value;

            vc1 = (c1 & 0x7F);
            vc2 = (c2 & 0x7F);
            value = (vc1 * 0x80) + vc2;
            return value;
        }

        /// <summary>
        /// Returns true only for ASCII digits and Latin letters in either case. Spaces, punctuation
        /// and bytes of 0x80 or more give false. RecoverContacts uses it to keep scanning through
        /// alphanumeric runs while looking for the end of a record.
        /// </summary>
        private bool isAsciiValue(byte ch)
        {
            if (ch >= 0x30 && ch <= 0x39) //DIGIT
                return true;
            if (ch >= 0x61 && ch <= 0x7a) //LITTLE LETTER
                return true;
            if (ch >= 0x41 && ch <= 0x5A) //CAPITAL LETTER
                return true;
            return false;
        }

        /// <summary>
        /// Returns the first len bytes of lpbuf decoded as UTF-8. It returns an empty string
        /// instead if any of those bytes is a letter or is above 0x7A, each byte being tested as a
        /// Latin-1 character by casting. Example: "555-1234" comes back unchanged, while "Bob", or
        /// any text containing a byte such as 0xC2, gives "". mySubStr also gives "" when len
        /// reaches the last byte of the array.
        /// </summary>
        private string GetFormatedString(byte[] lpbuf, int len)
        {
            int i = 0;
            string s = null;

            s = mySubStr(lpbuf, 0, len);
            for (i = 0; i < len; i++)
            {
                if (char.IsLetter((char)lpbuf[i]) && char.IsLetterOrDigit((char)lpbuf[i]) && lpbuf[i] != ' ' || lpbuf[i] > 122)
                {
                    return "";
                }
            }
            return s;
        }

        /// <summary>
        /// Looks in lpbuf from StartIndex up to StartIndex + len - 1 for the first of three phone
        /// layouts. It returns the number from its first character up to, but not including, the
        /// next space inside that range. The pattern checks read up to seven bytes past the current
        /// position, so they can look beyond the range.
        /// </summary>
        private string GetNormalPhoneNumber(byte[] lpbuf, int StartIndex, int len)
        {
            int i, j, l;
            string str;
            int j1, l1;
            string str1;
            int j2, l2;
            string str2;

            // The three tests are tried in order at each position. Once a layout matches, the
            // inner loop advances the same i. If no space follows within the range, i runs to the
            // end and the outer loop stops with it.
            for (i = StartIndex; i < (StartIndex + len); i++)
            {
                //Get a phone number that has the format
                //+CCNNNNNNNNNN
                if (lpbuf[i] == '+' && char.IsDigit((char)lpbuf[i + 1]) && char.IsDigit((char)lpbuf[i + 2]) &&
                                      char.IsDigit((char)lpbuf[i + 3]) && char.IsDigit((char)lpbuf[i + 4]) &&
                                      char.IsDigit((char)lpbuf[i + 5]) && char.IsDigit((char)lpbuf[i + 6]))
                {
                    // Example: "+4420712345 " at StartIndex returns "+4420712345". The count l
                    // runs from the "+" to the byte before the space.
                    j = i;
                    l = 0;
                    for (; i < (StartIndex + len); i++)
                    {
                        if (lpbuf[i] == ' ')
                        {
                            str = mySubStr(lpbuf, j, l);
                            return str;
                        }
                        l++;
                    }
                }
                //Get a phone nubmer that has the format
                //00CCNNNNNNNNNN
                else if (lpbuf[i] == '0' && lpbuf[i + 1] == '0' && char.IsDigit((char)lpbuf[i + 2]) &&
                                            char.IsDigit((char)lpbuf[i + 3]) && char.IsDigit((char)lpbuf[i + 4]) &&
                                            char.IsDigit((char)lpbuf[i + 5]) && char.IsDigit((char)lpbuf[i + 6]))
                {
                    // Same scan as the "+" layout, starting at the first "0". Example: "0044207123
                    // " returns "0044207123".
                    j1 = i;
                    l1 = 0;
                    for (; i < (StartIndex + len); i++)
                    {
                        if (lpbuf[i] == ' ')
                        {
                            str1 = mySubStr(lpbuf, j1, l1);
                            return str1;
                        }
                        l1++;
                    }
                }
                //Get a phone nubmer that has format
                //N (NNN) NNN-NNNN
                else if (lpbuf[i] >= '0' && lpbuf[i] <= '9' && lpbuf[i + 1] == ' ' && lpbuf[i + 2] == '(' && lpbuf[i + 6] == ')' && lpbuf[i + 7] == ' ')
                {
                    // The eight bytes of "N (NNN) " are counted up front and skipped, and counting
                    // then continues to the next space. Example: "1 (555) 123-4567 " sets j2 at
                    // "1" and l2 to 8 + 8 = 16, and returns "1 (555) 123-4567". Only the first
                    // digit, the spaces and the parentheses are tested; bytes i + 3 to i + 5 may
                    // be anything.
                    j2 = i;
                    l2 = 8;
                    i = i + 8;
                    string.Format("%c,%d,%x,%d", lpbuf[i], lpbuf[i], lpbuf[i], i);
                    for (; i < (StartIndex + len); i++)
                    {
                        if (lpbuf[i] == ' ')
                        {
                            str2 = mySubStr(lpbuf, j2, l2);
                            return str2;
                        }
                        l2++;
                    }
                }
            }
            //Return the original content if not find out phone number 
            string str3 = mySubStr(lpbuf, 0, len);
            // With no match, or no space after a match, the result is the decoded len bytes from
            // the start of lpbuf, not from StartIndex. RecoverContacts drops any result whose
            // length equals len.
            return str3;
        }

        /// <summary>
        /// Carves contact rows out of lpBuf by finding SQLite-style records in the raw bytes (a
        /// length, a row id and a header of serial types) and decoding the text columns they
        /// describe. The first column becomes the first name and the second becomes a second name
        /// part. A phone number is searched for in the column that follows the third column and
        /// twelve more. Rows are skipped when IsIOS6NormalContact matches them, when they hold
        /// non-text bytes, or when they lack a usable name or number.
        /// </summary>
        private ListView RecoverContacts(string FullFileName)
        {
            ListView lstRecovered = new ListView();

            // ff is the scan position shared by every step below. previous and BoundaryIndex
            // remember earlier positions so that a step which leaves ff in place is not repeated
            // forever. count numbers the rows that get added.
            int count = 0, ff = 0, pageno = 0, previous = 0, stopped = 0, BoundaryIndex = 0;

            long buflen;
            buflen = lpBuf.GetLength(0);
            // Files of one 4096-byte page or less give an empty list. The scans below read well
            // ahead of and behind ff and need several pages of room.
            if (buflen <= 4096)
                return lstRecovered;
            lstRecovered.Clear();

            ff = 32;
            stopped = 0;
            pageno = 0;
            // First pass: starting at offset 32, it stops at the first place where the 60 bytes
            // shown in the comment below appear, and takes the single byte right after them as a
            // page number.
            while (ff < buflen - 400 && stopped == 0)
            {
                //'ABPersonFullTextSearch_contentABPersonFullTextSearch_content'
                if (lpBuf[ff] == 0x41 && lpBuf[ff + 1] == 0x42 && lpBuf[ff + 2] == 0x50 && lpBuf[ff + 3] == 0x65 && lpBuf[ff + 4] == 0x72 &&
                    lpBuf[ff + 5] == 0x73 && lpBuf[ff + 6] == 0x6f && lpBuf[ff + 7] == 0x6e && lpBuf[ff + 8] == 0x46 && lpBuf[ff + 9] == 0x75 &&
                    lpBuf[ff + 10] == 0x6c && lpBuf[ff + 11] == 0x6c && lpBuf[ff + 12] == 0x54 && lpBuf[ff + 13] == 0x65 && lpBuf[ff + 14] == 0x78 &&
                    lpBuf[ff + 15] == 0x74 && lpBuf[ff + 16] == 0x53 && lpBuf[ff + 17] == 0x65 && lpBuf[ff + 18] == 0x61 && lpBuf[ff + 19] == 0x72 &&
                    lpBuf[ff + 20] == 0x63 && lpBuf[ff + 21] == 0x68 && lpBuf[ff + 22] == 0x5f && lpBuf[ff + 23] == 0x63 && lpBuf[ff + 24] == 0x6f &&
                    lpBuf[ff + 25] == 0x6e && lpBuf[ff + 26] == 0x74 && lpBuf[ff + 27] == 0x65 && lpBuf[ff + 28] == 0x6e && lpBuf[ff + 29] == 0x74 &&
                    lpBuf[ff + 30] == 0x41 && lpBuf[ff + 31] == 0x42 && lpBuf[ff + 32] == 0x50 && lpBuf[ff + 33] == 0x65 && lpBuf[ff + 34] == 0x72 &&
                    lpBuf[ff + 35] == 0x73 && lpBuf[ff + 36] == 0x6f && lpBuf[ff + 37] == 0x6e && lpBuf[ff + 38] == 0x46 && lpBuf[ff + 39] == 0x75 &&
                    lpBuf[ff + 40] == 0x6c && lpBuf[ff + 41] == 0x6c && lpBuf[ff + 42] == 0x54 && lpBuf[ff + 43] == 0x65 && lpBuf[ff + 44] == 0x78 &&
                    lpBuf[ff + 45] == 0x74 && lpBuf[ff + 46] == 0x53 && lpBuf[ff + 47] == 0x65 && lpBuf[ff + 48] == 0x61 && lpBuf[ff + 49] == 0x72 &&
                    lpBuf[ff + 50] == 0x63 && lpBuf[ff + 51] == 0x68 && lpBuf[ff + 52] == 0x5f && lpBuf[ff + 53] == 0x63 && lpBuf[ff + 54] == 0x6f &&
                    lpBuf[ff + 55] == 0x6e && lpBuf[ff + 56] == 0x74 && lpBuf[ff + 57] == 0x65 && lpBuf[ff + 58] == 0x6e && lpBuf[ff + 59] == 0x74)
                {
                    string.Format("\n%d,%X", ff + 60, lpBuf[ff + 60]);
                    // Only one byte is read, so the page number found here is between 0 and 255.
                    pageno = lpBuf[ff + 60];
                    stopped = 1;
                    break;
                }
                ff++;
            }
            // Large files start from page 10, whatever the first pass found.
            if (buflen > 862144)
            {
                pageno = 10;
            }
            string.Format("\nPage no  :%d", pageno);


            ff = 32;
            previous = 0;
            // Pages count from 1, so page p starts at byte 4096 * (p - 1); page 3, for example,
            // starts at 8192. When the first pass found nothing, pageno is 0 and the result is
            // -4096, which the next line raises to 32.
            ff = 4096 * (pageno - 1);
            if (ff < 32)
                ff = 32;
            // Second pass: each starting point is a run of at least nine zero bytes. The last two
            // pages are left out as starting points, which leaves room for reads ahead of ff.
            for (; ff < buflen - (2 * 4096); ff++)
            {
                if (lpBuf[ff] == 0x00 && lpBuf[ff + 1] == 0x00 && lpBuf[ff + 2] == 0x00 && lpBuf[ff + 3] == 0x00
                    && lpBuf[ff + 4] == 0x00 && lpBuf[ff + 5] == 0x00 && lpBuf[ff + 6] == 0x00 && lpBuf[ff + 7] == 0x00 && lpBuf[ff + 8] == 0x00)
                {
                    // Values for one record at a time. headerStart and headerLen locate the record
                    // header, and recordStart and recordEnd bound the record bytes. q4 ends up as
                    // the payload length, recordLen minus headerLen. recordId is not reset per
                    // record, so the short-name path below, which reads no row id, keeps the
                    // previous value.
                    int recordLen = 0, firstLen = 0, formatLen = 0, q4 = 0, recordId = 0, recordStart = 0, recordEnd = 0, headerStart = 6, headerLen = 0;
                    int j = 0, i = 0;
                    int emailLen = 0, notesLen = 0, phoneLen = 0, birthdayLen = 0, imLen = 0, size = 0;
                    // hiphenflag counts header bytes above 0x80, which mark two-byte serial types.
                    // Each one it counts widens the accepted header length range further down.
                    int hiphenflag = 0;

                    // Skips the rest of the zero run, so ff lands on its first non-zero byte.
                    for (; ff < buflen - 1 && lpBuf[ff] == 0x00; ff++)
                    {
                    }

                    if (lpBuf[ff] > 0)
                    {
                        bool firstTimeFlag = true;
                        // Inner loop: reads one record after another from here. It ends when a
                        // step clears firstTimeFlag or ff reaches the last page. Many steps also
                        // return the list early when an index they use reaches that last page.
                        while (firstTimeFlag == true && ff < (buflen - (1 * 4096)))
                        {
                            // If the previous iteration left ff where it was, ff moves one byte so
                            // the same position is not parsed again.
                            if (previous == ff)
                            {
                                ff++;
                            }
                            previous = ff;
                            bool shortname = false;
                            recordLen = 0;
                            q4 = 0;
                            headerLen = 0;
                            recordStart = 0;
                            firstLen = 0;

                            string.Format("\nstart unknown==%d", ff);
                            // While ff sits inside a run of letters, it moves forward past the
                            // run, so parsing starts on a non-letter byte.
                            while (char.IsLetter((char)lpBuf[ff - 1]) && char.IsLetter((char)lpBuf[ff]))
                            {
                                if (ff >= (buflen - (1 * 4096)))
                                {
                                    return lstRecovered;
                                }
                                ff++;
                            }


                            // Five zero bytes before ff, plus a high byte at ff + 16 and a low one
                            // at ff + 17, are taken as a record whose header follows closely. ff
                            // steps back 3 and the short-name path below handles the record.
                            if (lpBuf[ff - 5] == 0x00 && lpBuf[ff - 4] == 0x00 && lpBuf[ff - 3] == 0x00
                                                && lpBuf[ff - 2] == 0x00 && lpBuf[ff - 1] == 0x00
                                                && lpBuf[ff + 16] > 0x7F && lpBuf[ff + 17] < 0x50)
                            {
                                ff = ff - 3;
                                shortname = true;
                            }

                            else if (lpBuf[ff + 2] <= 1 && (lpBuf[ff] == 0x0E || lpBuf[ff] == 0x0D) ||
                                    lpBuf[ff + 3] <= 1 && (lpBuf[ff + 1] == 0x0E || lpBuf[ff + 1] == 0x0D))
                            {
                                // This branch handles a 0x0E or 0x0D byte at ff or ff + 1 that has
                                // a 0 or 1 two bytes after it. ff only moves onto a marker at ff +
                                // 1 when ff + 3 is zero.
                                if (lpBuf[ff + 3] <= 0)
                                {
                                    if (lpBuf[ff + 1] == 0x0E || lpBuf[ff + 1] == 0x0D)
                                    {
                                        ff++;
                                    }
                                }
                                // For a 0x0E 0x07 or 0x0D 0x44 pair, it looks 3 to 14 bytes ahead
                                // for another such pair that has 0x00 at +4 and a non-zero byte at
                                // +5, and moves ff onto it if one is found. The record then goes
                                // through the short-name path.
                                if (lpBuf[ff] == 0x0E && lpBuf[ff + 1] == 0x07 ||
                                    lpBuf[ff] == 0x0D && lpBuf[ff + 1] == 0x44)
                                {

                                    for (j = ff + 3; j < ff + 15; j++)
                                    {
                                        if (j > (buflen - (1 * 4096)))
                                        {
                                            return lstRecovered;
                                        }
                                        if (lpBuf[j] == 0x0D && lpBuf[j + 1] == 0x44 ||
                                                lpBuf[j] == 0x0E && lpBuf[j + 1] == 0x07)
                                        {
                                            if (lpBuf[j + 4] == 0x00 && lpBuf[j + 5] > 0x00)
                                            {
                                                ff = j;
                                                break;
                                            }
                                        }
                                    }
                                    shortname = true;
                                }
                                // If ff now sits on such a pair that itself has 0x00 at +4 and a
                                // non-zero byte at +5, the same forward search runs. ff then moves
                                // 2 past the pair, and the record goes through the normal path
                                // instead.
                                if (lpBuf[ff] == 0x0D && lpBuf[ff + 1] == 0x44 || lpBuf[ff] == 0x0E && lpBuf[ff + 1] == 0x07)
                                {
                                    if (lpBuf[ff + 4] == 0x00 && lpBuf[ff + 5] > 0x00)
                                    {
                                        for (j = ff + 3; j < ff + 15; j++)
                                        {
                                            if (j > (buflen - (1 * 4096)))
                                            {
                                                return lstRecovered;
                                            }
                                            if (lpBuf[j] == 0x0D && lpBuf[j + 1] == 0x44 || lpBuf[j] == 0x0E && lpBuf[j + 1] == 0x07)
                                            {
                                                if (lpBuf[j + 4] == 0x00 && lpBuf[j + 5] > 0x00)
                                                {
                                                    ff = j;
                                                    break;
                                                }
                                            }
                                        }

                                        ff += 2;
                                        recordStart = ff;
                                        shortname = false;
                                    }
                                }
                                recordLen = 0;
                                recordStart = ff;
                            }

                            else if (lpBuf[ff + 1] == 0x20 && lpBuf[ff + 2] == 0x00 && lpBuf[ff + 3] == 0x00 && lpBuf[ff + 4] == 0x00)
                            {
                                // The three cases below look for a 0x20 byte followed by three
                                // zeros, at ff + 1, ff or ff - 1. Each moves ff onto the last of
                                // those zeros; for example, with 0x20 at ff + 1, ff + 4 is the
                                // third zero.
                                ff = ff + 4;
                                recordStart = ff;
                                recordLen = 0;
                            }
                            else if (lpBuf[ff] == 0x20 && lpBuf[ff + 1] == 0x00 && lpBuf[ff + 2] == 0x00 && lpBuf[ff + 3] == 0x00)
                            {
                                ff = ff + 3;
                                recordStart = ff;
                                recordLen = 0;
                            }
                            else if (lpBuf[ff - 1] == 0x20 && lpBuf[ff] == 0x00 && lpBuf[ff + 1] == 0x00 && lpBuf[ff + 2] == 0x00)
                            {
                                ff = ff + 2;
                                recordStart = ff;
                                recordLen = 0;
                            }

                            else
                            {
                                // Fallback: any run of zeros ahead of ff is skipped first. h then
                                // searches forward for the next record header and backs up onto
                                // the length bytes in front of it.
                                if (lpBuf[ff + 1] == 0x00 && lpBuf[ff + 2] == 0x00 && lpBuf[ff + 3] == 0x00 && lpBuf[ff + 4] == 0x00 && lpBuf[ff + 5] == 0x00)
                                {
                                    for (; ff < (buflen - (1 * 4096)) && lpBuf[ff + 1] == 0x00; ff++)
                                    {
                                    }
                                }

                                int h = ff;
                                // Two quick layouts are tried first: two high bytes with a zero
                                // five bytes on, or a low byte then a high byte with a zero four
                                // bytes on. In either case h jumps straight to that zero.
                                if (lpBuf[h] > 0x7F && lpBuf[h + 2] > 0x7F && lpBuf[h + 5] == 0x00)
                                {
                                    h = h + 5;
                                }
                                else if (lpBuf[h] < 0x80 && lpBuf[h + 1] > 0x7F && lpBuf[h + 4] == 0x00)
                                {
                                    h = h + 4;
                                }
                                else
                                {
                                    // Otherwise h walks forward while any of these patterns holds.
                                    // The breaks inside stop early at a zero that follows four
                                    // non-zero bytes, at a high byte followed by 0x00 0x1A 0x00,
                                    // or at 0x20 followed by three zeros.
                                    while (lpBuf[h] != 0x00
                                        || lpBuf[h - 1] > 0x80 && lpBuf[h - 2] != 0x00 && lpBuf[h + 2] == 0x00
                                        || lpBuf[h] != 0x00 && lpBuf[h - 1] == 0x00
                                        || lpBuf[h] == 0x00 && lpBuf[h + 1] == 0x00
                                        || lpBuf[h] == 0x00 && lpBuf[h + 2] == 0x00 && lpBuf[h + 3] != 0x00
                                        || lpBuf[h] == 0x00 && lpBuf[h - 1] == 0x00
                                        || lpBuf[h - 2] == 0x20
                                        )
                                    {
                                        if (h >= (buflen - (1 * 4096)))
                                        {
                                            return lstRecovered;
                                        }
                                        if (lpBuf[h] == 0x00 && lpBuf[h - 1] >= 0x0A && lpBuf[h - 2] > 0x00 && lpBuf[h - 3] > 0x00
                                            && lpBuf[h - 4] > 0x00 && lpBuf[h + 2] == 0x00)
                                        {
                                            break;
                                        }
                                        if (lpBuf[h + 1] == 0x00 && lpBuf[h + 2] == 0x1a && lpBuf[h + 3] == 0x00 && lpBuf[h] >= 0x80)
                                        {
                                            h = h + 3;
                                            break;
                                        }
                                        if (lpBuf[h] == 0x20 && lpBuf[h + 1] == 0x00 && lpBuf[h + 2] == 0x00 && lpBuf[h + 3] == 0x00)
                                        {
                                            h = h + 4;
                                            break;
                                        }

                                        h++;
                                    }
                                }

                                string.Format("\nNext unknown==%d", h);
                                // From the stop point h steps back 3 bytes, or 4 when the byte
                                // before is above 0x80. It steps back once more when the byte
                                // before that has its high bit set, so it lands on a length that
                                // may take one or two bytes.
                                h = h - 2;
                                if (lpBuf[h - 1] > 0x80)
                                {
                                    h = h - 2;
                                }
                                else
                                {
                                    h = h - 1;
                                }
                                if ((lpBuf[h - 1] & 0x80) == 0x80 || lpBuf[h - 1] >= 0x80)
                                {
                                    h = h - 1;
                                }
                                ff = h;
                                // A length byte with its high bit set is read as a two-byte value
                                // through GetValue, and ff moves past the first byte. Example:
                                // 0x81 0x20 gives a recordLen of 160.
                                recordLen = lpBuf[ff];
                                if ((recordLen & 0x80) == 0x80 || recordLen > 0x80)
                                {
                                    recordLen = GetValue(lpBuf[ff], lpBuf[ff + 1]);
                                    ff++;
                                    string.Format("\n=========%d:%d", recordLen, firstLen);
                                }
                                recordStart = ff;

                                // A zero length means ff is not on a record. ff is nudged forward
                                // by 2 or 1 when a zero lies shortly after; otherwise the inner
                                // loop is left with ff moved 9 bytes on.
                                if (recordLen == 0x00)
                                {
                                    if (lpBuf[ff + 4] == 0x00)
                                    {
                                        ff = ff + 2;
                                    }
                                    else if (lpBuf[ff + 3] == 0x00)
                                    {
                                        ff = ff + 1;
                                    }
                                    else
                                    {
                                        firstTimeFlag = false;
                                        ff = ff + 9;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A non-zero length moves ff onto the row id that follows it.
                                    ff++;
                                }
                            }

                            // Short-name path: ff skips two bytes, q4 briefly holds the next byte,
                            // and after two more bytes ff is taken as both the record start and
                            // the header start.
                            if (shortname == true)
                            {
                                ff = ff + 2;
                                q4 = lpBuf[ff];
                                ff = ff + 2;
                                recordStart = ff;
                                headerStart = ff;
                                headerLen = 0;
                                // headerLen was just set to 0, so this scan always runs. From ff +
                                // 22 it looks for two neighbouring bytes that both lie in 0x28 to
                                // 0x80, taken as the first text of the payload. Their distance
                                // from ff is the header length.
                                if (headerLen > 44 || headerLen < 20)
                                {
                                    i = ff + 22;
                                    while (lpBuf[i] < 0x28 || lpBuf[i] > 0x80 || lpBuf[i + 1] < 0x28 || lpBuf[i + 1] > 0x80)
                                    {
                                        if (i > (buflen - (1 * 4096)))
                                        {
                                            return lstRecovered;
                                        }
                                        i++;
                                    }
                                    headerLen = i - ff;
                                }
                                if (headerLen > 0)
                                {
                                    recordLen = 0;
                                    i = ff + headerLen;
                                    // Walks from the payload start to the first zero that follows
                                    // a non-zero byte, or to a 0x0E 0x07 or 0x0D 0x44 pair, which
                                    // is taken as the start of the next record.
                                    for (; lpBuf[i] != 0x00 || lpBuf[i] != 0x00 && lpBuf[i - 1] == 0x00 || lpBuf[i] == 0x00 && lpBuf[i - 1] == 0x00; i++)
                                    {
                                        if (i > (buflen - (1 * 4096)))
                                        {
                                            return lstRecovered;
                                        }
                                        if (lpBuf[i] == 0x0E && lpBuf[i + 1] == 0x07 || lpBuf[i] == 0x0D && lpBuf[i + 1] == 0x44)
                                        {
                                            break;
                                        }
                                    }
                                    // When the walk stopped on such a pair, the end is the byte
                                    // before it. Otherwise i steps back over the bytes in front of
                                    // the next record, two to four depending on high bits, and one
                                    // more when it lands on a byte of 0x20 or less.
                                    if (lpBuf[i] == 0x0E && lpBuf[i + 1] == 0x07 && (lpBuf[i + 2] == 0x01 || lpBuf[i + 2] == 0x00)
                                        || lpBuf[i] == 0x0D && lpBuf[i + 1] == 0x44 && (lpBuf[i + 2] == 0x01 || lpBuf[i + 2] == 0x00))
                                    {
                                        i--;
                                    }
                                    else if (lpBuf[i] == 0x0E && lpBuf[i + 1] == 0x07 ||
                                        lpBuf[i] == 0x0D && lpBuf[i + 1] == 0x44)
                                    {
                                        i--;
                                    }
                                    else
                                    {
                                        if (lpBuf[i] > 0x80)
                                        {
                                            i = i - 2;
                                        }
                                        else
                                        {
                                            i = i - 1;
                                        }
                                        if ((lpBuf[i - 1] & 0x80) == 0x80)
                                        {
                                            i = i - 2;
                                        }
                                        else
                                        {
                                            i = i - 1;
                                        }
                                        if (lpBuf[i] <= 0x20)
                                        {
                                            i = i - 1;
                                        }
                                    }
                                    // recordLen runs from recordStart to this end, and q4 is the
                                    // payload left after the header.
                                    recordLen = i - recordStart;
                                    recordEnd = i;
                                }
                                q4 = recordLen - headerLen;
                            }


                            else
                            {
                                // Normal path: ff is on the row id, which is one byte, or two when
                                // the first is above 0x80. The header length byte follows it.
                                recordId = lpBuf[ff];
                                if (recordId > 0x80)
                                {
                                    recordId = GetValue(lpBuf[ff], lpBuf[ff + 1]);
                                    ff++;
                                }
                                ff++;
                                headerStart = ff;
                                headerLen = lpBuf[ff];
                                // A header length byte other than 20 is not trusted. The header is
                                // measured instead, from at least 23 bytes on to the first pair of
                                // bytes in 0x28 to 0x80, so a measured header is at least 23 bytes
                                // long. hiphenflag counts the bytes above 0x80 passed on the way.
                                if (headerLen > 20 || headerLen < 20)
                                {
                                    hiphenflag = 0;
                                    for (i = ff; i < ff + 23; i++)
                                    {
                                        if (i >= (buflen - (1 * 4096)))
                                        {
                                            return lstRecovered;
                                        }
                                        if (lpBuf[i] > 0x80)
                                        {
                                            hiphenflag++;
                                        }
                                    }
                                    for (; lpBuf[i] < 0x28 || lpBuf[i] > 0x80 || lpBuf[i + 1] < 0x28 || lpBuf[i + 1] > 0x80; i++)
                                    {
                                        if (i >= (buflen - (1 * 4096)))
                                        {
                                            return lstRecovered;
                                        }
                                        if (lpBuf[i] > 0x80)
                                        {
                                            hiphenflag++;
                                        }
                                    }
                                    headerLen = i - ff;
                                }
                                // Moves ff past the header length byte onto the first serial type.
                                ff++;
                                // The end search runs only when the bytes up to recordStart +
                                // recordLen + 1 lie before the last page.
                                if (recordStart + recordLen + 1 < (buflen - (1 * 4096)))
                                {
                                    recordLen = 0;
                                    i = ff + headerLen;
                                    // Walks the payload as in the short-name path, but also keeps
                                    // going through neighbouring ASCII letters or digits. It stops
                                    // at three zeros after a byte, at a high byte followed by 0x00
                                    // 0x1A 0x00 (moving 3 on), at a 0x0E 0x07 or 0x0D 0x44 pair,
                                    // or 5 bytes past a 0x20 followed by three zeros.
                                    for (; lpBuf[i] != 0x00
                                        || lpBuf[i] != 0x00 && lpBuf[i - 1] == 0x00
                                        || lpBuf[i] == 0x00 && lpBuf[i - 1] == 0x00
                                        || lpBuf[i] == 0x00 && lpBuf[i + 1] == 0x00
                                        || isAsciiValue(lpBuf[i]) && isAsciiValue(lpBuf[i - 1]); i++)
                                    {
                                        if (lpBuf[i + 1] == 0x00 && lpBuf[i + 2] == 0x00 && lpBuf[i + 3] == 0x00)
                                        {
                                            break;
                                        }
                                        //a little junk to skip
                                        if (lpBuf[i + 1] == 0x00 && lpBuf[i + 2] == 0x1a && lpBuf[i + 3] == 0x00 && lpBuf[i] >= 0x80)
                                        {
                                            i = i + 3;
                                            break;
                                        }
                                        if (i > (buflen - (1 * 4096))
                                            || (lpBuf[i] == 0x0E && lpBuf[i + 1] == 0x07)
                                            || (lpBuf[i] == 0x0D && lpBuf[i + 1] == 0x44))
                                        {
                                            break;
                                        }
                                        if (lpBuf[i] == 0x20 && lpBuf[i + 1] == 0x00 && lpBuf[i + 2] == 0x00 && lpBuf[i + 3] == 0x00)
                                        {
                                            i = i + 5;
                                            break;
                                        }
                                    }
                                    // The end is then set back as in the short-name path, except
                                    // when i sits on a 0x20 byte, where it stays.
                                    if (lpBuf[i] == 0x0E && lpBuf[i + 1] == 0x07 && (lpBuf[i + 2] == 0x01 || lpBuf[i + 2] == 0x00)
                                        || lpBuf[i] == 0x0D && lpBuf[i + 1] == 0x44 && (lpBuf[i + 2] == 0x01 || lpBuf[i + 2] == 0x00))
                                    {
                                        i--;
                                    }
                                    else if (lpBuf[i] != 0x20)
                                    {
                                        string.Format("\nNext unknown==%d", i);
                                        i = i - 2;
                                        if (lpBuf[i] > 0x80)
                                        {
                                            i = i - 2;
                                        }
                                        else
                                        {
                                            i = i - 1;
                                        }
                                        if ((lpBuf[i - 1] & 0x80) == 0x80 || lpBuf[i - 1] > 0x80)
                                        {
                                            i = i - 2;
                                        }
                                        else
                                        {
                                            i = i - 1;
                                        }
                                        if (lpBuf[i] <= 0x20)
                                        {
                                            i = i - 1;
                                        }
                                    }
                                    recordLen = i - recordStart;
                                    recordEnd = i;
                                }
                                q4 = recordLen - headerLen;
                                string.Format("\\Payload Len Rr==%d", q4);
                                // Small fixes to ff before the serial types are read. A zero
                                // followed by two more zeros skips 2 bytes, and unless the bytes
                                // around ff fit the expected pattern, ff moves 1 on.
                                if (lpBuf[ff + 1] == 0x00 && lpBuf[ff + 2] == 0x00 && lpBuf[ff] == 0x00)
                                {
                                    ff = ff + 2;
                                }
                                if (lpBuf[ff - 2] != 0x00 || lpBuf[ff] >= 0x50 || lpBuf[ff - 1] <= 0x50 || lpBuf[ff + 5] != 0x00 || lpBuf[ff + 15] <= 0x80)
                                {
                                    ff++;
                                }
                            }

                            // A first serial type above 0x38 is stepped over. A zero one may mean
                            // ff is past the header: the next 22 bytes are checked, and if a zero
                            // ends a short low run, ff rewinds to 15 bytes before it.
                            // BoundaryIndex keeps the same point from causing a second rewind.
                            formatLen = lpBuf[ff];
                            if (formatLen > 0x38)
                            {
                                ff = ff + 1;
                            }
                            else if (formatLen == 0x00)
                            {
                                i = ff;
                                while (lpBuf[i] < 0x7f && lpBuf[i] < 0x80 && lpBuf[i] != 255 && (i - ff) < 22)
                                {
                                    i = i + 1;
                                }
                                if ((i - ff) < 15 && lpBuf[i - 1] == 0x00 && BoundaryIndex != i)
                                {
                                    BoundaryIndex = i;
                                    ff = i - 15;
                                }
                            }
                            // Only records with a header of 22 to 26 bytes, plus one byte per
                            // count in hiphenflag, and a positive record and payload length are
                            // decoded. Every other record moves ff on by 5 at the bottom of the
                            // loop. Example: with two high bytes counted, a 28-byte header is
                            // accepted.
                            if (headerLen >= 22 && headerLen <= 26 + hiphenflag && recordLen > 0 && q4 > 0)
                            {
                                // The first three serial types must each be 0 (NULL) or 15 and
                                // above, which rules out the small types 1 to 14 in those columns.
                                if (lpBuf[ff] == 0x00 || lpBuf[ff] >= 15)
                                {
                                    if (lpBuf[ff + 1] == 0x00 || lpBuf[ff + 1] >= 15)
                                    {
                                        if (lpBuf[ff + 2] == 0x00 || lpBuf[ff + 2] >= 15)
                                        {
                                            int j1 = 0;
                                            // Each serial type is read as one byte, or as two when
                                            // the first is above 0x80, computed as (first - 0x80)
                                            // * 128 + second. Example: 0x81 0x0F gives 143, a text
                                            // of (143 - 13) / 2 = 65 bytes.
                                            formatLen = lpBuf[ff];
                                            if (formatLen > 0x80)
                                            {
                                                j1 = lpBuf[ff + 1];
                                                formatLen = ((formatLen - 0x80) * 128) + j1;
                                                ff = ff + 1;
                                            }
                                            ff = ff + 1;

                                            // The second column is read the same way. Its length
                                            // goes into phoneLen, but the column is decoded as the
                                            // second name part further down.
                                            phoneLen = lpBuf[ff];
                                            if (phoneLen > 0x80)
                                            {
                                                j1 = lpBuf[ff + 1];
                                                phoneLen = ((phoneLen - 0x80) * 128) + j1;
                                                ff = ff + 1;
                                            }
                                            ff = ff + 1;

                                            // Third column, whose bytes are later stepped over
                                            // without being kept.
                                            imLen = lpBuf[ff];
                                            if (imLen > 0x80)
                                            {
                                                j1 = lpBuf[ff + 1];
                                                imLen = ((imLen - 0x80) * 128) + j1;
                                                ff = ff + 1;
                                            }
                                            ff = ff + 1;

                                            uint birthdayValue = 0;
                                            birthdayLen = 0;
                                            // The next twelve serial types are turned into text
                                            // lengths as they are read and summed into
                                            // birthdayLen. The phone search later starts that many
                                            // bytes past the third column. Example: types 23 and
                                            // 17 among the twelve add 5 + 2 = 7.
                                            for (i = 0; i < 12; i++)
                                            {
                                                birthdayValue = lpBuf[ff];
                                                if (birthdayValue > 0x80)
                                                {
                                                    uint j5 = lpBuf[ff + 1];
                                                    birthdayValue = ((birthdayValue - 0x80) * 128) + j5;
                                                    ff = ff + 1;
                                                }
                                                if (birthdayValue > 0)
                                                {
                                                    // birthdayValue is unsigned, so a value of 13 or
                                                    // less is set to 0 instead of being subtracted. The
                                                    // 1200 cap further on throws out a record whose
                                                    // total gets too large.
                                                    birthdayValue = birthdayValue > 13 ? (birthdayValue - 13) / 2 : 0;
                                                }
                                                if (birthdayValue > 0)
                                                {
                                                    birthdayLen = birthdayLen + (int)birthdayValue;
                                                }
                                                ff = ff + 1;
                                            }
                                            // A zero followed by 0x55 shifts ff by one before the
                                            // next serial type is read.
                                            if (lpBuf[ff] == 0x00 && lpBuf[ff + 1] == 0x55)
                                            {
                                                ff = ff + 1;
                                            }

                                            // The column after those twelve. Its bytes are the
                                            // ones searched for a phone number.
                                            notesLen = lpBuf[ff];
                                            if (notesLen > 0x80)
                                            {
                                                j1 = lpBuf[ff + 1];
                                                notesLen = ((notesLen - 0x80) * 128) + j1;
                                                ff = ff + 1;
                                            }
                                            ff = ff + 1;

                                            //calculation for int value
                                            formatLen = (formatLen - 13) / 2;
                                            phoneLen = (phoneLen - 13) / 2;
                                            imLen = (imLen - 13) / 2;
                                            notesLen = (notesLen - 13) / 2;

                                            formatLen = formatLen > 0 ? formatLen : 0;
                                            phoneLen = phoneLen > 0 ? phoneLen : 0;
                                            imLen = imLen > 0 ? imLen : 0;
                                            notesLen = notesLen > 0 ? notesLen : 0;
                                            birthdayLen = birthdayLen > 0 ? birthdayLen : 0;

                                            // Fits the column lengths into the payload q4, in
                                            // order. Each keeps its size while room is left and is
                                            // cut to the remainder otherwise, and any column met
                                            // once the payload is used up becomes 0. Example with
                                            // q4 = 20: lengths 8, 10 and 5 become 8, 10 and 2,
                                            // leaving 0 for the rest. The last length is cut to
                                            // fit but not added to k1.
                                            int k1 = 0;
                                            if (k1 < q4 && formatLen > 0)
                                            {
                                                formatLen = formatLen <= q4 ? formatLen : q4;
                                                k1 = k1 + formatLen;
                                            }
                                            else formatLen = 0;
                                            if ((k1 < q4) && phoneLen > 0)
                                            {
                                                phoneLen = phoneLen <= (q4 - k1) ? phoneLen : q4 - k1;
                                                k1 = k1 + phoneLen;
                                            }
                                            else phoneLen = 0;
                                            if ((k1 < q4) && imLen > 0)
                                            {
                                                imLen = imLen <= (q4 - k1) ? imLen : q4 - k1;
                                                k1 = k1 + imLen;
                                            }
                                            else imLen = 0;
                                            if ((k1 < q4) && birthdayLen > 0)
                                            {
                                                birthdayLen = birthdayLen <= (q4 - k1) ? birthdayLen : q4 - k1;
                                                k1 = k1 + birthdayLen;
                                            }
                                            else birthdayLen = 0;
                                            if ((k1 < q4) && notesLen > 0)
                                            {
                                                notesLen = notesLen <= (q4 - k1) ? notesLen : q4 - k1;
                                            }
                                            else notesLen = 0;

                                            // size sums the decoded column lengths, leaving out
                                            // birthdayLen. A size of zero marks the record as
                                            // skipped.
                                            if (formatLen > 0) size += formatLen;
                                            if (phoneLen > 0) size += phoneLen;
                                            if (imLen > 0) size += imLen;
                                            if (notesLen > 0) size += notesLen;

                                            // The record is also skipped when the birthday span is
                                            // over 1200 bytes, or when the payload or birthday
                                            // span would reach into the last page.
                                            if (birthdayLen > (1200) || (q4 + ff) > (buflen - (1 * 4096)) || birthdayLen + ff > (buflen - (1 * 4096)))
                                            {
                                                size = 0;
                                            }

                                            // Moves ff to the payload start, the first byte after
                                            // the header.
                                            ff = headerStart + headerLen;

                                            //Get First name
                                            if (recordId > 0)
                                            {
                                                string str = null;
                                                str = mySubStr(lpBuf, ff, formatLen);
                                                if (IsIOS6NormalContact(str, "", recordId, lstContact) > 0)
                                                {
                                                    size = 0;
                                                    if (recordStart + recordLen + 1 < (buflen - (1 * 4096)))
                                                    {
                                                        if (lpBuf[recordStart + recordLen + 1] <= 0x20)
                                                        {
                                                            ff = recordEnd;
                                                        }
                                                        else
                                                        {
                                                            ff = recordEnd;
                                                        }
                                                    }
                                                }
                                            }

                                            if (size > 0)
                                            {

                                                // Every payload byte up to two before recordEnd must
                                                // lie in 0x20 to 0x80, or be one of the two bytes of
                                                // a UTF-8 no-break space (0xC2, 0xA0). The first
                                                // other byte skips the record and leaves ff on that
                                                // byte.
                                                for (i = ff; i < recordEnd - 2; i++)
                                                {
                                                    if (lpBuf[i] < 0x20 || lpBuf[i] > 0x80)
                                                    {
                                                        if (lpBuf[i] != 0xc2 && lpBuf[i] != 0xa0)
                                                        {
                                                            string.Format("\nSKIPPED DUE TO INVALID DATA:%d", i);
                                                            size = 0;
                                                            ff = i;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (lpBuf[ff] >= 0x30 && lpBuf[ff] <= 0x39)
                                                { //phone number in place of a name
                                                    size = 0;
                                                }
                                            }

                                            // Records with nothing decodable, or with no column to
                                            // search for a phone, are dropped. continue starts the
                                            // next inner iteration from the current ff.
                                            if (size <= 0 || notesLen <= 0)
                                            {
                                                continue;
                                            }

                                            string firstname = null;
                                            string middlename = null;

                                            if (formatLen > 0)
                                            {
                                                // First column: it is decoded, and ff moves past it
                                                // whether or not mySubStr returned text.
                                                firstname = mySubStr(lpBuf, ff, formatLen);
                                                ff += formatLen;
                                            }

                                            if (phoneLen > 0)
                                            {
                                                // Second column, kept as the second part of the
                                                // name.
                                                middlename = mySubStr(lpBuf, ff, phoneLen);
                                                ff += phoneLen;
                                            }

                                            if (imLen > 0)
                                            {
                                                // Third column: ff steps over it, and its text is
                                                // not kept.
                                                mySubStr(lpBuf, ff, imLen);
                                                ff += imLen;
                                            }

                                            string phone = "";
                                            //Get Phone
                                            if (notesLen > 0)
                                            {
                                                // A phone is looked for only when the bytes just
                                                // after ff + birthdayLen look like number text. The
                                                // range "(" to "9" covers digits and the characters
                                                // ( ) * + , - . /. A no-break space byte in the
                                                // first position also passes.
                                                if (((lpBuf[ff + birthdayLen + 1] >= '(' && lpBuf[ff + birthdayLen + 1] <= '9') || lpBuf[ff + birthdayLen + 1] == ' ')
                                                    && ((lpBuf[ff + birthdayLen + 2] >= '(' && lpBuf[ff + birthdayLen + 2] <= '9') && (lpBuf[ff + birthdayLen + 3] >= '(' && lpBuf[ff + birthdayLen + 3] <= '9'))
                                                    || (lpBuf[ff + birthdayLen + 1] == 0xa0 || lpBuf[ff + birthdayLen + 1] == 0xc2))
                                                {
                                                    // From ff + birthdayLen the scan goes backward over
                                                    // spaces, "+", digits and no-break space bytes,
                                                    // turning the latter into spaces in lpBuf. ff ends
                                                    // on the first byte before that run. Only the
                                                    // in-memory copy changes, not the file.
                                                    for (j = ff + (birthdayLen); lpBuf[j] == ' ' || lpBuf[j] == '+'
                                                                                                 || char.IsDigit((char)(lpBuf[j]))
                                                                                                 || lpBuf[j] == 0xa0 || lpBuf[j] == 0xc2; j--)
                                                    {
                                                        if (lpBuf[j] == 0xa0 || lpBuf[j] == 0xc2)
                                                            lpBuf[j] = (byte)' ';

                                                    }
                                                    ff = j;
                                                    // The same replacement runs over the notesLen bytes
                                                    // from ff. GetNormalPhoneNumber splits on spaces, so
                                                    // it then treats the former no-break spaces as
                                                    // separators.
                                                    for (i = ff; i < ff + notesLen; i++)
                                                    {
                                                        if (lpBuf[i] == 0xa0 || lpBuf[i] == 0xc2)
                                                            lpBuf[i] = (byte)' ';
                                                    }
                                                    // A result exactly notesLen characters long is
                                                    // treated as the no-match fallback and dropped. ff
                                                    // then moves past the searched bytes.
                                                    phone = GetNormalPhoneNumber(lpBuf, ff, notesLen);
                                                    if (phone.Length == notesLen)
                                                        phone = "";
                                                    ff = ff + notesLen;
                                                }
                                            }

                                            if (emailLen > 0)
                                            {
                                                mySubStr(lpBuf, ff, emailLen);
                                                ff += emailLen;
                                            }
                                            // The name joins the first and second parts, each
                                            // followed by a space, so "Ann" and "Lee" give "Ann
                                            // Lee ". The duplicate check compares this form,
                                            // trailing space included, and Recover stores it.
                                            string Name = "";
                                            if (firstname != null && firstname.Length > 0)
                                            {
                                                Name = Name + firstname + " ";
                                            }
                                            if (middlename != null && middlename.Length > 0)
                                            {
                                                Name = Name + middlename + " ";
                                            }

                                            // A row is added only if no earlier row has the same
                                            // name text, the name is over 3 characters counting
                                            // the trailing space, and the phone is over 3
                                            // characters. Example: "Al " is exactly 3 characters,
                                            // so it is dropped.
                                            int bFlag = 1;
                                            for (int l = 0; l < lstRecovered.Items.Count; l++)
                                            {
                                                if (lstRecovered.Items[l] == null) continue;
                                                if (lstRecovered.Items[l].SubItems[1].Text == null) continue;
                                                if (lstRecovered.Items[l].SubItems[1].Text == Name)
                                                {
                                                    bFlag = 0;
                                                    break;
                                                }
                                            }
                                            if (bFlag == 1 && Name.Length > 3 && phone != null && phone.Length > 3)
                                            {
                                                count++;
                                                ListViewItem lvi = lstRecovered.Items.Add((count).ToString());
                                                lvi.SubItems.Add(Name);
                                                lvi.SubItems.Add(phone);
                                            }

                                            // Every branch here moves ff to one past recordEnd.
                                            // When the record ends too close to the last page,
                                            // scanning stops and the list built so far is
                                            // returned.
                                            if (recordStart + recordLen + 4 < (buflen - (1 * 4096)))
                                            {
                                                if (lpBuf[recordStart + recordLen + 1] <= 0x20 && lpBuf[recordStart + recordLen + 4] != 0)
                                                {
                                                    if (lpBuf[recordStart + recordLen + 1] <= 0x0E && lpBuf[recordStart + recordLen + 3] <= 0x01)
                                                    {
                                                        ff = recordEnd + 1;
                                                    }
                                                    else
                                                    {
                                                        ff = recordEnd + 1;
                                                    }
                                                }
                                                else
                                                {
                                                    ff = recordEnd + 1;
                                                }
                                            }
                                            else
                                            {
                                                return lstRecovered;
                                            }
                                            continue;
                                        }
                                    }
                                }
                            }
                            // Records that fail the header checks move ff 5 bytes on before the
                            // next attempt.
                            ff = ff + 5;
                        }
                    }
                }
            }
            return lstRecovered;
        }

        /// <summary>
        /// Returns subitem 1 of the first row whose subitem 2 equals phno, or an empty string when
        /// no row does.
        /// </summary>
        private string GetNameForPhone(string phno, ListView lvContactsLocal)
        {
            for (int k = 0; k < lvContactsLocal.Items.Count; k++)
            {
                ListViewItem lvitem = lvContactsLocal.Items[k];
                if (lvitem.SubItems.Count > 0)
                {
                    if (lvitem.SubItems[2].Text == phno)
                    {
                        return lvitem.SubItems[1].Text;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns 10 when the row of lvContactLocal whose item text equals recID also matches the
        /// name, and 0 otherwise; RecoverContacts treats any positive result as an existing
        /// contact. A row id above 128 counts as a match on the id alone. Example: with a row ("5",
        /// "Ann"), recID 5 with "Ann" gives 10, and recID 5 with "Bob" gives 0.
        /// </summary>
        private int IsIOS6NormalContact(string strname, string strphno, int recID, ListView lvContactLocal)
        {
            int i;

            for (i = 0; i < lvContactLocal.Items.Count; i++)
            {
                ListViewItem lvitem = lvContactLocal.Items[i];
                if (lvitem.SubItems[0].Text == recID.ToString())
                {
                    if (recID > 128)
                    {
                        return 10;
                    }
                    var itemName = lvitem.SubItems[1].Text;
                    int j = 0;
                    // The name is compared with every subitem of the row, including the row id
                    // text at index 0.
                    for (int k = 0; k < lvContactLocal.Items[i].SubItems.Count; k++)
                    {
                        if (lvContactLocal.Items[i].SubItems[k].Text == strname)
                        {
                            j = 1;
                            break;
                        }
                    }
                    // An empty name never counts as a match, even against a row with an empty
                    // First value.
                    if (strname.Length > 0 && j > 0)
                    {
                        return 10;
                    }
                    else if (strphno.Length > 0)
                    {
                        // When a phone is given, a row whose phone subitem equals it also counts
                        // as a match.
                        string str = GetNameForPhone(strphno, lvContactLocal);
                        if (str.Length > 0)
                        {
                            return 10;
                        }
                        else return 0;
                    }
                    else return 0;
                }
            }
            // No row has this row id, so the record is not counted as an existing contact.
            return 0;
        }

    }
}

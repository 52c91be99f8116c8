/*
 * Parses a line-based template file into TemplateRecord objects. Template.Read skips lines
 * starting with "#" and starts a new TemplateRecord at each ".item" line. Each ".sublist N" line
 * goes to the SubList numbered N of the most recent record, which is created on first use, and
 * other lines are ignored. Tokenize strips the leading keyword and the word after it, and GetToken
 * then splits the rest into fields, honouring double quotes and backslash escapes. A line that
 * fails to parse is logged and skipped, and reading goes on with the next line.
 */
using System;
using System.Collections.Generic;

using Alvovio.CCS.Business.Standards.Schema;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// <summary>
    /// Acts as its own enumerator, so only one pass can run at a time. GetEnumerator resets the
    /// cursor, so each foreach starts from the first record.
    /// </summary>
    public class SubList : System.Collections.IEnumerable, System.Collections.IEnumerator, ICloneable
    {
        public int SubListNumber;
        /// <summary>
        /// -1 means before the first record; MoveNext advances it and Current reads at it.
        /// </summary>
        int position = -1;

        private List<Record> SubListRecord = new List<Record>();
        public SubList()
        {
        }
        public SubList(int index)
        {
            SubListNumber = index;
        }
        public void Clear()
        {
            foreach (Record rec in SubListRecord)
            {
                rec.Clear();
            }
            SubListRecord.Clear();

            // Setting the number to -1 means a cleared sublist no longer matches any non-negative
            // number in FindIndex lookups.
            SubListNumber = position = -1;
        }
        public bool IsEmpty()
        {
            return (SubListRecord.Count <= 0);
        }

        public void ParseAndAddRecordToSubList(String readline)
        {
            // If tokenizing fails, the line is logged and no record is added.
            Record rec = new Record();
            try
            {
                rec.record = TemplateRecord.Tokenize(readline);
                SubListRecord.Add(rec);
            }
            catch (Exception ex)
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, "Unable to process input Line: {0}", readline);
                Logger.DisplayAndLogException(ex);
            }
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }
        public bool MoveNext()
        {
            // Advances only while another record exists: with two records the positions go 0, then
            // 1, and the next MoveNext returns false with position still at 1.
            if (position < SubListRecord.Count - 1)
            {
                position++;
                return true;
            }

            return false;
        }
        public void Reset()
        {
            position = -1;
        }
        public Object Current
        {
            get
            {
                // Reading Current with position at -1, before the first MoveNext, throws from the
                // list indexer.
                return SubListRecord[position];
            }
        }
        public string GetSublistType()
        {
            // Sublist 3, for example, gives ".sublist 3".
            return String.Format(".sublist {0}", SubListNumber);
        }
        public object Clone()
        {
            // MemberwiseClone copies only the fields, so the clone shares the same record list as
            // the original and starts at the original's position.
            return this.MemberwiseClone();
        }
    }

    public class Template
    {
        #region Member variables
        /// <summary>
        /// Read sets this, and DisplayContent shows it in its heading.
        /// </summary>
        private string TemplateFile = "";
        #endregion

        private List<TemplateRecord> _listTR = new List<TemplateRecord>();
        public List<TemplateRecord> ListTR
        {
            get
            {
                return _listTR;
            }
            set
            {
                _listTR = value;
            }
        }

        public void Clear()
        {
            foreach (TemplateRecord tr in ListTR)
            {
                tr.Clear();
            }
            ListTR.Clear();
        }
        public void Read(string TemplateFilePath)
        {
            // Existing records are cleared first, so each Read replaces the previous content
            // instead of adding to it.
            Clear();
            TemplateFile = TemplateFilePath;

            System.IO.StreamReader file = new System.IO.StreamReader(TemplateFilePath);

            TemplateRecord tr = null;

            while (!file.EndOfStream)
            {
                // Whitespace-only lines become empty after trimming and match none of the branches
                // below.
                String readline = file.ReadLine().Trim();

                try
                {
                    // ignore comments
                    if (readline.StartsWith("#"))
                    {
                        continue;
                    }
                    // Create new TR if .item is the first word
                    if (readline.StartsWith(".item", StringComparison.CurrentCultureIgnoreCase))
                    {
                        try
                        {
                            tr = new TemplateRecord();
                            tr.SetRecord(readline);
                            ListTR.Add(tr);
                        }
                        catch (Exception ex)
                        {
                            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, "Unable to process input Line: {0}", readline);
                            Logger.DisplayAndLogException(ex);
                            // After a failed ".item" line, tr is null, so the ".sublist" lines
                            // that follow are ignored until the next ".item".
                            tr = null;
                        }
                    }
                    // if sublist and tr is initialized
                    else if (readline.StartsWith(".sublist", StringComparison.CurrentCultureIgnoreCase) && tr != null)
                    {
                        // Only the text before the first double quote is searched for the number,
                        // so digits inside quoted fields are not taken for it. If the pattern
                        // finds no match, Groups[1].Value is empty and Int32.Parse throws, which
                        // the outer catch logs.
                        string[] words = readline.Split('"');
                        System.Text.RegularExpressions.Regex regObj = new System.Text.RegularExpressions.Regex(@".sublist (\d+)");
                        System.Text.RegularExpressions.Match matchObj = regObj.Match(words[0]);

                        int index = Int32.Parse(matchObj.Groups[1].Value);

                        // Lines with the same number go to one SubList in file order, even when
                        // lines of other sublists come between them.
                        int sublistIndex = tr.ListSubList.FindIndex(delegate(SubList p) { return p.SubListNumber == index; });
                        if (sublistIndex >= 0)
                        {
                            tr.ListSubList[sublistIndex].ParseAndAddRecordToSubList(readline);
                        }
                        else
                        {
                            SubList sublist = new SubList(index);
                            sublist.ParseAndAddRecordToSubList(readline);

                            tr.ListSubList.Add(sublist);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, "Unable Process To Parse The Line '{0}'", readline);
                    Logger.DisplayAndLogException(ex);
                }
            }
            file.Close();
        }

        public void DisplayContent()
        {
            Console.WriteLine("Printing content of template: '{0}'", TemplateFile);

            foreach (TemplateRecord template in ListTR)
            {
                RegistryTemplateItem item = new RegistryTemplateItem(template);
                item.DisplayContent();
            }
            Console.WriteLine("End of Content. \n\n");
        }
    }
    /// <summary>
    /// Holds one ".item" line's fields in Item and its sublists in ListSubList, in order of first
    /// appearance.
    /// </summary>
    public class TemplateRecord
    {
        public Record Item;
        public List<SubList> ListSubList;

        public TemplateRecord()
        {
            Item = new Record();
            ListSubList = new List<SubList>();
        }
        public void Clear()
        {
            foreach (SubList subList in ListSubList)
            {
                subList.Clear();
            }
            ListSubList.Clear();
            Item.Clear();
        }

        /// <summary>
        /// Reads one token from the front of line and removes it, along with the following
        /// whitespace, from line through the ref. A backslash makes the next character literal, so
        /// "\\" gives one backslash. Inside trimChar quotes, spaces are kept. Outside quotes, a
        /// token ends at a space, a tab or the end of the line.
        /// </summary>
        public static String GetToken(ref String line, char trimChar)
        {
            String TokenStr = "";
            bool _escChar = false;
            int curIndex = 0;
            bool trimOpen = false;
            bool addSpace = false;

            // For "ab cd", the loop stops at the space, returns "ab" and leaves "cd" in line; for
            // "\"a b\" c", it returns "a b" and leaves "c".
            foreach (char ch in line)
            {
                curIndex++;

                if (ch == '\\')
                {
                    if (_escChar == false)
                    {
                        _escChar = true;
                    }
                    else
                    {
                        TokenStr += ch;
                        _escChar = false;
                    }
                    continue;
                }

                // An escaped character is added as is, even a quote or a space, so \" inside a
                // quoted field keeps a quote without closing the field.
                if (_escChar == true)
                {
                    TokenStr += ch;
                    _escChar = false;
                    continue;
                }

                if (ch == trimChar)
                {
                    if (trimOpen == false)
                    {
                        // A quote that follows unquoted text ends the token there, without
                        // consuming the quote: line keeps the rest from the quote on.
                        TokenStr = TokenStr.Trim();
                        if (TokenStr.Length > 0)
                        {
                            // For example, 'ab"cd"' returns "ab" and leaves "\"cd\"" for the next
                            // call.
                            line = (line.Substring(curIndex - 1)).Trim();
                            break;
                        }
                        trimOpen = true;
                        addSpace = false;
                    }
                    else
                    {
                        // The closing quote ends the token; everything between the quotes, spaces
                        // included, stays in it.
                        addSpace = true;
                    }
                }
                else
                {
                    if (trimOpen == true)
                    {
                        TokenStr += ch;
                    }
                    else
                    {
                        TokenStr += ch;
                        // Trimming here drops leading spaces, so an unquoted token ends on
                        // whitespace only after it holds at least one visible character.
                        TokenStr = TokenStr.Trim();

                        // curIndex equals line.Length at the last character, so a token running to
                        // the end of the line also ends here.
                        if ((TokenStr.Length > 0) && ((ch == ' ') || (ch == '\t') || (curIndex == line.Length)))
                        {
                            addSpace = true;
                        }
                    }
                }

                // When the token ends, line keeps the rest, which is empty at the end of the line.
                if (addSpace == true)
                {
                    line = (line.Substring(curIndex)).Trim();
                    break;
                }
            }

            return (TokenStr);
        }

        public static List<String> Tokenize(String line)
        {
            char trimChar = '\"';
            List<String> strlis = new List<String>();

            line = line.Trim();
            if (line.StartsWith(".item", StringComparison.CurrentCultureIgnoreCase) ||
                line.StartsWith(".sublist", StringComparison.CurrentCultureIgnoreCase))
            {
                // The first cut removes the keyword up to the earliest space or tab, and the
                // second cut removes the next word, so ".item 3 \"a b\" c" yields the fields "a b"
                // and "c". When no whitespace follows, a cut does nothing, so a bare ".item" stays
                // and becomes the only field.
                int index = line.IndexOf(" ", StringComparison.CurrentCultureIgnoreCase);
                int index2 = line.IndexOf("\t", StringComparison.CurrentCultureIgnoreCase);

                if (index == -1)
                {
                    index = index2;
                }
                else if ((index2 >= 0) && (index > index2))
                {
                    index = index2;
                }

                if (index > 0)
                {
                    line = line.Substring(index + 1).Trim();
                }
                index = line.IndexOf(" ", StringComparison.CurrentCultureIgnoreCase);
                index2 = line.IndexOf("\t", StringComparison.CurrentCultureIgnoreCase);

                if (index == -1)
                {
                    index = index2;
                }
                else if ((index2 >= 0) && (index > index2))
                {
                    index = index2;
                }

                if (index > 0)
                {
                    line = line.Substring(index + 1).Trim();
                }

            }

            // GetToken shortens line on each call, and the loop collects tokens until line is
            // empty.
            while (line.Length > 0)
            {
                strlis.Add(GetToken(ref line, trimChar));
            }

            return strlis;
        }

        /// <summary>
        /// Takes fields only from quoted spans, each running from a quote to the next quote that is
        /// followed by whitespace or the end of the line, and strips one quote from each end. Text
        /// before a span's opening quote is dropped, and a remaining part with fewer than two
        /// quotes throws.
        /// </summary>
        public static List<String> TokenizeObsolete(String line)
        {
            List<String> strlis = new List<String>();

            line.Trim();

            while (line.Length > 0)
            {
                String temp;

                int index1 = line.IndexOf('\"');
                int index2 = line.IndexOf('\"', index1 + 1);

                if (index2 >= 0)
                {
                    if (index2 <= line.Length)
                    {
                        if (index2 + 1 != line.Length)
                        {
                            if ((line[index2 + 1] != ' ') && (line[index2 + 1] != '\t'))
                            {
                                // Skips quotes that are followed by other text: in "\"a\"b\" c",
                                // the quote after a is followed by b, so the span extends to the
                                // next quote and the field is a"b.
                                while (index2 >= 0 && index2 <= line.Length)
                                {
                                    if (index2 + 1 == line.Length || line[index2 + 1] == ' ' || line[index2 + 1] == '\t')
                                    {
                                        break;
                                    }
                                    index2 = line.IndexOf('\"', index2 + 1);
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("Unable to process line");
                }

                // Check for error case
                if ((index2 < 0) || (index2 > line.Length)) break;

                temp = line.Substring(index1, index2 - index1 + 1).Trim();
                line = line.Substring(index2 + 1);

                if (temp[0] == '"')
                {
                    temp = temp.Substring(1);
                }
                if (temp[temp.Length - 1] == '"')
                {
                    temp = temp.Substring(0, temp.Length - 1);
                }

                strlis.Add(temp);
            }

            return strlis;
        }

        public string Field(int col)
        {
            String str = "";

            // A column past the end of the fields gives an empty string.
            if (col < Item.record.Count)
            {
                str = Item.record[col];
            }
            return str;
        }

        public void SetRecord(string readline)
        {
            Item = new Record();
            Item.record = Tokenize(readline);
        }

        public string GetString()
        {
            // Writes a literal "N" rather than a stored item number.
            return ".item N" + Item.GetString();
        }

        public SubList GetSubList(int sublistnumber)
        {
            // When no sublist has the number, a new empty SubList with that number is returned,
            // not null; a matching one comes back as a shallow clone sharing its records.
            SubList ret = new SubList(sublistnumber);

            int index = ListSubList.FindIndex(delegate(SubList p) { return p.SubListNumber == sublistnumber; });

            if (index >= 0)
            {
                ret = (SubList)(ListSubList[index].Clone());
            }

            return ret;
        }

        public void DisplayContent()
        {
            Console.WriteLine(this.GetString());

            foreach (SubList subList in ListSubList)
            {
                // foreach calls GetEnumerator, which resets the cursor, so each sublist is listed
                // from its first record.
                foreach (Record sublist in subList)
                {
                    Console.WriteLine(subList.GetSublistType() + sublist.GetString());
                }
            }

        }
    }
}

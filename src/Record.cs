/*
 * Holds one parsed row as an ordered list of raw field strings and lets callers read fields by
 * position with surrounding double quotes removed.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    public class Record
    {
        public List<string> record = new List<string>();

        public void Clear()
        {
            record.Clear();
        }

        public void Add(string strValue)
        {
            record.Add(strValue);
        }

        public int Count()
        {
            return record.Count;
        }

        public string Field(int col)
        {
            // A column past the end returns "", so short rows read as empty fields. A negative
            // column still throws from the list indexer.
            string strRetField = "";
            if (col < record.Count)
            {
                strRetField = record[col];
                // Trim strips every leading and trailing quote character, for example "M" in
                // quotes becomes M.
                strRetField = strRetField.Trim(new Char[] { '"' });
            }
            return strRetField;
        }

        public string GetString()
        {            
            string retVal = "";
            // Each field is written as a tab, a space and the field in quotes, so fields a and b
            // give that pattern twice. An empty row gives "".
            foreach (string strField in record)
                retVal += string.Format("\t \"{0}\"", strField);

            return retVal;
        }
    }
}

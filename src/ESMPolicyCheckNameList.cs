/*
 * Maps an XML name list, with a contents attribute and repeated entry elements, to objects for
 * XmlSerializer, and tells whether the list holds template files.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    public class ESMPolicyCheckNameList
    {
        private const string CheckAttributeContentsValue = "Template";

        private string _contents;
        private List<ESMTemplateFile> _listOfTemplateFiles;

        public ESMPolicyCheckNameList()
        {
        }


        [XmlAttribute("contents")]
        public string Contents
        {
            get { return _contents; }
            set { _contents = value; }
        }

        [XmlElement("entry")]
        public List<ESMTemplateFile> ESMTemplateFileList
        {
            // Never returns null: the list is created on first read and the setter ignores null,
            // so callers can add entries directly.
            get
            {
                if (_listOfTemplateFiles == null)
                {
                    _listOfTemplateFiles = new List<ESMTemplateFile>();
                }
                return _listOfTemplateFiles;
            }
            set
            {
                if (value != null)
                {
                    _listOfTemplateFiles = value;
                }
            }
        }

        public bool IsNameListTemplateList()
        {
            // True only when contents is exactly "Template". The invariant-culture comparison is
            // case-sensitive, so "template" gives false.
            return (Contents != null && string.Compare(Contents, CheckAttributeContentsValue, System.StringComparison.InvariantCulture) == 0);
        }
    }
}

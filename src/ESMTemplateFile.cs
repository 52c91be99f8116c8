/*
 * Maps one template file name to and from the value attribute of an XML entry element for
 * XmlSerializer.
 */
using System.Xml.Serialization;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    public class ESMTemplateFile
    {
        private string _value;

        public ESMTemplateFile()
        {
        }

        [XmlAttribute("value")]
        public string TemplateFileName
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}

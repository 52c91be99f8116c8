/*
 * Holds the data types used during migration: CIA and access ratings, fixed custom target type
 * definitions, builders for data collection queries and filters, configuration elements and
 * sections read by AppConfigData, message records made of operator and value pairs, and a
 * positional view of a patch template record. Ratings arrive as strings from configuration, are
 * parsed to shorts, and are then turned into Risk.Standards enums, with unknown numbers falling
 * back to NoImpact or None. DataCollectionQueryCreator keeps static state: Initialize must run on
 * the template content before GetDataCollectionQuery, and each Initialize call replaces what the
 * previous one read.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using Alvovio.CCS.Business.Standards.Schema;
using Alvovio.CSM.Risk.Standards;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// <summary>
    /// Stores each rating as a short. In the Get methods, 1, 2 and 3 select specific enum members
    /// and any other value maps to NoImpact or None.
    /// </summary>
    internal class CIARatings
    {
        private short _confidentiality;
        private short _availability;
        private short _authentication;
        private short _accessvector;
        private short _accesscomplexity;
        private short _integrity;
        public CIARatings()
        {
            // Defaults make an unrated check report no impact. Confidentiality, integrity and
            // availability start at NoImpact, and the other three start at the short value of
            // Authentication.None.
            Confidentiality = Integrity =Availability = (short)Alvovio.CSM.Risk.Standards.CheckCIA.NoImpact;
            Authentication = AccessVector = AccessComplexity = (short)Alvovio.CSM.Risk.Standards.Authentication.None;
        }

        public short Confidentiality
        {
            get
            {
                return _confidentiality;
            }

            set
            {
                _confidentiality = value;
            }
        }

        public short Integrity
        {
            get
            {
                return _integrity;
            }

            set
            {
                _integrity = value;
            }
        }

        public short Availability
        {
            get
            {
                return _availability;
            }

            set
            {
                _availability = value;
            }
        }

        public short Authentication
        {
            get
            {
                return _authentication;
            }

            set
            {
                _authentication = value;
            }
        }

        public short AccessVector
        {
            get
            {
                return _accessvector;
            }

            set
            {
                _accessvector = value;
            }
        }

        public short AccessComplexity
        {
            get
            {
                return _accesscomplexity;
            }

            set
            {
                _accesscomplexity = value;
            }
        }
		
		
        /// <summary>
        /// Takes the raw config string. Null or empty keeps the current value, digits such as "2"
        /// are parsed to 2, and text that is not an Int16, like "high" or "40000", makes
        /// Convert.ToInt16 throw.
        /// </summary>
        public void SetConfidentiality(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Confidentiality = Convert.ToInt16(value);
            }
        }

        public void SetIntegrity(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Integrity = Convert.ToInt16(value);
            }
        }

        public void SetAvailability(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Availability = Convert.ToInt16(value);
            }
        }

        /// <summary>
        /// The three access setters follow the same parsing rule as SetConfidentiality.
        /// </summary>
        public void SetAuthentication(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                Authentication = Convert.ToInt16(value);
            }
        }
        public void SetAccessVector(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                AccessVector = Convert.ToInt16(value);
            }
        }
        public void SetAccessComplexity(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                AccessComplexity = Convert.ToInt16(value);
            }
        }

        /// <summary>
        /// Maps 1, 2 and 3 to Low, Medium and High. Zero and every other number, including
        /// negatives, fall back to NoImpact.
        /// </summary>
        private Alvovio.CSM.Risk.Standards.CheckCIA GetCIA(short value)
        {
            Alvovio.CSM.Risk.Standards.CheckCIA cia = Alvovio.CSM.Risk.Standards.CheckCIA.NoImpact;

            switch (value)
            {
                case 1:
                    cia = Alvovio.CSM.Risk.Standards.CheckCIA.Low;
                    break;

                case 2:
                    cia = Alvovio.CSM.Risk.Standards.CheckCIA.Medium;
                    break;

                case 3:
                    cia = Alvovio.CSM.Risk.Standards.CheckCIA.High;
                    break;
            }

            return cia;
        }
        public Alvovio.CSM.Risk.Standards.CheckCIA GetConfidentiality()
        {
            return GetCIA(Confidentiality);
        }

        public Alvovio.CSM.Risk.Standards.CheckCIA GetIntegrity()
        {
            return GetCIA(Integrity);
        }

        public Alvovio.CSM.Risk.Standards.CheckCIA GetAvailability()
        {
            return GetCIA(Availability);
        }

        /// <summary>
        /// 1 gives Single, 2 gives Multiple and 3 gives NotRequired; anything else, including the
        /// default, gives None.
        /// </summary>
        public Alvovio.CSM.Risk.Standards.Authentication GetAuthentication()
        {
            Alvovio.CSM.Risk.Standards.Authentication authentication = Alvovio.CSM.Risk.Standards.Authentication.None;

            switch (Authentication)
            {
                case 1:
                    authentication = Alvovio.CSM.Risk.Standards.Authentication.Single;
                    break;

                case 2:
                    authentication = Alvovio.CSM.Risk.Standards.Authentication.Multiple;
                    break;

                case 3:
                    authentication = Alvovio.CSM.Risk.Standards.Authentication.NotRequired;
                    break;
            }

            return authentication;
        }
        /// <summary>
        /// The order here is 1 Network, 2 Local, 3 AdjacentNetwork, so a config value of 2 means
        /// Local. Other values give None.
        /// </summary>
        public Alvovio.CSM.Risk.Standards.AccessVector GetAccessVector()
        {
            Alvovio.CSM.Risk.Standards.AccessVector accessvector = Alvovio.CSM.Risk.Standards.AccessVector.None;

            switch (AccessVector)
            {
                case 1:
                    accessvector = Alvovio.CSM.Risk.Standards.AccessVector.Network;
                    break;

                case 2:
                    accessvector = Alvovio.CSM.Risk.Standards.AccessVector.Local;
                    break;

                case 3:
                    accessvector = Alvovio.CSM.Risk.Standards.AccessVector.AdjacentNetwork;
                    break;
            }

            return accessvector;
        }
        /// <summary>
        /// As in GetCIA, 1 to 3 map to Low, Medium and High, and other values map to None.
        /// </summary>
        public Alvovio.CSM.Risk.Standards.AccessComplexity GetAccessComplexity()
        {
            Alvovio.CSM.Risk.Standards.AccessComplexity accesscomplexity = Alvovio.CSM.Risk.Standards.AccessComplexity.None;

            switch (AccessComplexity)
            {
                case 1:
                    accesscomplexity = Alvovio.CSM.Risk.Standards.AccessComplexity.Low;
                    break;

                case 2:
                    accesscomplexity = Alvovio.CSM.Risk.Standards.AccessComplexity.Medium;
                    break;

                case 3:
                    accesscomplexity = Alvovio.CSM.Risk.Standards.AccessComplexity.High;
                    break;
            }

            return accesscomplexity;
        }
    }

    /// <summary>
    /// Fixed custom target type definitions for three asset types, each given as an asset type
    /// name, a targettype XML document and a UID.
    /// </summary>
    internal class CustomTargetTypeXmlConstant
    {
        //DB2
        public const string DB2_ASSET_TYPE = "DB2 Database";
        public const string DB2_TargetType_XML = "<targettype xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"..\\..\\..\\..\\..\\..\\..\\XMLSpecifications\\Content\\SourceType.xsd\">" +
  "  <UID>950E7094-2628-4E34-853A-2887F7B80FCD</UID>" +
  "  <name>DB2 Databases-Custom</name>" +
  "  <description>All DB2 Databases</description>" +
  "  <assetfilter assettype=\"syvenor-csm-AssetSystem-Asset-DB2-DB\">(&amp;(objectCategory=syvenor-csm-AssetSystem-Asset-DB2-DB)(syvenor-csm-AssetSystem-Asset-DB2-DB-DBname=*))</assetfilter>" +
  "  <mosfilter entity=\"DB2.DATABASE\"><![CDATA[(DB2.DATABASE.DBname Like '%')]]></mosfilter> " +
  "  <iscustom>true</iscustom>" +
  "</targettype>";
        private const string DB2_TargetType_UID = "950E7094-2628-4E34-853A-2887F7B80FCD";

        //Sybase
        public const string SYBASE_ASSET_TYPE = "Sybase Server";
        private const string Sybase_TargetType_UID = "FB6AD5D2-FDC6-4DA5-9AB5-A107359EDD94";
        public const string Sybase_TargetType_XML = "<targettype xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"..\\..\\..\\..\\..\\..\\..\\XMLSpecifications\\Content\\SourceType.xsd\">" +
  "  <UID>FB6AD5D2-FDC6-4DA5-9AB5-A107359EDD94</UID>" +
  "  <name>Sybase Servers-Custom</name>" +
  "  <description>All Sybase Servers</description>" +
  "  <assetfilter assettype=\"syvenor-csm-AssetSystem-Asset-SYBASE-SV\">(&amp;(objectCategory=syvenor-csm-AssetSystem-Asset-SYBASE-SV)(syvenor-csm-AssetSystem-Asset-SYBASE-SV-InstanceName=*))</assetfilter>" +
  "  <mosfilter entity=\"SYBASE.SERVER\"><![CDATA[(SYBASE.SERVER.InstanceName Like '%')]]></mosfilter>" +
  "  <iscustom>true</iscustom>" +
  "</targettype>";

        //ESX
        public const string ESX_ASSET_TYPE = "ESX Server";
        private const string ESX_TargetType_UID = "FD2EB7BE-69E9-4D5B-955A-30E01765EF1D";
        public const string ESX_TargetType_XML = "<targettype xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"..\\..\\..\\..\\..\\..\\..\\XMLSpecifications\\Content\\SourceType.xsd\">" +
  "  <UID>FD2EB7BE-69E9-4D5B-955A-30E01765EF1D</UID>" +
  "  <name>All VMware ESXI Machines-Custom</name>" +
  "  <description>Machines with any version of VMware ESXI</description>" +
  "  <assetfilter assettype=\"syvenor-csm-AssetSystem-Asset-VMWare-Machine\">(&amp;(objectCategory=syvenor-csm-AssetSystem-Asset-VMWare-Machine)(syvenor-csm-AssetSystem-Asset-VMWare-Machine-OSDistributionField=*VMware ESX*))</assetfilter>" +
  "  <mosfilter entity=\"VMware.EsxiMachines\"><![CDATA[VMware.EsxiMachines.OSDistributionField Like '%VMware ESX%']]></mosfilter>" +
  "  <iscustom>true</iscustom>" +
  "</targettype>";

        /// <summary>
        /// Returns the UID for an exact asset type name; it matches the UID element inside that
        /// type's XML. Any other name, including a different letter case, gives an empty string.
        /// </summary>
        public static String getUid(String assetType)
        {
            String UID = string.Empty;

            switch (assetType)
            {
                case DB2_ASSET_TYPE:
                    UID = DB2_TargetType_UID;
                    break;
                case SYBASE_ASSET_TYPE:
                    UID = Sybase_TargetType_UID;
                    break;
                case ESX_ASSET_TYPE:
                    UID = ESX_TargetType_UID;
                    break;
            }

            return UID;
        }
    }

    /// <summary>
    /// Static state shared by every caller: the entity name and field list from the last Initialize
    /// call feed every later GetDataCollectionQuery.
    /// </summary>
    internal static class DataCollectionQueryCreator
    {
        private static string MOSEntityName = "";
        private static List<string> MosEntityList = new List<string>();

        public static bool Initialize(String templateContent)
        {
            // Clearing first means a failed parse leaves an empty entity name and only the fields
            // read before the failure, not the previous template's values.
            MosEntityList.Clear();
            MOSEntityName = "";

            bool status = true;

            try
            {
                // The content is encoded as ASCII, so non-ASCII characters become '?' before
                // parsing. Setting XmlResolver to null stops the reader from resolving external
                // DTDs or entities.
                XmlTextReader xmlReader = new XmlTextReader(new MemoryStream(System.Text.Encoding.ASCII.GetBytes(templateContent)));
                xmlReader.XmlResolver = null;
                System.Xml.XPath.XPathDocument fXML = new System.Xml.XPath.XPathDocument(xmlReader);

                // Create the navigator
                System.Xml.XPath.XPathNavigator xmlNavigator = fXML.CreateNavigator();

                //get the mos entity name
                System.Xml.XPath.XPathNodeIterator nodeIter = xmlNavigator.Select(ESMConstants.MOSFIELDSPATH);
                nodeIter.MoveNext();
                // Only the first node matching MOSFIELDSPATH is read, and its entity name
                // attribute becomes the query name.
                MOSEntityName = nodeIter.Current.GetAttribute(ESMConstants.ALGOATTRIBMOSENTITYNAME, "");

                //get the mos filed iterator
                System.Xml.XPath.XPathNodeIterator nodeFieldsIter = nodeIter.Clone();

                // Move to the first child
                nodeFieldsIter.Current.MoveToFirstChild();

                // Collects the text of each child of that node in document order, skipping
                // children whose text is empty.
                do
                {
                    // Get the value of the element.
                    String mosField = nodeFieldsIter.Current.Value;
                    if (mosField.Length > 0)
                    {
                        MosEntityList.Add(mosField);
                    }

                } while (nodeFieldsIter.Current.MoveToNext());


            }
            catch (Exception ex)
            {
                // Any exception, including one from malformed XML, is logged and reported as false
                // rather than rethrown.
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.FATAL,"Error while reading MosFields");
                Logger.DisplayAndLogException(ex);
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Builds one AND filter on the policy name and module name, then copies the field list
        /// from the last Initialize. Without a prior Initialize, the name is empty and no fields
        /// are requested.
        /// </summary>
        public static DataCollectionQuery GetDataCollectionQuery(String policyName, String moduleName)
        {
            DataCollectionQuery dcQuery = new DataCollectionQuery();
            dcQuery.Name = MOSEntityName;

            Filter filter = new Filter();

            filter.FilterOperator = Operator.And;

            CreateFilter policyFilter = new CreateFilter(ESMConstants.EqualsOperator, policyName);
            CreateFilter moduleFilter = new CreateFilter(ESMConstants.EqualsOperator, moduleName);

            filter.FilterText.Add(policyFilter.GetFilterText(ESMConstants.MessageEntity_PolicyNameField));
            filter.FilterText.Add(moduleFilter.GetFilterText(ESMConstants.MessageEntity_ModuleNameField));

            dcQuery.FilterCollection.Filters.Add(filter);

            foreach (String mosField in MosEntityList)
            {
                dcQuery.Fields.Add(mosField);
            }

            return dcQuery;
        }
    }

    /// <summary>
    /// Holds one operator and one value, and turns them into filter text for a given field.
    /// </summary>
    internal class CreateFilter
    {
        String _Operator;
        String _Value;

        public CreateFilter(String Operator, String Value)
        {
            _Value = Value;
            _Operator = Operator;
        }

        public DataCollectionFilterText GetFilterText(String Field)
        {
            DataCollectionFilterText filterText = new DataCollectionFilterText();
            filterText.Field = Field;
            filterText.Operator = _Operator;

            // ** When we have module name as "[ALL ESM Modules]",
            // for some reason it creates issues while running DC Query.
            if (Field == ESMConstants.MessageEntity_ModuleNameField)
            {
                // This wrapping applies to the module name field only and happens before
                // ValueFormat is applied; the policy name field keeps its plain value.
                _Value = "[" + _Value + "]";
            }

            filterText.Value =  String.Format(ESMConstants.ValueFormat,_Value);

            return filterText;
        }
    }

    /// <summary>
    /// Config element for one check, keyed by check_id. Every attribute is required, so the
    /// configuration system rejects an element that lacks any of them when the section is loaded.
    /// </summary>
    internal class CheckInfoElement : System.Configuration.ConfigurationElement
    {
        [System.Configuration.ConfigurationProperty("check_id", IsKey = true, IsRequired = true)]
        public string CheckID
        {
            get { return (string)base["check_id"]; }
        }

        [System.Configuration.ConfigurationProperty("check_name_format", IsKey = false, IsRequired = true)]
        public string CheckNameFormat
        {
            get { return (string)base["check_name_format"]; }
        }

        [System.Configuration.ConfigurationProperty("default_description", IsKey = false, IsRequired = true)]
        public string DefaultDescription
        {
            get { return (string)base["default_description"]; }
        }

        //C - Confidentiality
       [System.Configuration.ConfigurationProperty("C", IsKey = false, IsRequired = true)]
        public string confidentiality
        {
           get { return (string)base["C"]; }
        }
       //I - Integrity
       [System.Configuration.ConfigurationProperty("I", IsKey = false, IsRequired = true)]
       public string integrity
       {
           get { return (string)base["I"]; }
       }
       //A - Availability
         [System.Configuration.ConfigurationProperty("A", IsKey = false, IsRequired = true)]
       public string availability
       {
           get { return (string)base["A"]; }
       }
       //H - Authentication
      [System.Configuration.ConfigurationProperty("H", IsKey = false, IsRequired = true)]
       public string authentication
       {
           get { return (string)base["H"]; }
       }
      //X - AccessComplexity
      [System.Configuration.ConfigurationProperty("X", IsKey = false, IsRequired = true)]
      public string accessComplexity
      {
          get { return (string)base["X"]; }
      }
       //V - AccessVector
      [System.Configuration.ConfigurationProperty("V", IsKey = false, IsRequired = true)]
      public string AccessVector
      {
          get { return (string)base["V"]; }
      }
      /// <summary>
      /// Builds ratings from the C, I, A, H, V and X attribute strings. An empty attribute keeps
      /// the CIARatings default, and a non-numeric one throws from its setter.
      /// </summary>
      public CIARatings GetCIARating()
        {
            CIARatings ciaRating = new CIARatings();
            ciaRating.SetConfidentiality(confidentiality);
            ciaRating.SetIntegrity(integrity);
            ciaRating.SetAvailability(availability);
            ciaRating.SetAuthentication(authentication);
            ciaRating.SetAccessVector(AccessVector);
            ciaRating.SetAccessComplexity(accessComplexity);
            return ciaRating;
        }

    }

    internal class CheckInfoElementCollection : System.Configuration.ConfigurationElementCollection
    {
        protected override System.Configuration.ConfigurationElement CreateNewElement()
        {
            return new CheckInfoElement();
        }

        /// <summary>
        /// Elements are keyed by check_id, which is how the configuration collection tells entries
        /// apart.
        /// </summary>
        protected override Object GetElementKey(System.Configuration.ConfigurationElement element)
        {
            return ((CheckInfoElement)(element)).CheckID;
        }
    }

    /// <summary>
    /// Exposes the checkInfoElement collection of the registry check section; AppConfigData casts
    /// the GetSection result to this type.
    /// </summary>
    internal class RegistryCheckInfoConfigSection : System.Configuration.ConfigurationSection
    {
        [System.Configuration.ConfigurationProperty("checkInfoElement")]
        public CheckInfoElementCollection RegistryCheckInfoElements
        {
            get { return (CheckInfoElementCollection)base["checkInfoElement"]; }

        }
    }

    internal class PatchCheckInfoConfigSection : System.Configuration.ConfigurationSection
    {
        [System.Configuration.ConfigurationProperty("checkInfoElement")]
        public CheckInfoElementCollection PatchCheckInfoElements
        {
            get { return (CheckInfoElementCollection)base["checkInfoElement"]; }
        }
    }

    /// <summary>
    /// Carries the ID, name and info parts of one message, each as an operator and value pair.
    /// </summary>
    internal class ESMMessageRecord
    {
        private ESMOperatorValue _messageIDField;
        public ESMOperatorValue MessageIDField
        {
            get
            {
                return _messageIDField;
            }
            set
            {
                _messageIDField = value;
            }
        }
        private ESMOperatorValue _nameField;
        public ESMOperatorValue NameField
        {
            get
            {
                return _nameField;
            }
            set
            {
                _nameField = value;
            }
        }
        private ESMOperatorValue _infoField;
        public ESMOperatorValue InfoField
        {
            get
            {
                return _infoField;
            }
            set
            {
                _infoField = value;
            }
        }
        public ESMMessageRecord(ESMOperatorValue idField, ESMOperatorValue nameField, ESMOperatorValue infoField)
        {
            MessageIDField = idField;
            NameField = nameField;
            InfoField = infoField;
        }
    }

    /// <summary>
    /// Config element describing one template type for an OS platform. templateExtension is the key
    /// and may list several extensions separated by commas.
    /// </summary>
    internal class ESMTemplateElement : System.Configuration.ConfigurationElement
    {
        [System.Configuration.ConfigurationProperty("specificOS", IsKey=false, IsRequired=true)]
        public string SpecificOS
        {
            get { return (string)base["specificOS"]; }
        }

        [System.Configuration.ConfigurationProperty("osPlatform", IsKey=false, IsRequired=true)]
        public string OSPlatform
        {
            get { return (string)base["osPlatform"]; }
        }

        [System.Configuration.ConfigurationProperty("templateDescription", IsKey = false, IsRequired = true)]
        public string TemplateDescription
        {
            get { return (string)base["templateDescription"]; }
        }

        [System.Configuration.ConfigurationProperty("templateExtension", IsKey = true, IsRequired = true)]
        public string TemplateExtension
        {
            get { return (string)base["templateExtension"]; }
        }
    }

    internal class ESMTemplateElementCollection : System.Configuration.ConfigurationElementCollection
    {
        protected override System.Configuration.ConfigurationElement CreateNewElement()
        {
            return new ESMTemplateElement();
        }

        /// <summary>
        /// The whole templateExtension string is the key, so "abc,xyz" and "abc" are separate
        /// entries.
        /// </summary>
        protected override Object GetElementKey(System.Configuration.ConfigurationElement element)
        {
            return ((ESMTemplateElement)(element)).TemplateExtension;
        }
    }

    /// <summary>
    /// The registry and patch template sections share ESMTemplateElementCollection and differ only
    /// in the config section they are read from.
    /// </summary>
    internal class ESMRegistryTemplateConfigSection : System.Configuration.ConfigurationSection
    {
        [System.Configuration.ConfigurationProperty("templateElement")]
        public ESMTemplateElementCollection ESMRegistryTemplateElements
        {
            get { return (ESMTemplateElementCollection)base["templateElement"]; }

        }
    }

    internal class ESMPatchTemplateConfigSection : System.Configuration.ConfigurationSection
    {
        [System.Configuration.ConfigurationProperty("templateElement")]
        public ESMTemplateElementCollection ESMPatchTemplateElements
        {
            get { return (ESMTemplateElementCollection)base["templateElement"]; }
        }
    }
        internal class ESMOperatorValue
    {
        private string _operator;
        private string _value;
        public string Operator
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
            }
        }
        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }
        /// <summary>
        /// Uses empty strings rather than null, so a default instance fails IsValid without further
        /// null checks.
        /// </summary>
        public ESMOperatorValue()
        {
            _operator = "";
            _value = "";
        }
        /// <summary>
        /// Both arguments must be non-null, since Trim is called on each; " = " is stored as "=".
        /// </summary>
        public ESMOperatorValue(string operation, string value)
        {
            _operator = operation.Trim();
            _value = value.Trim();
        }
        /// <summary>
        /// Valid only when both parts are non-null and non-empty. Because the two-argument
        /// constructor trims its input, a whitespace-only value passed there counts as empty.
        /// </summary>
        public bool IsValid()
        {
            return Operator != null && Value != null && Operator.Length > 0 && Value.Length > 0;
        }
    }

    /// <summary>
    /// Reads a TemplateRecord by fixed positions. Fields 0 to 8 hold the CERT ID, date, OS, OS
    /// version, patch ID, architecture, description, severity and type, and sublists 1 to 4 hold
    /// files, superseded patches, conditions and registry keys.
    /// </summary>
    internal class PatchTemplateItem
    {
        TemplateRecord TR;

        public PatchTemplateItem(TemplateRecord _TR)
        {
            TR = _TR;
        }

        public string GetCERT_ID()
        {
            return TR.Field(0);
        }
        public string GetDate()
        {
            return TR.Field(1);
        }
        public string GetOS()
        {
            return TR.Field(2);
        }
        public string GetOSVersion()
        {
            return TR.Field(3);
        }
        public string GetPatchID()
        {
            return TR.Field(4);
        }
        public string GetArchitecture()
        {
            return TR.Field(5);
        }
        public string GetDescription()
        {
            return TR.Field(6);
        }
        public int GetSeverity()
        {
            // Severity must be numeric text: Convert.ToInt32 returns 0 for null and throws for
            // text such as "high".
            return Convert.ToInt32(TR.Field(7));
        }
        public string GetType()
        {
            return TR.Field(8);
        }

        /// <summary>
        /// Field 8 codes are "M" for mandatory, "O" or "P" for optional and "F" for forbidden. The
        /// comparison is exact, so lower-case codes match none of them.
        /// </summary>
        public bool IsMandatory()
        {
            return TR.Field(8) == "M";
        }

        public bool IsOptional()
        {
            return TR.Field(8) == "O" || TR.Field(8) == "P";
        }

        public bool IsForbidden()
        {
            return TR.Field(8) == "F";
        }

        /// <summary>
        /// Sublist indexes start at 1, while field indexes start at 0.
        /// </summary>
        public SubList GetFilesSublist()
        {
            return TR.GetSubList(1);
        }
        public SubList GetSupersededSublist()
        {
            return TR.GetSubList(2);
        }
        public SubList GetConditionsSublist()
        {
            return TR.GetSubList(3);
        }
        public SubList GetRegistryKeysSublist()
        {
            return TR.GetSubList(4);
        }

        /// <summary>
        /// Drops text from the first ':' onward. For "f-" IDs the slice starts after the dash.
        /// Example: "f-1234:2" gives "1234", and "KB99" stays "KB99".
        /// </summary>
        public String GetTrimmedPatchID()
        {
            // The patch ID must not be null, because StartsWith is called on it directly.
            String PatchID = GetPatchID();

            int PatchStrBegin = 0;

            if (PatchID.StartsWith("f-"))
            {
                PatchStrBegin = PatchID.IndexOf('-') + 1;
                if (PatchStrBegin < 0)
                {
                    PatchStrBegin = 0;
                }
            }

            int PatchStrEnd = PatchID.IndexOf(':');

            if (PatchStrEnd < 0)
            {
                PatchStrEnd = PatchID.Length;
            }

            // For "f-77", begin is 2 and, with no colon, end is the length 4, so Substring(2, 2)
            // gives "77". For "KB99:3", begin is 0 and end is 4, giving "KB99".
            PatchID = PatchID.Substring(PatchStrBegin, PatchStrEnd - PatchStrBegin);
            return PatchID;
        }

        public void DisplayContent()
        {
            TR.DisplayContent();
        }
    }

}

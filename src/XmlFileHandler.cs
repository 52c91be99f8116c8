/*
 * Defines the classes XmlSerializer fills from a policy XML file. A policy root holds modules,
 * each module holds OS-version platforms, and each platform holds option elements, which are
 * checks with an optional name list. Collection and name-list getters create an empty object on
 * first read, and their setters ignore null, so callers can walk the tree without null checks.
 * ESMPolicyCheck also makes the conversion decisions: whether a check counts as enabled, whether
 * it is template based, and which of its template files are both supported and present on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Alvovio.Logging;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{            
    /// <summary>
    /// Maps the class to the root policy element. Name and Version come from its name and
    /// policy_version attributes.
    /// </summary>
    [XmlRoot("policy")]
    public class ESMPolicy
    {
        private string _name;
        private string _version;

        public ESMPolicy()
        { }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [XmlAttribute("policy_version")]
        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        private List<ESMPolicyModule> _esmModules;

        [XmlElement("module")]
        public List<ESMPolicyModule> ESMModules
        {
            get
            {
                // Creates the list on first read, so the getter never returns null.
                if (_esmModules == null)
                {
                    _esmModules = new List<ESMPolicyModule>();
                }
                return _esmModules;
            }
            set
            {
                // A null assignment is ignored and the current list is kept.
                if (value == null)
                {
                    return;
                }
                _esmModules = value;
            }
        }
    }
    
    public class ESMPolicyModule
    {
        private List<ESMPolicyOSPlatform> _esmOSPlatforms;

        private string _shortName;

        private bool _isAppModule;

        private string _assetTarget;

        public ESMPolicyModule()
        { }


        [XmlAttribute("short-name")]
        public string ShortName
        {
            get { return _shortName; }
            set { _shortName = value; }
        }

        [XmlElement("os-version")]
        public List<ESMPolicyOSPlatform> ESMOSPlatforms
        {
            get
            {
                if (_esmOSPlatforms == null)
                {
                    _esmOSPlatforms = new List<ESMPolicyOSPlatform>();
                }
                return _esmOSPlatforms;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                _esmOSPlatforms = value;
            }
        }

        /// <summary>
        /// IsAppModule and AssetTarget carry no XML mapping attribute, so XmlSerializer treats them
        /// as child elements named after the properties.
        /// </summary>
        public bool IsAppModule
        {
            get { return _isAppModule; }
            set { _isAppModule = value;}
        }

        public string AssetTarget
        {
            get { return _assetTarget; }
            set { _assetTarget = value; }
        }




    }
    
    public class ESMPolicyOSPlatform
    {
        private string _name;

        private List<ESMPolicyCheck> _esmPolicyChecks;

        public ESMPolicyOSPlatform()
        { }

        [XmlAttribute("name")]
        public string Name
        {
            get { return _name; }
            set
            {
                // A null name is ignored, and the previous name is kept.
                if (value == null)
                {
                    return;
                }

                _name = value;
            }
        }

        [XmlElement("option")]
        public List<ESMPolicyCheck> ESMPolicyChecks
        {
            get
            {
                if (_esmPolicyChecks == null)
                {
                    _esmPolicyChecks = new List<ESMPolicyCheck>();
                }
                return _esmPolicyChecks;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                _esmPolicyChecks = value;
            }
        }
    }

    public class ESMPolicyCheck
    {

        public const string CheckAttributeCheckableValueFalse = "false";
        public const string CheckAttributeStateValueEnabled = "Enabled";

        private string _commandLetter;
        private string _state;
        private string _checkable;
        
        private ESMPolicyCheckNameList _esmPolicyCheckNameList;

        public ESMPolicyCheck()
        { }

        [XmlAttribute("command-letter")]
        public string CommandLetter
        {
            get { return _commandLetter; }
            set { _commandLetter = value; }
        }

        [XmlAttribute("state")]
        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        [XmlAttribute("checkable")]
        public string Checkable
        {
            get { return _checkable; }
            set { _checkable = value; }
        }

        [XmlElement("namelist")]
        public ESMPolicyCheckNameList ESMCheckNameList
        {
            get
            {
                // Reading this property creates an empty name list when the XML had none.
                if (_esmPolicyCheckNameList == null)
                {
                    _esmPolicyCheckNameList = new ESMPolicyCheckNameList();
                }
                return _esmPolicyCheckNameList;
            }
            set 
            {
                if(value != null)
                {
                    _esmPolicyCheckNameList = value;
                }
            }
        }

        public bool IsTemplateBasedCheck()
        {
            // Reads the backing field rather than the property, so this test never creates an
            // empty name list as a side effect.
            return ((_esmPolicyCheckNameList != null) && (_esmPolicyCheckNameList.IsNameListTemplateList()));
        }

        public bool IsEnabled()
        {
            bool enabled = false;

            // Both comparisons are case-sensitive, and a null attribute never matches. State
            // Enabled gives true, and so does checkable false with any state, for example state
            // Disabled.
            if ( string.Compare(State, CheckAttributeStateValueEnabled, StringComparison.InvariantCulture) == 0  ||
                    string.Compare(Checkable, CheckAttributeCheckableValueFalse, StringComparison.InvariantCulture) == 0)
            {
               enabled = true; 
            }

            return enabled;
        }

        public List<string> GetTemplateListToBeProcessed(string moduleName, string currentOsPlatformName,string esmPolicyDirectory)
        {
            List<string> selectedTemplatesList = new List<string>();

            if (IsTemplateBasedCheck())
            {
                // Template files are visited in name-list order, and each name is printed to the
                // console before it is checked.
                List<ESMTemplateFile> templateList = ESMCheckNameList.ESMTemplateFileList;
                foreach (ESMTemplateFile templateFile in templateList)
                {
                    Console.WriteLine("Template File: {0}",templateFile.TemplateFileName);

                    //If we have support for template file in the ModuleConfigData.xml for the platform then
                    //check the user provided template is supported/exist.
                    ESMTemplateElement esmTemplateElement = AppConfigData.GetESMTemplateElement(moduleName, currentOsPlatformName, templateFile.TemplateFileName);

                    // A template with no entry in the module configuration is skipped without any
                    // message. Only supported templates that are missing on disk are logged as
                    // errors.
                    if (esmTemplateElement != null)
                    {
                            //Then we need to check the templates physically existence. 
                            //If not exists then log an error message.
                            FileInfo fileInfo = new FileInfo(esmPolicyDirectory + "\\template\\" + templateFile.TemplateFileName);

                            // The path joins the policy directory, a template folder and the file
                            // name with backslashes, so directory pol and file a.tmp give
                            // pol\template\a.tmp.
                            if (fileInfo.Exists)
                            {
                                // The bare file name is returned, not the full path that was
                                // checked.
                                selectedTemplatesList.Add(templateFile.TemplateFileName);
                            }
                            else
                            {
                                Logger.DisplayAndLogMessage(LogMessageLevels.Error, "Template file {0} does not exists",templateFile.TemplateFileName);
                            }
                    }
                }
            }

            // A check that is not template based returns an empty list.
            return selectedTemplatesList;
        }
    }
}

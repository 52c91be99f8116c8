/*
 * Reads an ESM policy file with XmlSerializer and marks each module whose short name begins with a
 * prefix from AppModule.xml as an app module with that prefix's asset target. It then builds a CCS
 * standard through ESMStandard. ConvertESMPolicyToCCSStandard drives the whole run, and
 * InitializePolicy must come first because InitializeStandard takes the policy's name, version and
 * directory from it. Each migratable module adds zero, one or two sections to the standard, and
 * app modules whose asset target matches one of three known constants also contribute a predefined
 * custom target type. CCSStandard reads through the ESMStandard built during conversion, so it can
 * only be read after ConvertESMPolicyToCCSStandard has run.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;


using Alvovio.CCS.Business.Standards.Schema;
using Alvovio.CCS.Business.Standards.Interface;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    //
    //    ESMPolicyToCCSStandardConverter
    //
    class ESMPolicyToCCSStandardConverter
    {
        // ESM policy to be converted.
        private ESMPolicy _esmPolicy;

        // Corresponding CCS standard.
        private ESMStandard _esmstandard;

        // esm policy directory
        private string _esmPolicyDirectory;

        // app modules map
        private Dictionary<string, string> _esmAppModulesMap;

        // Constructor
        public ESMPolicyToCCSStandardConverter()
        {
        }

        // CCS Standard.
        public Standard CCSStandard
        {
            get
            {
                return _esmstandard.CCSStandard;
            }
        }

        // esm policy directory
        public string ESMPolicyDirectory
        {
            // InitializePolicy overwrites this with the folder of the policy file, so a value set
            // before conversion does not survive it.
            get { return _esmPolicyDirectory; }
            set { _esmPolicyDirectory = value; }
        }

        public Dictionary<string, string> ESMAppModulesMap
        {
            // LoadAppModulesMapFromXml replaces this with a fresh map, and InitializePolicy calls
            // it during conversion, so a map assigned beforehand is discarded.
            get { return _esmAppModulesMap; }
            set { _esmAppModulesMap = value; }
        }

        /// <summary>
        /// Fills _esmPolicy, _esmPolicyDirectory and _esmAppModulesMap, and marks app modules in
        /// place on the deserialized module objects; messageExpression only decides whether the
        /// one-time warning below is raised.
        /// </summary>
        private void InitializePolicy(string esmPolicyFilePath, StandardCreator.MessageExpressionOption messageExpression)
        {
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Information, "Deserializing ESM policy.");

            XmlTextReader reader = new XmlTextReader(esmPolicyFilePath);
            // With no resolver set, the reader does not fetch external resources, such as a DTD,
            // that the policy file names.
            reader.XmlResolver = null;

            XmlSerializer serializer = new XmlSerializer(typeof(ESMPolicy));
            // Malformed XML, or a document that does not fit ESMPolicy, makes Deserialize throw,
            // which ends the conversion.
            _esmPolicy = (ESMPolicy)serializer.Deserialize(reader);
            reader.Close();
            // Everything before the last backslash or slash, e.g. "C:\p\pol.xml" gives "C:\p". The
            // path is a full one, so it holds at least one of them.
            _esmPolicyDirectory = esmPolicyFilePath.Substring(0, esmPolicyFilePath.LastIndexOfAny(new char[] { '\\', '/' }));

            // load app modules map
            LoadAppModulesMapFromXml();
            // The prefixes are copied to an array once and then tried against every module in the
            // key collection's order.
            Dictionary<String, String>.KeyCollection keyCollection = _esmAppModulesMap.Keys;
            // create an array
            string[] sarrayKeys = new string[keyCollection.Count];
            // copies the sarrayKeys elements starting at the specified array index.
            keyCollection.CopyTo(sarrayKeys, 0);

            bool appModulesWarningDone = false;
            foreach (ESMPolicyModule policyModule in _esmPolicy.ESMModules)
            {
                // set app module flag
                foreach (string appModuleName in sarrayKeys)
                {
                    // The break below makes the first matching prefix win, so with prefixes "ab"
                    // and "abc" a module "abcd" takes whichever comes first in the key collection.
                    // StartsWith here is case-sensitive under the current culture, unlike the
                    // map's own key lookup.
                    if (policyModule.ShortName.StartsWith(appModuleName))
                    {
                        policyModule.IsAppModule = true;

                        string assetTarget;
                        // The key came from the map itself, so this lookup always finds it.
                        _esmAppModulesMap.TryGetValue(appModuleName, out assetTarget);
                        policyModule.AssetTarget = assetTarget;

                        // The warning is logged and recorded in MainProgram.CriticalMessages at
                        // most once per call, and only in NUMERIC mode. For app modules, the
                        // handler ESMStandard builds when IncludeESMAgent is set always gets the
                        // STRING option.
                        if (appModulesWarningDone != true && messageExpression == StandardCreator.MessageExpressionOption.NUMERIC)
                        {
                            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Warning, "The ESM policy contains at least one application module, message expression type 'STRING' will be used to migrate application module checks");
                            appModulesWarningDone = true;
                            MainProgram.CriticalMessages.Add("The ESM policy contains at least one application module, message expression type 'STRING' has been used to migrate application module checks");
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Must follow InitializePolicy, because the standard is named and versioned from
        /// _esmPolicy and is handed the directory found there.
        /// </summary>
        private void InitializeStandard(string securityContentFilePath, List<int> desiredMessageCategories, bool checkForSuppressedMessages, StandardCreator.MessageExpressionOption messageExpression)
        {
            _esmstandard = new ESMStandard();

            _esmstandard.Initialize(_esmPolicy.Name, securityContentFilePath, _esmPolicyDirectory, desiredMessageCategories, checkForSuppressedMessages, messageExpression, _esmPolicy.Version);
        }

        /// <summary>
        /// Reads AppModule.xml from the current working directory, not the policy's directory.
        /// Every element with attributes below the root must carry both attributes or the whole
        /// load throws. A repeated prefix overwrites the earlier one, ignoring case.
        /// </summary>
        public void LoadAppModulesMapFromXml()
        {
            // Keys compare ignoring case under the invariant culture, so "ABC" and "abc" are the
            // same prefix.
            _esmAppModulesMap = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            string currentDir = System.IO.Directory.GetCurrentDirectory();
            string appModulesXmlPath = System.IO.Path.Combine(currentDir, @"AppModule.xml");
            // If AppModule.xml is missing, the reader throws and the conversion stops.
            XmlTextReader reader = new XmlTextReader(appModulesXmlPath);
            reader.XmlResolver = null;

            while (reader.Read())
            {
                // The XML declaration and the root element sit at depth 0 and are no entries.
                if (reader.Depth > 0 && reader.HasAttributes)
                {
                    // Elements at any depth below the root count as entries as long as they carry
                    // attributes; the element names themselves are not checked.
                    string shortNameStartWith = reader.GetAttribute("shortnamestartwith");
                    string assetTarget = reader.GetAttribute("assettarget");

                    if (String.IsNullOrEmpty(shortNameStartWith) || String.IsNullOrEmpty(assetTarget))
                    {
                        throw new System.Exception("AppModule.xml has some invalid entries.");
                    }

                    _esmAppModulesMap[shortNameStartWith] = assetTarget;
                }
            }
            reader.Close();
        }

        #region Public Interfaces
        // Convert to CCS Standard
        public void ConvertESMPolicyToCCSStandard(string esmPolicyFilePath, String securityContentFilePath, List<int> desiredMessageCategories, bool checkForSuppressedMessages, StandardCreator.MessageExpressionOption messageExpression)
        {
            // messageExpression reaches two places: the warning in InitializePolicy, and
            // ESMStandard, which stores it for the generators of ordinary modules.
            InitializePolicy(esmPolicyFilePath, messageExpression);
            InitializeStandard(securityContentFilePath, desiredMessageCategories, checkForSuppressedMessages, messageExpression);

            // Gathers custom target types across all app modules; they are applied to the standard
            // once, after the loop.
            TargetTypesCollection targetTypes = new TargetTypesCollection();
            foreach (ESMPolicyModule policyModule in _esmPolicy.ESMModules)
            {
                // A module switched off in the app config file gets no section, and its asset
                // target is not considered either.
                if (AppConfigData.IsModuleMigratable(policyModule.ShortName) == false)
                {
                    Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Warning, "The module '{0}' is not migratable as specified in the app config file. Skipping migration of checks for the module...", policyModule.ShortName);
                    continue;
                }

                List<Policy> policies = new List<Policy>();
                // An app module can yield up to two sections, one for each handler enabled in the
                // app config. An ordinary module yields at most one, and only when its section
                // received child policies.
                if (policyModule.IsAppModule)
                {
                    List<Policy> appModuleSections = _esmstandard.GenerateCCSSectionFromESMAppModule(policyModule);
                    if (appModuleSections != null && appModuleSections.Count > 0)
                    {
                        policies.AddRange(appModuleSections);
                    }
                }
                else
                {
                    Policy policy = _esmstandard.GenerateCCSSectionFromESMModule(policyModule);
                    if (policy != null && policy.Policies.Count > 0)
                    {
                        policies.Add(policy);
                    }
                }

                // Sections enter the standard before the target-type check, so a section is kept
                // even when its asset target is not enabled as a custom target.
                if (policies != null && policies.Count > 0)
                {
                    foreach (Policy policy in policies)
                    {
                        _esmstandard.CCSStandard.Policies.Add(policy);
                    }

                    if (policyModule.IsAppModule)
                    {
                        // An AssetTarget that is null or matches none of the three constants adds
                        // no target type.
                        switch (policyModule.AssetTarget)
                        {
                            case CustomTargetTypeXmlConstant.DB2_ASSET_TYPE:
                                // This continue moves to the next module; nothing follows the
                                // switch in the loop body, so it only skips the Add for a target
                                // that is not enabled in the app config.
                                if (AppConfigData.IsCustomTarget(CustomTargetTypeXmlConstant.DB2_ASSET_TYPE) == false) continue;
                                // The definition is handed to TargetType as XML text, and every
                                // module with this enabled target adds another new instance.
                                TargetType db2TargetType = new TargetType("<targettype xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"..\\..\\..\\..\\..\\..\\..\\XMLSpecifications\\Content\\SourceType.xsd\">  <UID>950E7094-2628-4E34-853A-2887F7B80FCD</UID>  <name>DB2 Databases-Custom</name>  <description>All DB2 Databases</description>  <assetfilter assettype=\"symc-csm-AssetSystem-Asset-DB2-DB\">(&amp;(objectCategory=symc-csm-AssetSystem-Asset-DB2-DB)(symc-csm-AssetSystem-Asset-DB2-DB-DBname=*))</assetfilter>  <mosfilter entity=\"DB2.DATABASE\"><![CDATA[(DB2.DATABASE.DBname Like '%')]]></mosfilter>   <iscustom>true</iscustom></targettype>");
                                targetTypes.Add(db2TargetType);
                                break;
                            case CustomTargetTypeXmlConstant.SYBASE_ASSET_TYPE:
                                if (AppConfigData.IsCustomTarget(CustomTargetTypeXmlConstant.SYBASE_ASSET_TYPE) == false) continue;
                                TargetType sybaseTargetType = new TargetType("<targettype xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"..\\..\\..\\..\\..\\..\\..\\XMLSpecifications\\Content\\SourceType.xsd\">  <UID>FB6AD5D2-FDC6-4DA5-9AB5-A107359EDD94</UID>  <name>Sybase Servers-Custom</name>  <description>All Sybase Servers</description>  <assetfilter assettype=\"symc-csm-AssetSystem-Asset-SYBASE-SV\">(&amp;(objectCategory=symc-csm-AssetSystem-Asset-SYBASE-SV)(symc-csm-AssetSystem-Asset-SYBASE-SV-InstanceName=*))</assetfilter>  <mosfilter entity=\"SYBASE.SERVER\"><![CDATA[(SYBASE.SERVER.InstanceName Like '%')]]></mosfilter>  <iscustom>true</iscustom></targettype>");
                                targetTypes.Add(sybaseTargetType);
                                break;
                            case CustomTargetTypeXmlConstant.ESX_ASSET_TYPE:
                                if (AppConfigData.IsCustomTarget(CustomTargetTypeXmlConstant.ESX_ASSET_TYPE) == false) continue;
                                TargetType esxiTargetType = new TargetType("<targettype xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xsi:noNamespaceSchemaLocation=\"..\\..\\..\\..\\..\\..\\..\\XMLSpecifications\\Content\\SourceType.xsd\">  <UID>FD2EB7BE-69E9-4D5B-955A-30E01765EF1D</UID>  <name>All VMware ESXI Machines-Custom</name>  <description>Machines with any version of VMware ESXI</description>  <assetfilter assettype=\"symc-csm-AssetSystem-Asset-VMWare-Machine\">(&amp;(objectCategory=symc-csm-AssetSystem-Asset-VMWare-Machine)(symc-csm-AssetSystem-Asset-VMWare-Machine-OSDistributionField=*VMware ESX*))</assetfilter>  <mosfilter entity=\"VMware.EsxiMachines\"><![CDATA[VMware.EsxiMachines.OSDistributionField Like '%VMware ESX%']]></mosfilter>  <iscustom>true</iscustom></targettype>");
                                targetTypes.Add(esxiTargetType);
                                break;
                        }
                    }
                }
            }

            // set the script target
            if (targetTypes.Count > 0)
            {
                // If no target type was collected, SetTargetTypesCollection is not called and the
                // standard keeps whatever target types it already had.
                _esmstandard.CCSStandard.SetTargetTypesCollection(targetTypes);
            }
        }
        #endregion Public Interfaces
    }
}

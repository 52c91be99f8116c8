/*
 * Builds an inline CCS Standard object and turns ESM policy modules into sections of it.
 * Initialize must run first. It creates the standard with a new UID, a time-stamped name, a
 * version and a description, stores the migration settings, and loads the security content XML
 * that later supplies each module's long name. The two Generate methods then create empty sections
 * with CreateAndInitializeSection and let ModuleCheckGenerator instances fill them, while the
 * caller decides whether to add the results to CCSStandard. The static helpers GenerateVersion and
 * GenerateContent supply version and content objects for both the standard and its sections.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using Alvovio.CCS.Business.Standards.Schema;

using Alvovio.CCS.Business.Standards.Interface;
using Alvovio.CCS.Business.Standards.Shared;
using System.Linq;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    // Represents the CCS Standard object generated from an ESM XML.
    class ESMStandard
    {
        // The name of the CCS Standard object.
        private string _standardName;

        // Binds to the actual CCS Standard object.
        private Standard _esmstandard;

        List<int> _desiredMessageCategories;
        bool _checkForSuppressedMessages;

        SecurityContentReader _securityContentReader;

        private StandardCreator.MessageExpressionOption _messageExpression;

        /// <summary>
        /// Set by Initialize and passed to every check generator built here.
        /// </summary>
        public string _esmPolicyDirectory;

        // public constructor.
        public ESMStandard()
        {
        }

        // Represents the CCS Standard object generated from an ESM policy.
        public Standard CCSStandard
        {
            get
            {
                return _esmstandard;
            }
        }

        public string Name
        {
            get
            {
                return _standardName;
            }
        }

        #region Initialize functions
        public void Initialize(string standardName, string securityContentFilePath, string esmPolicyDirectory, List<int> desiredMessageCategories, bool checkForSuppressedMessages, StandardCreator.MessageExpressionOption messageExpression, string policyVersion)
        {
            // A new standard is created on each call, so calling Initialize again discards
            // sections added to the earlier one.
            _esmstandard = new Standard(EvalObjectConnectionMode.Inline);

            _esmstandard.UID = Guid.NewGuid().ToString();
            // The UTC time of the call is appended in year:month:day_hour:minute:second form, so
            // two runs on one policy get distinct names unless they fall in the same second.
            // _standardName keeps the bare policy name, and that is what the generators receive.
            _esmstandard.Name = standardName + "_" + DateTime.Now.ToUniversalTime().ToString("yyyy:MM:dd_HH:mm:ss");
            _esmstandard.Version = GenerateVersion(true, true, true);
            string description = "This standard is created from ESM Policy Version " + policyVersion;
            // Only the description is filled; with the reference name and URL both empty,
            // GenerateContent adds no reference.
            _esmstandard.Content = GenerateContent(String.Empty, description, String.Empty, String.Empty);

            _standardName = standardName;
            _desiredMessageCategories = desiredMessageCategories;
            _checkForSuppressedMessages = checkForSuppressedMessages;
            _messageExpression = messageExpression;

            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Information, "Loading security content xml.");

            _securityContentReader = new SecurityContentReader();
            // Loaded once here and then passed by ref to every generator in later calls.
            _securityContentReader.LoadSecurityContentXml(securityContentFilePath);

            _esmPolicyDirectory = esmPolicyDirectory;
        }

        /// <summary>
        /// Each section gets its own new GUID, so the two sections an app module can get share a
        /// name but not a UID.
        /// </summary>
        public static Policy CreateAndInitializeSection(string sectionName)
        {
            Policy policy = new Policy(EvalObjectConnectionMode.Inline);

            policy.UID = Guid.NewGuid().ToString();
            policy.Name = sectionName;
            policy.Version = GenerateVersion(true, true, true);
            policy.Content = GenerateContent(String.Empty, String.Empty, String.Empty, String.Empty);

            return policy;
        }
        #endregion Initialize functions
        #region Helper Functions
        /// <summary>
        /// Starts from a new VersionInfo and applies each requested increase once, in major, minor,
        /// fix order; with all flags false, the untouched VersionInfo is returned.
        /// </summary>
        public static VersionInfo GenerateVersion(bool IncreaseMajorVer, bool IncreaseMinorVer, bool IncreaseFixVer)
        {
            VersionInfo versioninfo = new VersionInfo();
            if (IncreaseMajorVer)
            {
                versioninfo.IncreaseMajorVersion();
            }

            if (IncreaseMinorVer)
            {
                versioninfo.IncreaseMinorVersion();
            }

            if (IncreaseFixVer)
            {
                versioninfo.IncreaseFixVersion();
            }

            return versioninfo;
        }

        public static Content GenerateContent(string overview, string description, string referenceName, string referenceUrl)
        {
            Content content = new Content();

            content.Overview = overview;
            content.Description = description;

            // A reference is added when either the name or the URL is non-empty, for example a
            // name with an empty URL. Every caller in this class passes both empty, so their
            // content carries no references.
            if (!String.IsNullOrEmpty(referenceName) || !String.IsNullOrEmpty(referenceUrl))
            {
                Alvovio.CCS.Business.Standards.Reference reference = new Alvovio.CCS.Business.Standards.Reference();
                reference.Name = referenceName;
                reference.URL = referenceUrl;
                content.References.Add(reference);
            }
            return content;
        }
        #endregion Helper Functions

        #region Public Interfaces
        /// <summary>
        /// Returns null when the security content has no long name for the module; otherwise it
        /// returns a section that may hold no child policies, and the converter drops both cases.
        /// </summary>
        public Policy GenerateCCSSectionFromESMModule(ESMPolicyModule esmModule)
        {
            Policy policy = null;

            string moduleLongName = _securityContentReader.GetModuleLongName(esmModule.ShortName);
            if (String.IsNullOrEmpty(moduleLongName))
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, "Could not retrieve module long name for '{0}', skipping all checks for this module.\nKindly use updated Security Content Xml and updated SU Resources assembly.", esmModule.ShortName);
            }
            else
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Information, "Generating CCS section for ESM module '{0}'.", moduleLongName);
                policy = CreateAndInitializeSection(moduleLongName);
                // CreateModuleHandler receives the stored settings and both app-config inclusion
                // flags and returns the generator for this module.
                ModuleCheckGenerator moduleHandler = ModuleCheckGenerator.CreateModuleHandler(_standardName, esmModule, _esmPolicyDirectory, _checkForSuppressedMessages, _messageExpression, AppConfigData.IncludeSingleAsset(), AppConfigData.IncludeESMAgent());
                // The section and reader are passed by ref, so the returned policy is whatever
                // MigrateModule left in the variable.
                moduleHandler.MigrateModule(ref esmModule, ref policy, ref _securityContentReader, _desiredMessageCategories);
            }

            return policy;
        }

        /// <summary>
        /// Returns null when the long-name lookup fails, otherwise a list of zero, one or two
        /// sections that all carry the module's long name.
        /// </summary>
        public List<Policy> GenerateCCSSectionFromESMAppModule(ESMPolicyModule esmModule)
        {
            string moduleLongName = _securityContentReader.GetModuleLongName(esmModule.ShortName);
            if (String.IsNullOrEmpty(moduleLongName))
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Error, "Could not retrieve module long name for '{0}', skipping all checks for this module.\nKindly use updated Security Content Xml and updated SU Resources assembly.", esmModule.ShortName);
                return null;
            }

            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.Information, "Generating CCS section for ESM module '{0}'.", moduleLongName);
            List<Policy> policies = new List<Policy>();

            if (AppConfigData.IncludeSingleAsset())
            {
                Policy singleAssetSection = CreateAndInitializeSection(moduleLongName);
                // Receives the AssetTarget that the converter set on the module from the app
                // modules map.
                ModuleCheckGenerator singleAssetHandler = new ApplicationModuleCheckGenerator(_standardName, esmModule.ShortName, _esmPolicyDirectory, _checkForSuppressedMessages, esmModule.AssetTarget);
                singleAssetHandler.MigrateModule(ref esmModule, ref singleAssetSection, ref _securityContentReader, _desiredMessageCategories);

                if (singleAssetSection != null && singleAssetSection.Policies.Count > 0)
                {
                    policies.Add(singleAssetSection);
                }
            }

            if (AppConfigData.IncludeESMAgent())
            {
                Policy esmAgentSection = CreateAndInitializeSection(moduleLongName);
                // Uses the STRING option whatever mode was chosen for the run, which is what the
                // converter's NUMERIC-mode warning announces.
                ModuleCheckGenerator esmAgentHandler = new ModuleCheckGenerator(_standardName, esmModule.ShortName, _esmPolicyDirectory, _checkForSuppressedMessages, StandardCreator.MessageExpressionOption.STRING, false, true);
                esmAgentHandler.MigrateModule(ref esmModule, ref esmAgentSection, ref _securityContentReader, _desiredMessageCategories);

                // A section that received no child policies during migration is left out of the
                // list.
                if (esmAgentSection != null && esmAgentSection.Policies.Count > 0)
                {
                    policies.Add(esmAgentSection);
                }
            }

            return policies;
        }
        #endregion Public Interfaces
    }
}

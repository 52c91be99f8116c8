/*
 * Turns the enabled checks of one ESM application module into CCS checks placed under the supplied
 * CCS section. MigrateModule walks every OS platform and its checks, attaches a title, description
 * and message records read from the security content reader, and drops any check with no message
 * records as a critical message. Surviving checks are deduplicated and a CCS target type is
 * resolved from the asset type, either built as a custom target or taken from the platform
 * mapping. ProcessNonTemplateBasedChecks then builds one child section from them, and a
 * suppressed-message check can be added. If no target type resolves, nothing is added and the
 * module is reported as unsupported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Logging;

using risk = Alvovio.CSM.Risk.Standards;

using Alvovio.CCS.Business.Standards.Schema;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    internal class ApplicationModuleCheckGenerator : ModuleCheckGenerator
    {
        /// <summary>
        /// Asset type chosen at construction; MigrateModule tests it against the configured custom
        /// targets first and otherwise looks it up in the platform mapping.
        /// </summary>
        private string _assetType;

        /// <summary>
        /// Message expression is fixed to STRING, and the two trailing base flags, passed by the
        /// patch generator as includeSingleAsset and includeESMAgent, are set to true and false.
        /// </summary>
        public ApplicationModuleCheckGenerator(string policyName,
                string moduleName,
                string esmPolicyDirectory,
                bool checkForSuppressedMessages,
                string assetType)
            : base(policyName,
                moduleName,
                esmPolicyDirectory,
                checkForSuppressedMessages,
                StandardCreator.MessageExpressionOption.STRING,
                true,
                false)
        {
            _assetType = assetType;
        }

        public override void MigrateModule(ref ESMPolicyModule esmModule,
            ref Policy sectionForESMModule,
            ref SecurityContentReader securityContentReader,
            List<int> desiredMessageCategories)
        {
            // Long name and message categories are set before any check is processed, because the
            // warnings, the critical messages and the suppressed-message check below all use the
            // long name.
            _moduleLongName = securityContentReader.GetModuleLongName(this.Name);
            _desiredMessageCategories = desiredMessageCategories;

            List<ESMPolicyCheckEx> esmChecks = new List<ESMPolicyCheckEx>();

            foreach (ESMPolicyOSPlatform esmPlatform in esmModule.ESMOSPlatforms)
            {
                // Kept in the shared field so the platform being walked is visible to other
                // members while its checks are processed.
                _currentESMPlatform = esmPlatform;
                foreach (ESMPolicyCheck esmCheck in esmPlatform.ESMPolicyChecks)
                {
                    // Disabled checks are skipped, and so is any check whose command letter is
                    // already listed in _listHandledChecks.
                    if (esmCheck.IsEnabled() && !_listHandledChecks.Contains(esmCheck.CommandLetter))
                    {
                        ESMPolicyCheckEx esmCheckEx = new ESMPolicyCheckEx();
                        esmCheckEx.PolicyCheck = esmCheck;
                        esmCheckEx.OSPlatform = esmPlatform.Name;
                        esmCheckEx.GetCheckTitleAndDescription(this.Name, ref securityContentReader);
                        esmCheckEx.EsmMessageRecords = GetESMCheckMessageMapFromSecurityContent(ref securityContentReader, esmCheck.CommandLetter, _messageExpression);
                        // A check with a null or empty message map could not be matched by any CCS
                        // algorithm, so it is logged and recorded as critical instead of being
                        // kept.
                        if (esmCheckEx.EsmMessageRecords == null || esmCheckEx.EsmMessageRecords.Count <= 0)
                        {
                            Logger.DisplayAndLogMessage(LogMessageLevels.Warning,
                                "ESM check '{0}' does not generate any security messages. This check will not be migrated.",
                                esmCheckEx.CheckTitle);
                            string criticalMessage = String.Format("ESM check '{0}' does not generate any security messages. This check is not migrated.", esmCheckEx.CheckTitle);
                            MainProgram.CriticalMessages.Add(criticalMessage);
                        }
                        else
                        {
                            esmChecks.Add(esmCheckEx);
                        }
                    }
                }
            }

            // The same check enabled on several platforms is collected once per platform; the
            // comparer collapses such duplicates so each yields one CCS check.
            IEnumerable<ESMPolicyCheckEx> esmChecksFinal = esmChecks.Distinct(new ESMCheckExComparer());
            // Copied into a concrete list because ProcessNonTemplateBasedChecks takes a ref List
            // rather than a lazy sequence.
            List<ESMPolicyCheckEx> esmChecksFinalEx = new List<ESMPolicyCheckEx>();
            foreach (ESMPolicyCheckEx checkEx in esmChecksFinal)
            {
                esmChecksFinalEx.Add(checkEx);
            }

            TargetType ccsTargetType = null;
            // A custom target is built by hand: empty Mosfilter entity, UID from the custom target
            // constants and the asset name plus a suffix, so asset type AppX becomes AppX-Custom.
            if (AppConfigData.IsCustomTarget(_assetType))
            {
                ccsTargetType = new TargetType();
                ccsTargetType.Mosfilter.Entity = "";
                ccsTargetType.UID = new Guid(CustomTargetTypeXmlConstant.getUid(_assetType));
                ccsTargetType.Name = _assetType + "-Custom";
            }
            else
            {
                // Can return null for an asset type with no mapping, which leads to the
                // unsupported branch below.
                ccsTargetType = TargetTypesMapping.GetCCSTargetTypeForPlatforms(_assetType);
            }

            if (ccsTargetType != null)
            {
                // Stored in the shared property before the checks are generated; the
                // suppressed-message check below reads it back from there.
                CCSTargetType = ccsTargetType;
                ProcessNonTemplateBasedChecks(ref sectionForESMModule,
                    ref esmChecksFinalEx,
                    ref securityContentReader);
                // The suppressed-message check goes straight onto the module section, not the
                // child section, and gets no second target type.
                if (_checkForSuppressedMessages)
                {
                    Check suppressedMessageCheck =
                        GenerateCCSCheckForSuppressedMessages(CCSTargetType,
                            null,
                            _moduleLongName);
                    sectionForESMModule.Checks.Add(suppressedMessageCheck);
                }
            }
            else
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Warning,
                    "ESM application module '{0}' is not supported. Skipping migration of checks enabled for it.",
                    _moduleLongName);
                string criticalMessage = String.Format("ESM application module '{0}' is not supported. Skipped migration of checks enabled for it.", _moduleLongName);
                MainProgram.CriticalMessages.Add(criticalMessage);
            }
        }


        /// <summary>
        /// This method migrates the ESM checks that can be created without the ESM templates and adds
        /// a single new ESM Section for all such checks. If this method is unable to create CCS checks
        /// for the ESM checks, then no section is added to the ESM section.
        /// This method returns true, if one or more non template based checks were successfully 
        /// migrated.  Otherwise false.
        /// </summary>
        /// <param name="esmSection ref CCS section"></param>
        /// <param name="esmPolicyChecks ref List<ESMPolicyCheck>"></param>
        /// <returns> bool</returns>
        public bool ProcessNonTemplateBasedChecks(ref Policy esmSection, ref List<ESMPolicyCheckEx> esmPolicyChecks, ref SecurityContentReader securityContentReader)
        {
            // Stays false for an empty list, or when every check fails to initialize, in which
            // case no section is added.
            bool success = false;

            Policy section = ESMStandard.CreateAndInitializeSection("Non-Template Based Checks");
            if (esmPolicyChecks.Count > 0)
            {
                foreach (ESMPolicyCheckEx policyCheck in esmPolicyChecks)
                {
                    // Creation can return null; such a check is skipped entirely.
                    Check esmCheck = CreateAndInitializeCheck(policyCheck.CheckTitle, policyCheck.CheckDescription);
                    if (esmCheck != null)
                    {
                        // The six rating values come from the check's CIA ratings object.
                        esmCheck.Confidentiality = policyCheck.CiaRatings.GetConfidentiality();
                        esmCheck.Integrity = policyCheck.CiaRatings.GetIntegrity();
                        esmCheck.Availability = policyCheck.CiaRatings.GetAvailability();
                        esmCheck.Authentication = policyCheck.CiaRatings.GetAuthentication();
                        esmCheck.AccessComplexity = policyCheck.CiaRatings.GetAccessComplexity();
                        esmCheck.AccessVector = policyCheck.CiaRatings.GetAccessVector();

                        Logger.DisplayAndLogMessage(LogMessageLevels.Informational,
                            "Generating CCS check for ESM check '{0}'.",
                            policyCheck.CheckTitle);
                        // Source types start empty so that AddTargetTypeToCCSCheck supplies the
                        // only target types on the check.
                        esmCheck.SourceTypes = new TargetTypesCollection();
                        this.AddTargetTypeToCCSCheck(ref esmCheck);
                        // The algorithm is built from the message records gathered in
                        // MigrateModule, which are known to be non-empty.
                        esmCheck.Algorithm = GenerateAlgorithmForCCSCheck(policyCheck.CheckTitle,
                            policyCheck.EsmMessageRecords,
                            this.ModuleLongName);
                    }
                    if (esmCheck != null)
                    {
                        section.Checks.Add(esmCheck);
                    }
                }
                // The child section is attached only if it holds at least one check, so an empty
                // Non-Template Based Checks section never appears.
                if (section.Checks.Count > 0)
                {
                    esmSection.Policies.Add(section);
                    success = true;
                }
            }
            return success;
        }

    }
}

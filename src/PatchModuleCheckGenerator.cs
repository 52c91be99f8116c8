/*
 * Migrates an ESM patch module to CCS on top of the shared module migration. The command letters
 * the base should treat as handled are rebuilt per platform. Each record of a patch template
 * becomes at most one CCS check per distinct trimmed patch ID: the record's mandatory, optional or
 * forbidden status picks a configured check definition, and the check's message records match
 * patch messages against the patch ID. When check x is enabled, template-based migration returns
 * false without adding anything. After the base migration, a configuration option can merge the
 * checks of all Windows sections into a single All Windows - Patches section, keeping one check
 * per name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Logging;

using risk = Alvovio.CSM.Risk.Standards;

using Alvovio.CCS.Business.Standards.Schema;


namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    internal class PatchModuleCheckGenerator : ModuleCheckGenerator
    {

        /// <summary>
        /// Passes every setting to the base unchanged, unlike the application generator, which
        /// fixes them.
        /// </summary>
        public PatchModuleCheckGenerator(string policyName,
                string moduleName,
                string esmPolicyDirectory,
                bool checkForSuppressedMessages,
                StandardCreator.MessageExpressionOption messageExpression,
                bool includeSingleAsset,
                bool includeESMAgent)
            : base(policyName,
                moduleName,
                esmPolicyDirectory,
                checkForSuppressedMessages,
                messageExpression,
                includeSingleAsset,
                includeESMAgent)
        {
        }

        /// <summary>
        /// Reads _currentESMPlatform.Name, so the current platform must be set before this is
        /// called.
        /// </summary>
        protected override void RegisterHandledChecks()
        {
            // The list is rebuilt on each call, so letters registered for a previous platform do
            // not carry over.
            if (_listHandledChecks.Count > 0)
            {
                _listHandledChecks.Clear();
            }

            // Unix platforms register seven letters; every other platform registers thirteen, and
            // f, S, x, P, Q and R are in both sets. Letters are case-sensitive, so S and s are
            // different checks.
            if (_currentESMPlatform.Name.Equals("unix", StringComparison.CurrentCultureIgnoreCase))
            {
                _listHandledChecks.Add("f");
                _listHandledChecks.Add("S");
                _listHandledChecks.Add("x");
                _listHandledChecks.Add("P");
                _listHandledChecks.Add("Q");
                _listHandledChecks.Add("R");
                _listHandledChecks.Add("V");
            }
            else
            {
                _listHandledChecks.Add("f");
                _listHandledChecks.Add("F");
                _listHandledChecks.Add("O");
                _listHandledChecks.Add("d");
                _listHandledChecks.Add("a");
                _listHandledChecks.Add("r");
                _listHandledChecks.Add("b");
                _listHandledChecks.Add("s");
                _listHandledChecks.Add("S");
                _listHandledChecks.Add("x");
                _listHandledChecks.Add("P");
                _listHandledChecks.Add("Q");
                _listHandledChecks.Add("R");
            }
        }

        public override void MigrateModule(ref ESMPolicyModule esmModule,
            ref Policy sectionForESMModule,
            ref SecurityContentReader securityContentReader,
            List<int> desiredMessageCategories)
        {
            // The base does the per-platform migration; everything after this only reshapes the
            // sections it produced.
            base.MigrateModule(ref esmModule,
                ref sectionForESMModule,
                ref securityContentReader,
                desiredMessageCategories);
            // With the option off, the base result is left as it is.
            if (AppConfigData.IsOneSectionForAllWindowsPatchesSet())
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Informational, "The option to create one common section for all windows patches has been selected. Creating one section for ALL Windows Patches.");
                Policy sectionAllWinPatches = ESMStandard.CreateAndInitializeSection("All Windows - Patches");
                Policy sectionTemplateBasedChecks = ESMStandard.CreateAndInitializeSection("Template Based Checks");
                // Holds the non-Windows sections so they can be put back after the module section
                // is cleared.
                Policy sectionNonWinTempSec = ESMStandard.CreateAndInitializeSection("Non-Windows Temporary Section");

                // Deduplicates on check name, so a check of the same name under two Windows
                // sections is kept only from the first one met.
                HashSet<string> hsPatchIDHandled = new HashSet<string>();
                // Either lookup may return null; a null target type is simply not added to the
                // checks.
                TargetType targetTypeSingleAsset = TargetTypesMapping.GetCCSTargetTypeForPlatforms("ALL Windows");
                TargetType targetTypeESMAgent = TargetTypesMapping.GetESMTargetTypeForPlatforms("ALL Windows");

                foreach (Policy winSection in sectionForESMModule.Policies)
                {
                    // Only sections whose names start with WIN are merged, and only checks three
                    // levels down (Windows section, OS section, patch section) are collected;
                    // checks attached higher up are not.
                    if (winSection.Name.StartsWith("WIN", StringComparison.CurrentCultureIgnoreCase))
                    {
                        foreach (Policy childOSSection in winSection.Policies)
                        {
                            foreach (Policy patchSection in childOSSection.Policies)
                            {
                                foreach (Check check in patchSection.Checks)
                                {
                                    if (!hsPatchIDHandled.Contains(check.Name))
                                    {
                                        Check c = check;
                                        // Any source types the check had are replaced by the ALL
                                        // Windows targets allowed by the two include flags.
                                        c.SourceTypes = new TargetTypesCollection();
                                        if (_includeSingleAsset &&
                                            targetTypeSingleAsset != null)
                                        {
                                            c.SourceTypes.Add(targetTypeSingleAsset);
                                        }
                                        if (_includeESMAgent && 
                                            targetTypeESMAgent != null) 
                                        {
                                            c.SourceTypes.Add(targetTypeESMAgent);
                                        }
                                        

                                        hsPatchIDHandled.Add(c.Name);
                                        Logger.DisplayAndLogMessage(LogMessageLevels.Informational, "Adding Check \"{0}\"...", c.Name);
                                        sectionTemplateBasedChecks.Checks.Add(c);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        sectionNonWinTempSec.Policies.Add(winSection);
                    }
                }
                // If no Windows check was collected, the module section is left untouched and no
                // suppressed-message check is added.
                if (sectionTemplateBasedChecks.Checks.Count > 0)
                {
                    // Unlike the application generator, this suppressed-message check receives
                    // both ALL Windows target types.
                    if (_checkForSuppressedMessages)
                    {
                        Check suppressedMessageCheck =
                            GenerateCCSCheckForSuppressedMessages(targetTypeSingleAsset,
                                targetTypeESMAgent,
                                _moduleLongName);
                        sectionAllWinPatches.Checks.Add(suppressedMessageCheck);
                    }

                    // The rebuilt section keeps the non-Windows sections in their original order,
                    // followed by the merged Windows section; the original Windows sections are
                    // dropped.
                    sectionForESMModule.Policies.Clear();
                    foreach (Policy p in sectionNonWinTempSec.Policies)
                    {
                        sectionForESMModule.Policies.Add(p);
                    }

                    sectionAllWinPatches.Policies.Add(sectionTemplateBasedChecks);
                    sectionForESMModule.Policies.Add(sectionAllWinPatches);

                }
            }
        }

        /// <summary>
        /// This method migrates the ESM template checks that are created from the ESM templates and adds
        /// a single new ESM Section for all such checks. If this method is unable to create CCS checks
        /// for the ESM checks, then no section is added to the ESM section and the method returns false.
        /// This method returns true, if one or more checks are successfully migrated, otherwise returns false.
        /// </summary>
        /// <param name="esmSection ref CCS section"></param>
        /// <param name="esmPolicyChecks ref List<PolicyCheck>"></param>
        /// <param name="securityContentReader ref SecurityContentReader"></param>
        /// <returns></returns>
        public override bool CreateTemplateBasedChecks(ref Policy esmSection,
            ref List<ESMPolicyCheck> esmPolicyChecks,
            ref SecurityContentReader securityContentReader)
        {
            // Looks up check f, whose template drives the patch checks, and check x, which blocks
            // the whole module.
            bool success = false;
            ESMPolicyCheck checkAllMandatoryPatches = GetESMPolicyCheckFromESMPolicyCheckList(ref esmPolicyChecks,
                                                        "f");
            ESMPolicyCheck checkDWSUSPresence = GetESMPolicyCheckFromESMPolicyCheckList(ref esmPolicyChecks,
                                                         "x");
            //Verify that check for DWSUS (x) is enabled, if so, skip migration of this module....
            if (checkDWSUSPresence.IsEnabled())
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "Check for disabling OS patch module is enabled, hence skipping migration for the module");
                return false;
            }
            // The base builds a section from the templates of check f, calling ProcessESMTemplate
            // for each; the section is kept only if it has child sections.
            Policy patchSection = ProcessTemplateBasedCheck(checkAllMandatoryPatches,
                                                        ref esmPolicyChecks, ref securityContentReader);
            if (patchSection != null && patchSection.Policies.Count > 0)
            {
                esmSection.Policies.Add(patchSection);
                success = true;
            }
            return success;
        }

        protected override void ProcessESMTemplate(ref Policy esmTemplateSection,
                    ref List<ESMPolicyCheck> esmPolicyChecks,
                    ref SecurityContentReader securityContentReader,
                    ref Template template)
        {
            // An empty template adds nothing to the section.
            if (template.ListTR.Count > 0)
            {
                // Deduplication is per template, on the trimmed patch ID.
                HashSet<string> hsPatchIDHandled = new HashSet<string>();

                foreach (TemplateRecord tr in template.ListTR)
                {
                    PatchTemplateItem templateItem = new PatchTemplateItem(tr);
                    string patchID = GetTrimmedPatchID(templateItem.GetPatchID());

                    if (!hsPatchIDHandled.Contains(patchID))
                    {
                        List<Check> esmTemplateBasedChecks
                        = ProcessItem(ref templateItem,
                                        ref esmPolicyChecks,
                                        ref securityContentReader);
                        if (esmTemplateBasedChecks != null && esmTemplateBasedChecks.Count > 0)
                        {
                            foreach (Check check in esmTemplateBasedChecks)
                            {
                                esmTemplateSection.Checks.Add(check);
                            }

                            // An ID is marked handled only once a check was produced, so a later
                            // record with the same ID still gets a chance if an earlier one
                            // yielded no check.
                            hsPatchIDHandled.Add(patchID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list holding at most one check; it is empty when the item's status has no
        /// check definition or the check could not be created.
        /// </summary>
        private List<Check> ProcessItem(ref PatchTemplateItem item,
                            ref List<ESMPolicyCheck> esmPolicyChecks,
                            ref SecurityContentReader securityContentReader)
        {
            List<Check> ccsPatchChecks = new List<Check>();

            CheckInfoElement checkInfoElement = GetCheckInfoElement(ref item);
            if (checkInfoElement != null)
            {
                Check c = CreateCCSCheck(
                    ref securityContentReader,
                    ref item,
                    ref checkInfoElement);
                if (c != null)
                {
                    ccsPatchChecks.Add(c);
                }
            }
            return ccsPatchChecks;
        }

        /// <summary>
        /// Checks mandatory first, then optional, then forbidden, so an item reporting several
        /// statuses takes the first match; with none of them the result is null.
        /// </summary>
        private CheckInfoElement GetCheckInfoElement(ref PatchTemplateItem item)
        {
            CheckInfoElement checkInfoElement = null;

            if (item.IsMandatory())
            {
                checkInfoElement = AppConfigData.GetCheckInfoElement(ModuleShortName, "CHK_PATCH_MANDATORY_AND_NOT_INSTALLED");
            }
            else if (item.IsOptional())
            {
                checkInfoElement = AppConfigData.GetCheckInfoElement(ModuleShortName, "CHK_PATCH_OPTIONAL_AND_NOT_INSTALLED");
            }
            else if (item.IsForbidden())
            {
                checkInfoElement = AppConfigData.GetCheckInfoElement(ModuleShortName, "CHK_PATCH_FORBIDDEN_BUT_INSTALLED");
            }
            return checkInfoElement;
        }

        private Check CreateCCSCheck(ref SecurityContentReader securityContentReader,
            ref PatchTemplateItem item,
            ref CheckInfoElement checkInfoElement)
        {
            List<ESMMessageRecord> listESMMessageRecords = GetESMCheckMessageMap(
                ref securityContentReader,
                ref checkInfoElement,
                ref item);

            // The format string gets the trimmed patch ID as its first argument and the trimmed
            // description as its second.
            string checkName = string.Format(checkInfoElement.CheckNameFormat, GetTrimmedPatchID(item.GetPatchID()),
                item.GetDescription().Trim());
            // If the ESM check name refers to a service pack, then the CCS check name
            // will be "Is latest SERVICE PACK installed?"
            if (checkName.ToUpper().Contains("SERVICE PACK"))
            {
                // The test is case-insensitive, so every item whose formatted name mentions a
                // service pack ends up with this same name.
                checkName = string.Format("Is latest SERVICE PACK installed?");
            }
            string ccsCheckDescription = checkInfoElement.DefaultDescription;
            // An architecture is appended to the default description, so a description D with
            // architecture x64 becomes D - x64.
            if (item.GetArchitecture().Length > 0)
            {
                ccsCheckDescription = ccsCheckDescription + " - " + item.GetArchitecture();
            }
            return CreateCCSCheckFromCheckInfo(checkName, ccsCheckDescription, checkInfoElement, listESMMessageRecords);
        }

        public List<ESMMessageRecord> GetESMCheckMessageMap(
            ref SecurityContentReader securityContentReader,
            ref CheckInfoElement checkInfoElement,
            ref PatchTemplateItem item)
        {
            // Pipes are replaced by dashes, so the string compared below differs from the raw ID
            // whenever the raw ID contains a pipe.
            string trimmedPatchID = GetTrimmedPatchID(item.GetPatchID()).Replace('|','-');
            string operation = ESMConstants.EqualsOperator;
            // On a Windows platform the raw ID f-KB123:x trims to KB123, which differs from the
            // raw ID, so the match becomes contains rather than equals.
            if (!trimmedPatchID.Equals(item.GetPatchID()))
            {
                operation = ESMConstants.ContainOperator;
            }
            ESMOperatorValue operatorValueSubCategory =
                    new ESMOperatorValue(operation, trimmedPatchID);
            // The client-of-interest value is left at its default for every record.
            ESMOperatorValue operatorValueClientOfInterest = new ESMOperatorValue();

            List<ESMMessageRecord> listESMMessageRecords = new List<ESMMessageRecord>();

            if (checkInfoElement.CheckID.Equals("CHK_PATCH_MANDATORY_AND_NOT_INSTALLED") ||
                checkInfoElement.CheckID.Equals("CHK_PATCH_OPTIONAL_AND_NOT_INSTALLED"))
            {
                // In STRING mode one record with the no-match operator is built on the message
                // name; otherwise the four named messages are transformed and each gets its own
                // not-equals record.
                if (MessageExpression == StandardCreator.MessageExpressionOption.STRING)
                {
                    ESMOperatorValue operatorValueMessageName = new ESMOperatorValue(ESMConstants.NoMatchOperator, "PATCHNOTINS");
                    ESMMessageRecord esmMessageRecord =
                        new ESMMessageRecord(operatorValueMessageName,
                            operatorValueSubCategory,
                            operatorValueClientOfInterest);
                    listESMMessageRecords.Add(esmMessageRecord);
                }
                else
                {
                    List<string> messageNames = new List<string>();
                    messageNames.Add("STKU_PATCHNOTINS3");
                    messageNames.Add("STKU_PATCHNOTINS2");
                    messageNames.Add("STKU_PATCHNOTINS1");
                    messageNames.Add("STKU_PATCHNOTINS0");
                    List<string> messageList = TransformMessageString(ref securityContentReader, ref messageNames);
                    foreach (string message in messageList)
                    {
                        ESMOperatorValue operatorValueMessageName =
                                new ESMOperatorValue(ESMConstants.NotEqualsOperator, message);

                        ESMMessageRecord esmMessageRecord =
                            new ESMMessageRecord(operatorValueMessageName,
                                operatorValueSubCategory,
                                operatorValueClientOfInterest);
                        listESMMessageRecords.Add(esmMessageRecord);
                    }
                }
            }
            else if (checkInfoElement.CheckID.Equals("CHK_PATCH_FORBIDDEN_BUT_INSTALLED"))
            {
                if (MessageExpression == StandardCreator.MessageExpressionOption.STRING)
                {
                    ESMOperatorValue operatorValueMessageName = new ESMOperatorValue(ESMConstants.NoMatchOperator, "FORBIDDEN_PATCH");
                    ESMMessageRecord esmMessageRecord =
                        new ESMMessageRecord(operatorValueMessageName,
                            operatorValueSubCategory,
                            operatorValueClientOfInterest);
                    listESMMessageRecords.Add(esmMessageRecord);
                }
                else
                {
                    List<string> messageNames = new List<string>();
                    messageNames.Add("ESM_FORBIDDEN_PATCH_3");
                    messageNames.Add("ESM_FORBIDDEN_PATCH_2");
                    messageNames.Add("ESM_FORBIDDEN_PATCH_1");
                    messageNames.Add("ESM_FORBIDDEN_PATCH_0");
                    List<string> messageList = TransformMessageString(ref securityContentReader, ref messageNames);
                    foreach (string message in messageList)
                    {
                        ESMOperatorValue operatorValueMessageName =
                                new ESMOperatorValue(ESMConstants.NotEqualsOperator, message);

                        ESMMessageRecord esmMessageRecord =
                            new ESMMessageRecord(operatorValueMessageName,
                                operatorValueSubCategory,
                                operatorValueClientOfInterest);
                        listESMMessageRecords.Add(esmMessageRecord);
                    }
                }
            }
            return listESMMessageRecords;
        }

        /// <summary>
        /// Trimming applies only on platforms whose name starts with WIN; other IDs come back
        /// unchanged.
        /// </summary>
        private string GetTrimmedPatchID(string patchID)
        {
            string trimmedPatchID = patchID;

            if (ESMPlatform.Name.StartsWith("WIN", StringComparison.CurrentCultureIgnoreCase))
            {
                int startIndex = 0;
                // A leading f- is skipped, since IndexOf finds the dash at index 1 and the
                // substring starts at index 2.
                if (trimmedPatchID.StartsWith("f-"))
                {
                    startIndex = trimmedPatchID.IndexOf('-');
                    if (startIndex < 0)
                    {
                        startIndex = 0;
                    }
                    else
                    {
                        startIndex++;
                    }
                }
                // Everything from the first colon on is dropped; with no colon the rest of the ID
                // is kept, so f-KB123 trims to KB123.
                int endIndex = trimmedPatchID.IndexOf(':');
                if (endIndex < 0)
                {
                    endIndex = trimmedPatchID.Length;
                }
                trimmedPatchID = trimmedPatchID.Substring(startIndex, endIndex - startIndex);
            }
            return trimmedPatchID;
        }
    }
}

/*
 * Turns the registry templates of an ESM registry module into CCS checks, at most one check per
 * template record. RegisterHandledChecks records the command letters of the current platform's
 * template-based checks in the base's handled list. CreateTemplateBasedChecks walks the enabled
 * template-based checks and adds each non-empty section returned by the base's
 * ProcessTemplateBasedCheck. ProcessESMTemplate turns each template record into a check through
 * CreateCCSCheck, which takes its name format and description from AppConfigData and its message
 * conditions from GetESMCheckMessageMap. That method reads the inherited MessageExpression to
 * choose between string-ID and numeric-ID conditions.
 */
using System;
using System.Collections.Generic;

using Alvovio.CCS.Business.Standards.Schema;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// <summary>
    /// Builds one check per registry key from the registry templates; the template-based checks
    /// are not migrated as ordinary checks.
    /// </summary>
    internal class RegistryModuleCheckGenerator : ModuleCheckGenerator
    {
        /// <summary>
        /// Passes every argument to the base unchanged and adds no state of its own.
        /// </summary>
        public RegistryModuleCheckGenerator(string policyName,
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
        /// The base clears the list left from the previous platform; then the checks of the
        /// current platform whose name list holds templates are handled here.
        /// </summary>
        protected override void RegisterHandledChecks()
        {
            // Must run before the loop: the base clears the handled list, so letters added before
            // this call would be erased.
            base.RegisterHandledChecks();

            // Only the current platform's checks are read, and disabled ones are recorded too,
            // because IsEnabled is not tested here.
            foreach (ESMPolicyCheck check in _currentESMPlatform.ESMPolicyChecks)
            {
                if (check.IsTemplateBasedCheck())
                {
                    _listHandledChecks.Add(check.CommandLetter);
                }
            }
        }

        /// <summary>
        /// Each enabled template-based check adds its template section; returns true when any was
        /// added.
        /// </summary>
        public override bool CreateTemplateBasedChecks(ref Policy esmSection,
            ref List<ESMPolicyCheck> esmPolicyChecks,
            ref SecurityContentReader securityContentReader)
        {
            // Stays false when no enabled check is template-based or when every returned section
            // is null or has no nested sections.
            bool success = false;
            foreach (ESMPolicyCheck check in esmPolicyChecks)
            {
                if (check.IsEnabled() && check.IsTemplateBasedCheck())
                {
                    Policy registrySection = ProcessTemplateBasedCheck(check, ref esmPolicyChecks, ref securityContentReader);
                    // A section counts only when it holds at least one nested section; its own
                    // Checks list is not looked at.
                    if (registrySection != null && registrySection.Policies.Count > 0)
                    {
                        esmSection.Policies.Add(registrySection);
                        success = true;
                    }
                }
            }
            return success;
        }

        protected override void ProcessESMTemplate(ref Policy esmTemplateSection,
                    ref List<ESMPolicyCheck> esmPolicyChecks,
                    ref SecurityContentReader securityContentReader,
                    ref Template template)
        {
            // Checks are appended in the order of the template records.
            foreach (TemplateRecord tr in template.ListTR)
            {
                RegistryTemplateItem item = new RegistryTemplateItem(tr);

                // Only mandatory and forbidden keys become checks.
                CheckInfoElement checkInfoElement = null;
                // Mandatory is tested first, so a record that reports both mandatory and forbidden
                // yields only the mandatory check.
                if (item.IsMandatory())
                {
                    checkInfoElement = AppConfigData.GetRegistryCheckInfoElement("CHK_REGKEY_MANDATORY_AND_NOT_FOUND");
                }
                else if (item.IsForbidden())
                {
                    checkInfoElement = AppConfigData.GetRegistryCheckInfoElement("CHK_REGKEY_FORBIDDEN_BUT_FOUND");
                }

                // A record that is neither mandatory nor forbidden leaves this null and adds
                // nothing.
                if (checkInfoElement != null)
                {
                    Check check = CreateCCSCheck(ref securityContentReader, ref item, ref checkInfoElement);
                    if (check != null)
                    {
                        esmTemplateSection.Checks.Add(check);
                    }
                }
            }
        }

        private Check CreateCCSCheck(ref SecurityContentReader securityContentReader,
            ref RegistryTemplateItem item,
            ref CheckInfoElement checkInfoElement)
        {
            // The format's {0} receives the key name: a format "Key {0} missing" with key
            // "SOFTWARE\X" gives "Key SOFTWARE\X missing".
            string checkName = string.Format(checkInfoElement.CheckNameFormat, item.GetKeyName());
            List<ESMMessageRecord> listESMMessageRecords = GetESMCheckMessageMap(ref securityContentReader, ref checkInfoElement, ref item);

            // The description is the element's default text, so it is the same for every key of
            // this check type.
            return CreateCCSCheckFromCheckInfo(checkName, checkInfoElement.DefaultDescription, checkInfoElement, listESMMessageRecords);
        }

        /// <summary>
        /// The records select the key by message name. STRING gives one "!~" record on a part of
        /// the message's string ID; NUMERIC gives one "!=" record for each numeric ID of the
        /// message.
        /// </summary>
        public List<ESMMessageRecord> GetESMCheckMessageMap(
            ref SecurityContentReader securityContentReader,
            ref CheckInfoElement checkInfoElement,
            ref RegistryTemplateItem item)
        {
            // Every record returned pairs its message condition with an equality on this key name.
            ESMOperatorValue operatorValueKeyName = new ESMOperatorValue(ESMConstants.EqualsOperator, item.GetKeyName());
            // One default value object is shared by every record in the list.
            ESMOperatorValue operatorValueClientOfInterest = new ESMOperatorValue();

            // Defaults for the mandatory case; any CheckID other than the forbidden one keeps
            // these names.
            string partialStringID = "REGKEY_NOT_FOUND";
            string messageName = "ESM_REGKEY_NOT_FOUND";
            // string.Equals is ordinal here, so the ID must match exactly, including case.
            if (checkInfoElement.CheckID.Equals("CHK_REGKEY_FORBIDDEN_BUT_FOUND"))
            {
                partialStringID = "REGKEY_FORBIDDEN";
                messageName = "ESM_REGKEY_FORBIDDEN";
            }

            List<ESMMessageRecord> listESMMessageRecords = new List<ESMMessageRecord>();
            // Any option other than STRING takes the numeric branch.
            if (MessageExpression == StandardCreator.MessageExpressionOption.STRING)
            {
                listESMMessageRecords.Add(new ESMMessageRecord(new ESMOperatorValue(ESMConstants.NoMatchOperator, partialStringID),
                    operatorValueKeyName,
                    operatorValueClientOfInterest));
            }
            else
            {
                List<string> messageNames = new List<string>();
                messageNames.Add(messageName);
                // Adds one "!=" record for each ID returned; if none are returned, the list stays
                // empty.
                foreach (string message in TransformMessageString(ref securityContentReader, ref messageNames))
                {
                    listESMMessageRecords.Add(new ESMMessageRecord(new ESMOperatorValue(ESMConstants.NotEqualsOperator, message),
                        operatorValueKeyName,
                        operatorValueClientOfInterest));
                }
            }
            return listESMMessageRecords;
        }
    }
}

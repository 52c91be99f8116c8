/*
 * Gives named, typed read access to one template row and to the rows of its sublists. Each getter
 * picks a column by casting an enum value to its position and returns the text or compares it with
 * a code. RegistryTemplateItem reads its columns through TRRootLevelEntries and fetches whole
 * sublists by RegistryDataSources position. Each sublist item class wraps a single Record and
 * reads it through Record.Field and TRSublistItems, so missing columns come back as empty strings.
 * Flags are true only for an exact match, case included.
 */
using System;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{ 

        /** Class that stores the contents of an entry (single \Template\ folder entry) 
            in a Registry Policy (pol) file.
         * 
         * This is mainly used by the ESM Policy converter utility to convert the 'pol' files to CCS XML format. 
         */

    internal class RegistryTemplateItem
    {
        /// <summary>
        /// The wrapped row. Every getter below reads it, and none of them changes it.
        /// </summary>
        TemplateRecord TR;

        public RegistryTemplateItem(TemplateRecord _TR)
        {
            this.TR = _TR;
        }
        public string GetKeyName()
        {
            // Collapses each doubled backslash into one, so a key stored as HKLM\\Software\\Run is
            // returned as HKLM\Software\Run.
            return TR.Field((int)TRRootLevelEntries.KEY_NAME).Replace("\\\\", "\\");
        }

        public string GetOwner()
        {
            return TR.Field((int)TRRootLevelEntries.OWNER);
        }

        // Get DateCheck flag
        public bool CheckTime()
        {
            // Only the exact text "1" counts as set. Values such as "0", "", "true" or " 1" give
            // false, and the other "1" flags below follow the same rule.
            return (TR.Field((int)TRRootLevelEntries.DATE_CHECK) == "1");
        }

        // Get Required (This one checks if it is to be there or not to be there)
        public string GetRequired()
        {
            // Returns the raw requirement code. The three predicates below test it for "M", "O"
            // and "F" exactly, so any other code, lowercase letters included, makes all three
            // false.
            return TR.Field((int)TRRootLevelEntries.REQUIRED_FLAG);
        }

        public bool IsMandatory()
        {
            return TR.Field((int)TRRootLevelEntries.REQUIRED_FLAG) == "M";
        }

        public bool IsOptional()
        {
            return TR.Field((int)TRRootLevelEntries.REQUIRED_FLAG) == "O";
        }
        public bool IsForbidden()
        {
            return TR.Field((int)TRRootLevelEntries.REQUIRED_FLAG) == "F";
        }

        // Get Search Depth
        public int GetSearchDepth()
        {
            // Convert.ToInt32 turns "2" into 2. Empty or non-numeric text throws FormatException,
            // and a number outside the Int32 range throws OverflowException.
            return Convert.ToInt32(TR.Field((int)TRRootLevelEntries.SEARCH_DEPTH));
        }

        // Get ACL check enabled/disabled
        public bool IsACLCheckEnabled()
        {
            return TR.Field((int)TRRootLevelEntries.ACL_FLAG) == "1";
        }

        // Get Comment
        public string GetComment()
        {
            return TR.Field((int)TRRootLevelEntries.COMMENTS);
        }

        // Get Report Once On Mandatory Keys
        public bool ReportOnceOnMandatoryKeys()
        {
            return (TR.Field((int)TRRootLevelEntries.REPORT_ONCE_ON_MANDATORY_KEYS) == "1");
        }

        // Get Audit Enabled 
        public bool IsAuditCheckEnabled()
        {
            return (TR.Field((int)TRRootLevelEntries.AUDITING_FLAG) == "1");
        }

        public SubList GetACLSublist()
        {
            // Each sublist is selected by its RegistryDataSources position. Its rows are what the
            // item classes below give named access to.
            return TR.GetSubList((int)RegistryDataSources.SL_TemplateACL);
        }
        public SubList GetSnapshotValuesSublist()
        {
            return TR.GetSubList((int)RegistryDataSources.SL_ContentSValues);
        }
        public SubList GetCheckValueSublist()
        {
            return TR.GetSubList((int)RegistryDataSources.SL_ContentCValues);
        }
        public SubList GetValueInfoSublist()
        {
            return TR.GetSubList((int)RegistryDataSources.SL_ValueInfoQueries);
        }
        public SubList GetDataExistenceSublist()
        {
            return TR.GetSubList((int)RegistryDataSources.SL_DataExistenceQueries);
        }
        public SubList GetSkipConditionsSublist()
        {
            return TR.GetSubList((int)RegistryDataSources.SL_SkipConditions);
        }
        public SubList GetAuditSublist()
        {
            return TR.GetSubList((int)RegistryDataSources.SL_AuditingQueries);
        }

        public void DisplayContent()
        {
            // Delegates straight to the wrapped row. This class adds no output of its own.
            TR.DisplayContent();
        }
    }

    internal class RegistryACLSublistItem
    {
        /// <summary>
        /// Wraps one access-list row. Column positions come from TRSublistItems, and Record.Field
        /// returns "" for any column the row lacks.
        /// </summary>
        Record TR;

        public RegistryACLSublistItem(Record _TR)
        {
            this.TR = _TR;
        }
        public string GetUserGroup()
        {
            return TR.Field((int)TRSublistItems.ACL_USER_GROUP_COLUMN);
        }

        public string GetPermission()
        {
            return TR.Field((int)TRSublistItems.ACL_PERMISSIONS_COLUMN);
        }

        public string GetComment()
        {
            return TR.Field((int)TRSublistItems.ACL_COMMENT_COLUMN);
        }
    }

    internal class RegistrySnapshotValuesSublistItem
    {
        Record TR;

        public RegistrySnapshotValuesSublistItem(Record _TR)
        {
            this.TR = _TR;
        }
        public string GetValueName()
        {
            // Returned with surrounding quotes trimmed; no other change is made to the name.
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_VALUE_NAME_COLUMN);
        }

        public bool IsValueSizeEnabled()
        {
            // As with the template flags, only the exact text "1" turns this on.
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_VALUE_SIZE_ENABLED_COLUMN) == "1";
        }

        public bool IsValueTypeEnabled()
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_VALUE_TYPE_COLUMN) == "1";
        }

        public string GetSignatureType()
        {
            // Returns the raw one-character code. The predicates below each compare it with a
            // single letter or "-", so an unknown code makes all of them false.
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN);
        }

        public bool IsSigNone()     // No signature check is performed
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN) == "-";
        }
        public bool IsSigCRC()      // Value contents only
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN) == "C";
        }
        public bool IsSigMD5()      // Entire registry Name:Type:Value combination
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN) == "M";
        }
        public bool IsSigCRCMD5()   // CRC then MD5 (META)
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN) == "A";
        }
        public bool IsSigSHA256()   // Entire registry Name:Type:Value combination
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN) == "S";
        }
        public bool IsOptional()     // its required requirement is optional
        {
            // Requirement codes are matched exactly, so a row with an empty requirement column is
            // neither optional, mandatory nor forbidden.
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_REQUIRED_FLAG_COLUMN) == "O";
        }            
        public bool IsMandatory()    // its required requirement is mandatory
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_REQUIRED_FLAG_COLUMN) == "M";
        }
        public bool IsForbidden()    // its required requirement is forbidden
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_REQUIRED_FLAG_COLUMN) == "F";
        }
        public string GetComment()
        {
            return TR.Field((int)TRSublistItems.SNAPSHOT_VALUES_COMMENT_COLUMN);
        }
    }

    internal class RegistryCheckValuesSublistItem
    {
        Record TR;

        public RegistryCheckValuesSublistItem(Record _TR)
        {
            this.TR = _TR;
        }
        public string GetValueName()
        {
            return TR.Field((int)TRSublistItems.CHECK_VALUES_VALUE_NAME_COLUMN);
        }

        public string GetValueType()
        {
            // Type and data are returned as trimmed text. No parsing or conversion to a registry
            // value type happens here.
            return TR.Field((int)TRSublistItems.CHECK_VALUES_VALUE_TYPE_COLUMN);
        }

        public string GetValueData()
        {
            return TR.Field((int)TRSublistItems.CHECK_VALUES_VALUE_DATA_COLUMN);
        }

        public string GetComment()
        {
            return TR.Field((int)TRSublistItems.CHECK_VALUES_COMMENT_COLUMN);
        }
    }

    internal class RegistryValueInfoQueriesSublistItem
    {
        Record TR;

        public RegistryValueInfoQueriesSublistItem(Record _TR)
        {
            this.TR = _TR;
        }
        public string GetKeyName()
        {
            // Collapses doubled backslashes the same way the template key does.
            return TR.Field((int)TRSublistItems.VALUE_INFO_QUERIES_KEY_NAME_COLUMN).Replace("\\\\", "\\");
        }
        public string GetValueName()
        {
            return TR.Field((int)TRSublistItems.VALUE_INFO_QUERIES_VALUE_NAME_COLUMN);
        }
        public string GetComment()
        {
            return TR.Field((int)TRSublistItems.VALUE_INFO_QUERIES_COMMENT_COLUMN);
        }
        public string GetSeverity()
        {
            // The severity is passed through as text with no range check.
            return TR.Field((int)TRSublistItems.VALUE_INFO_QUERIES_SEVERITY_COLUMN);
        }
    }

    internal class RegistryDataExistenceSublistItem
    {
        Record TR;

        public RegistryDataExistenceSublistItem(Record _TR)
        {
            this.TR = _TR;
        }
        public string GetKeyName()
        {
            // Collapses doubled backslashes into single ones, like the other key getters.
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_KEY_NAME_COLUMN).Replace("\\\\", "\\");
        }

        public string GetValueName()
        {
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_VALUE_NAME_COLUMN);
        }

        public string GetValueData()
        {
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_VALUE_DATA_COLUMN);
        }

        public bool IsMandatory()    // its required requirement is mandatory
        {
            // Only mandatory and forbidden are tested for this sublist, so an "O" code makes both
            // predicates false.
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_REQUIRED_FLAG_COLUMN) == "M";
        }
        public bool IsForbidden()    // its required requirement is forbidden
        {
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_REQUIRED_FLAG_COLUMN) == "F";
        }
        public string GetComment()
        {
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_COMMENT_COLUMN);
        }
        public string GetSeverity()
        {
            return TR.Field((int)TRSublistItems.DATA_EXISTENCE_QUERIES_SEVERITY_COLUMN);
        }
    }

    internal class RegistryAuditingSublistItem
    {
        Record TR;

        public RegistryAuditingSublistItem(Record _TR)
        {
            this.TR = _TR;
        }
        public string GetUserGroup()
        {
            return TR.Field((int)TRSublistItems.AUDITING_QUERIES_USER_GROUP_COLUMN);
        }

        public string GetSuccess()
        {
            // The success and failure columns come back as raw text rather than being tested
            // against "1" like the other flags.
            return TR.Field((int)TRSublistItems.AUDITING_QUERIES_SUCCESS_COLUMN);
        }

        public string GetFailure()
        {
            return TR.Field((int)TRSublistItems.AUDITING_QUERIES_FAILURE_COLUMN);
        }
    }
}

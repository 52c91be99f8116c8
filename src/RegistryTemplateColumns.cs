/*
 * Positions and sublist numbers of registry templates, written as enums so they can be cast to int
 * indexes.
 */
namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// <summary>
    /// Column positions of a registry template ".item" line, in the order RegistryTemplateItem
    /// reads them.
    /// </summary>
    internal enum TRRootLevelEntries
    {
        /// <summary>
        /// No values are given, so the members run 0 to 8 in declared order; moving a member
        /// changes the column it stands for.
        /// </summary>
        KEY_NAME,
        OWNER,
        DATE_CHECK,
        REQUIRED_FLAG,
        SEARCH_DEPTH,
        ACL_FLAG,
        COMMENTS,
        REPORT_ONCE_ON_MANDATORY_KEYS,
        AUDITING_FLAG
    }

    /// <summary>
    /// The ".sublist" numbers of a registry template item.
    /// </summary>
    internal enum RegistryDataSources
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 matches no member.
        /// </summary>
        SL_TemplateACL = 1,
        SL_ContentSValues = 2,
        SL_ContentCValues = 3,
        SL_ValueInfoQueries = 4,
        SL_DataExistenceQueries = 5,
        SL_SkipConditions = 6,
        SL_AuditingQueries = 7
    }

    /// <summary>
    /// Column positions within each kind of registry sublist line.
    /// </summary>
    internal enum TRSublistItems
    {
        /// <summary>
        /// Each group restarts at 0, so members of different groups share values
        /// (ACL_USER_GROUP_COLUMN and CHECK_VALUES_VALUE_NAME_COLUMN are both 0); ToString and
        /// Enum.Parse cannot tell them apart, so use them only as integers.
        /// </summary>
        ACL_USER_GROUP_COLUMN = 0,
        ACL_PERMISSIONS_COLUMN = 1,
        ACL_COMMENT_COLUMN = 2,

        SNAPSHOT_VALUES_VALUE_NAME_COLUMN = 0,
        SNAPSHOT_VALUES_VALUE_SIZE_ENABLED_COLUMN = 1,
        SNAPSHOT_VALUES_VALUE_TYPE_COLUMN = 2,
        SNAPSHOT_VALUES_SIGNATURE_TYPE_COLUMN = 3,
        SNAPSHOT_VALUES_REQUIRED_FLAG_COLUMN = 4,
        SNAPSHOT_VALUES_COMMENT_COLUMN = 5,

        CHECK_VALUES_VALUE_NAME_COLUMN = 0,
        CHECK_VALUES_VALUE_TYPE_COLUMN = 1,
        CHECK_VALUES_VALUE_DATA_COLUMN = 2,
        CHECK_VALUES_COMMENT_COLUMN = 3,

        VALUE_INFO_QUERIES_KEY_NAME_COLUMN = 0,
        VALUE_INFO_QUERIES_VALUE_NAME_COLUMN = 1,
        VALUE_INFO_QUERIES_COMMENT_COLUMN = 2,
        VALUE_INFO_QUERIES_SEVERITY_COLUMN = 3,

        DATA_EXISTENCE_QUERIES_KEY_NAME_COLUMN = 0,
        DATA_EXISTENCE_QUERIES_VALUE_NAME_COLUMN = 1,
        DATA_EXISTENCE_QUERIES_VALUE_DATA_COLUMN = 2,
        DATA_EXISTENCE_QUERIES_REQUIRED_FLAG_COLUMN = 3,
        DATA_EXISTENCE_QUERIES_COMMENT_COLUMN = 4,
        DATA_EXISTENCE_QUERIES_SEVERITY_COLUMN = 5,

        AUDITING_QUERIES_USER_GROUP_COLUMN = 0,
        AUDITING_QUERIES_SUCCESS_COLUMN = 1,
        AUDITING_QUERIES_FAILURE_COLUMN = 2
    }
}

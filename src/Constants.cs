/*
 * Collects the fixed strings used to turn ESM policies into CCS standards: XML paths, pieces and
 * templates for constraint expressions, ESM message field names, comparison operator tokens and a
 * log message. It also holds the numeric ESM message categories that StandardCreator checks its
 * '-c' values against.
 */
using System;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    #region ESM Constants
    static class ESMConstants
    {
        #region XmlPaths
        public const string MOSFIELDSPATH = "algotemplate/mosfields";
        public const string ALGOATTRIBMOSENTITYNAME = "mosentityname";
        #endregion

        #region Constants required to create Constraint Expressions
        public const string SingleQuotes = "'";
        /// <summary>
        /// Three-valued template: with {0} = A and {1} = B it reads IF (A) THEN ( IF ([B]) THEN
        /// ([True]) ELSE ([Unknown])) ELSE ([False]). A false first condition yields False, and a
        /// true one yields True or Unknown depending on the second.
        /// </summary>
        public const string PredicateFormat = "IF ({0}) THEN ( IF ([{1}]) THEN ([True]) ELSE ([Unknown])) ELSE ([False])";
        /// <summary>
        /// Wraps a name in square brackets, as the inner test of PredicateFormat does, e.g. NoError
        /// becomes [NoError].
        /// </summary>
        public const string PredicateExpressionFormat = "[{0}]";
        public const string AndOperator = " and ";
        public const string OpeningParanthesis = "(";
        public const string ClosingParanthesis = ")";
        
        public const string NoErrorExpressionName = "NoError";
        public const string ModuleRanExpressionName = "ModuleRan";

        /// <summary>
        /// Quotes a literal value with single quotes, so abc becomes 'abc'.
        /// </summary>
        public const string ValueFormat = "'{0}'";

        public const string MessageEntity_PolicyNameField = "ESM.Message.PolicyName";
        public const string MessageEntity_ModuleNameField = "ESM.Message.ModuleName";
        public const string MessageEntity_NameField = "ESM.Message.MessageName";
        public const string MessageEntity_InfoField = "ESM.Message.Information";
        public const string MessageEntity_IsErrorField = "ESM.Message.IsError";
        public const string MessageEntity_IsSuppressedField = "ESM.Message.IsSuppressed";
        public const string MessageEntity_StringIDField = "ESM.Message.StringID";       // Stores 1.X.Y for all MRT generated messages and actual IDs defined in messaging subsystem

        public const string MessageEntity_NumericIDField = "ESM.Message.ID";            // Stores sequential numeric IDs starting from 1. 1.X.Y messages are reserved for all MRT generated messages. Actual IDs defined in messaging subsystem are stored from 2 onwards 

        public const string FalseValue = "False";


        public const string Suppression_ExpressionName = "IsSuppressed?";
        public const string Suppression_CheckName = "Is any ESM message suppressed?";

        /// <summary>
        /// Surrounds the text with percent signs, e.g. abc becomes %abc%.
        /// </summary>
        public const string LikeOperatorFormat = "%{0}%";
        /// <summary>
        /// Builds a regular expression between slashes that matches any text containing the value,
        /// e.g. abc gives /^.*abc.*$/. The value is inserted as is, so any regex characters in it
        /// keep their meaning.
        /// </summary>
        public const string MatchOperatorFormat = "/^.*{0}.*$/";

        public const string EqualsOperator = "=";
        public const string NotEqualsOperator = "!=";
        public const string ContainOperator = "%";
        public const string NoContainOperator = "!%";
        public const string MatchOperator = "=~";
        public const string NoMatchOperator = "!~";
        public const string ContainMatchOperator = "%~";
        public const string NoContainMatchOperator = "!%~";
        public const string LikeOperator = "Like";
        public const string NotLikeOperator = "Not Like";
        public const string IsNullOperator = "is null";
        public const string IsNotNullOperator = "is not null";
        public const string ExactOperator = "Exact";
        public const string InExactOperator = "Inexact";
        #endregion Constants required to create Constraint Expressions
        #region Logger Messages
        /// <summary>
        /// Takes one argument, the check to name in the warning.
        /// </summary>
        public const string ESM_MSG_CATEGORY_NO_MATCH = "ESM check '{0}' does not generate any security messages which belong to the list of desired message cateories. This check will not be migrated.";
        #endregion Logger Messages
    }


    #endregion ESM Constants

        #region ENUMS

    /// <summary>
    /// Based on mess_category.h
    /// </summary>
    [FlagsAttribute]
    public enum ESMMessageCategories
    {
        /// <summary>
        /// Values 1 to 9 run in sequence, and NetworkAssessment sits apart at 500. These integers
        /// are what '-c' accepts, except AllMessages, which StandardCreator rejects.
        /// </summary>
        PolicyCompliance = 0x01,
        PatchAssessment = 0x02,
        ChangeNotification = 0x03,
        ESMError = 0x04,
        SystemError = 0x05,
        ESMAdministrativeInformation = 0x06,
        SystemInformation = 0x07,
        ICE = 0x08,
        AllMessages = 0x09,
        NetworkAssessment = 500,
    }
        #endregion ENUMS
}

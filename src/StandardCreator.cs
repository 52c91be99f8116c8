/*
 * Drives one command-line run that converts an ESM policy XML into a CCS standard XML file.
 * Initialize must run first: it reads option/value pairs into private fields and checks that at
 * least one target type setting is enabled. It then validates those fields, fills in defaults and
 * creates an empty output file. CreateCCSStandard hands the same fields to
 * ESMPolicyToCCSStandardConverter and writes the resulting standard over that file only when it
 * holds at least one policy.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Alvovio.CSM.ESM.ESMPolicyToCCSStandard;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    public class StandardCreator
    {
        #region Input parameter flags
        // Mandatory parameters
        private const string ESM_POLICY_FILEPATH_OPTION = "-e";
        // Optional parameters
        private const string SECURITY_CONTENT_FILEPATH_OPTION = "-s";
        /// <summary>
        /// Optional output location; it may name a file or an existing directory, as resolved in
        /// ValidateInputParameters.
        /// </summary>
        private const string OUTPUT_FILEPATH_OPTION = "-o";
        /// <summary>
        /// The value is a comma-separated list of integer category codes, e.g. -c 1,2,7.
        /// </summary>
        private const string MESSAGE_CATEGORIES_OPTION = "-c";
        /// <summary>
        /// The only flag that takes no value.
        /// </summary>
        private const string CHECK_FOR_SUPPRESSED_MESSAGES_OPTION = "-xs";
        private const string MESSAGE_EXPRESSION_OPTION = "-m";
        /// <summary>
        /// '-m' values are matched against these as exact text or as a case-insensitive prefix, so
        /// n, Num or NUMERIC all select NUMERIC.
        /// </summary>
        private const string NUMERIC_MESSAGE_ID_BASED_EXPRESSION = "NUMERIC";
        private const string STRING_MESSAGE_ID_BASED_EXPRESSION = "STRING";
        #endregion
        #region Local Variables
        private string _esmPolicyFilePath;
        private string _securityContentFilePath;
        /// <summary>
        /// Stays null until ValidateInputParameters builds it from -c or from the default list.
        /// </summary>
        private List<int> _desiredMessageCategories = null;
        private string[] _strDesiredMessageCategories;
        private string _outputStandardFilePath;
        /// <summary>
        /// Reset to true on every parse; only -xs turns it off.
        /// </summary>
        private bool _checkForSuppressedMessages;
        private MessageExpressionOption _messageExpression;
        #endregion Local Variables

        /// <summary>
        /// Leaves every field unset; Initialize must run before CreateCCSStandard.
        /// </summary>
        public StandardCreator()
        {
        }

        /// <summary>
        /// Order matters: options are parsed first, then the target type settings are checked,
        /// then the options are validated, which creates the output file last. Any failure throws a
        /// plain Exception with a user-facing message.
        /// </summary>
        public void Initialize(string[] arguments)
        {
            ProcessCommandLineOptions(arguments);
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Validating input parameters.");
            ValidateTargetTypeIncludesSetting();
            ValidateInputParameters();
        }

        private void ValidateTargetTypeIncludesSetting()
        {
            // Throws only when both IncludeESMAgent and IncludeSingleAsset return false; one
            // enabled setting is enough to continue.
            if (!AppConfigData.IncludeESMAgent() && !AppConfigData.IncludeSingleAsset())
            {
                // The exe configuration is opened only to put its file path into the error text.
                Configuration executingProcessConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                string err = string.Format("At least one of the settings for \"include_single_asset\" and \"include_esm_agent\" flag should be enabled within the {0} file", executingProcessConfig.FilePath);
                throw new Exception(err);
            }
        }

        private void ProcessCommandLineOptions(string[] arguments)
        {
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Processing command line arguments. Count of arguments : {0}",arguments.Length);
            if (arguments.Length < 0)
            {
                return;
            }

            // Defaults are set before the loop, so options parsed below override them, and a
            // second call starts again from these values.
            _checkForSuppressedMessages = true; // by default
            _messageExpression = MessageExpressionOption.NOT_DEFINED;

            // Arguments are read as option/value pairs, stepping by two. An unknown option is
            // skipped together with the token after it, e.g. -x a -e p.xml reads -e at index 2.
            for (int i = 0; i < arguments.Length; i += 2)
            {
                switch (arguments[i])
                {
                    case ESM_POLICY_FILEPATH_OPTION:
                        // An option in the last position has no value and is ignored, leaving its
                        // field as it was.
                        if(!IsValueSpecified(arguments, i))
                        {
                            break;
                        }
                        _esmPolicyFilePath = arguments[i + 1];
                        Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Option '-e' received. ESM Policy Xml File : {0}", _esmPolicyFilePath);
                        // The logger gets the policy file name without folder or extension, e.g.
                        // C:\p\Corp.xml gives Corp. Messages logged for options that appear before
                        // -e are written before this call.
                        Logger.InitializeLogger(System.IO.Path.GetFileNameWithoutExtension(_esmPolicyFilePath));
                        break;
                    case SECURITY_CONTENT_FILEPATH_OPTION:
                        if(!IsValueSpecified(arguments, i))
                        {
                            break;
                        }
                        _securityContentFilePath = arguments[i + 1];
                        Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Option '-s' received. Security Content Xml File : {0}", _securityContentFilePath);
                        break;
                    case OUTPUT_FILEPATH_OPTION:
                        if(!IsValueSpecified(arguments, i))
                        {
                            break;
                        }
                        _outputStandardFilePath = arguments[i + 1];
                        Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Option '-o' received. Output Standard Path : {0}", _outputStandardFilePath);
                        break;
                    case MESSAGE_CATEGORIES_OPTION:
                        if(!IsValueSpecified(arguments, i))
                        {
                            break;
                        }
                        // Pieces are stored unparsed; ValidateInputParameters converts them to
                        // integers and checks them.
                        _strDesiredMessageCategories = arguments[i + 1].Split(',');
                        Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Option '-c' received. Desired Message Categories : {0}", arguments[i + 1]);
                        break;
                    case CHECK_FOR_SUPPRESSED_MESSAGES_OPTION:
                        Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Option '-xs' received. ESM suppressions will not be migrated to CCS.");
                        _checkForSuppressedMessages = false;
                        // Stepping back one cancels half of the loop's step of two, so the next
                        // token is read as an option, e.g. -xs -m N moves from index 0 to 1.
                        i--;
                        break;
                    case MESSAGE_EXPRESSION_OPTION:
                        // Without a following token, '-m' is ignored and the expression option
                        // stays NOT_DEFINED, which ValidateInputParameters later rejects.
                        if (IsValueSpecified(arguments, i))
                        {
                            string expressionOption = arguments[i + 1];

                            // A value that is a prefix of neither word, e.g. X, leaves
                            // NOT_DEFINED.
                            if (string.Equals(NUMERIC_MESSAGE_ID_BASED_EXPRESSION, expressionOption) || NUMERIC_MESSAGE_ID_BASED_EXPRESSION.StartsWith(expressionOption, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _messageExpression = MessageExpressionOption.NUMERIC;
                            }
                            // This is a separate test, not an else, so a value matching both
                            // words, which only the empty string does, ends up as STRING.
                            if (string.Equals(STRING_MESSAGE_ID_BASED_EXPRESSION, expressionOption) || STRING_MESSAGE_ID_BASED_EXPRESSION.StartsWith(expressionOption, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _messageExpression = MessageExpressionOption.STRING;
                            }

                            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Option '-m' received. The uility will create CCS check expression based on ESM security message's {0} ID", _messageExpression.ToString());
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// True when any token follows the option, even one that is itself an option: -e -o x takes
        /// -o as the policy path.
        /// </summary>
        private bool IsValueSpecified(string[] arguments, int currentIndex)
        {
            bool retVal = false;

            if (currentIndex + 1 < arguments.Length)
            {
                retVal = true;
            }
            return retVal;
        }

        private void ValidateInputParameters()
        {
            if (string.IsNullOrEmpty(_esmPolicyFilePath))
            {
                throw new Exception("ESM Policy Xml is not specified.");
            }
            // Relative paths resolve against the current directory; the full path is stored and
            // later used to build the output file name.
            _esmPolicyFilePath = Path.GetFullPath(_esmPolicyFilePath);
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "ESM Policy Xml : {0}", _esmPolicyFilePath);
            if (!File.Exists(_esmPolicyFilePath))
            {
                string msg = string.Format("Cannot read ESM Policy Xml {0}. \nEither the file does not exists or user does not have permissions to read the file.", _esmPolicyFilePath);
                throw new Exception(msg);
            }


            if (string.IsNullOrEmpty(_securityContentFilePath))
            {
                // Without -s, security-content.xml in the current working directory is used.
                _securityContentFilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + "security-content.xml" ;
            }
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Security Content File : {0}", _securityContentFilePath);

            // The existence check uses the full path, while the field keeps the path as given and
            // is passed on in that form.
            if (!File.Exists(Path.GetFullPath(_securityContentFilePath)))
            {
                string msg = string.Format("Cannot read Security Content Xml {0}. \nEither the file does not exists or user does not have permissions to read the file.", Path.GetFullPath(_securityContentFilePath));
                throw new Exception(msg);
            }

            if (_strDesiredMessageCategories == null || _strDesiredMessageCategories.Length < 0)
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Using default list of message categories as\n  Policy Compliance\n  Patch Assessment\n  Change Notification\n  System Information\n  ICE\n  Network Assessment");
                // Without -c, six categories are used; ESMError, SystemError,
                // ESMAdministrativeInformation and AllMessages are left out.
                _desiredMessageCategories = new List<int>();
                _desiredMessageCategories.Add((int)ESMMessageCategories.PolicyCompliance);
                _desiredMessageCategories.Add((int)ESMMessageCategories.PatchAssessment);
                _desiredMessageCategories.Add((int)ESMMessageCategories.ChangeNotification);
                _desiredMessageCategories.Add((int)ESMMessageCategories.SystemInformation);
                _desiredMessageCategories.Add((int)ESMMessageCategories.ICE);
                _desiredMessageCategories.Add((int)ESMMessageCategories.NetworkAssessment);
            }
            else
            {
                _desiredMessageCategories = new List<int>();
                string messageCategories = string.Empty;
                foreach (string strMessageCategory in _strDesiredMessageCategories)
                {
                    // Convert.ToInt32 throws a FormatException for a non-numeric or empty piece,
                    // e.g. from 1,,2, before the category check runs. Any integer casts to the
                    // enum, so the check below does the filtering.
                    ESMMessageCategories messageCategory = (ESMMessageCategories)Convert.ToInt32(strMessageCategory);
                    // Every named category except AllMessages is accepted; e.g. 1,9 fails on 9,
                    // and an unnamed number such as 10 fails too.
                    if (messageCategory == ESMMessageCategories.PolicyCompliance ||
                        messageCategory == ESMMessageCategories.PatchAssessment ||
                        messageCategory == ESMMessageCategories.ChangeNotification ||
                        messageCategory == ESMMessageCategories.ESMError ||
                        messageCategory == ESMMessageCategories.SystemError ||
                        messageCategory == ESMMessageCategories.ESMAdministrativeInformation ||
                        messageCategory == ESMMessageCategories.SystemInformation ||
                        messageCategory == ESMMessageCategories.ICE ||
                        messageCategory == ESMMessageCategories.NetworkAssessment)
                    {
                        // Duplicates are kept, so 1,1 adds PolicyCompliance twice.
                        _desiredMessageCategories.Add((int)messageCategory);
                        // The enum name is logged, e.g. 7 shows as SystemInformation.
                        messageCategories += "\n  " + messageCategory;
                    }
                    else
                    {
                        throw new Exception("Invalid message category. See usage.");
                    }
                }
                var message = "Using list of message categories as" + messageCategories;
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, message);
            }

            // Built from the resolved policy path, e.g. C:\p\Corp.xml gives Standard - Corp.xml.
            string outputFileName = string.Format("Standard - {0}.xml", Path.GetFileNameWithoutExtension(_esmPolicyFilePath));
            // Without -o the file goes into the current directory. An existing directory gets the
            // generated name appended, and anything else is taken as the file path itself.
            if (string.IsNullOrEmpty(_outputStandardFilePath))
            {
                _outputStandardFilePath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + outputFileName;
            }
            else if (Directory.Exists(_outputStandardFilePath))
            {
                _outputStandardFilePath = _outputStandardFilePath + Path.DirectorySeparatorChar + outputFileName;
            }
            // This check comes before the output file is created, so a run missing '-m' leaves
            // an existing file as it was.
            if (_messageExpression == MessageExpressionOption.NOT_DEFINED)
            {
                throw new Exception("Mandatory option '-m' not specified. See usage.");
            }
            // Creates or empties the output file and releases its handle at once, so a later save
            // can open it; this throws if the target folder does not exist.
            File.Create(_outputStandardFilePath).Dispose();
        }

        /// <summary>
        /// Relies on the fields Initialize set; the converter's CCSStandard is read only after the
        /// conversion call returns.
        /// </summary>
        public void CreateCCSStandard()
        {
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Starting conversion of ESM policy to CCS Standard.");
            ESMPolicyToCCSStandardConverter converter = new ESMPolicyToCCSStandardConverter();
            converter.ConvertESMPolicyToCCSStandard(_esmPolicyFilePath, _securityContentFilePath, _desiredMessageCategories,_checkForSuppressedMessages,_messageExpression);
            // With no policies nothing is saved, so the empty file created during validation is
            // left in place.
            if (converter.CCSStandard.Policies.Count > 0)
            {
                SaveCCSStandardToFile(converter.CCSStandard.ToXml(false));
            }
            else
            {
                Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.WARN, "The migrated standard did not contain any sections. Hence skipping creation of empty standard. Please verify the policy xml and the app config settings.");
            }
        }

        private void SaveCCSStandardToFile(string standardXmlString)
        {
            Logger.DisplayAndLogMessage(Alvovio.Logging.LogMessageLevels.INFO, "Saving standard to file {0}.",_outputStandardFilePath);

            // Workaround - Creating XmlDocument from Standard Xmlstring as Standard.ToXml() returned cdata instead of xml new for standard creation - CCS-29
            XmlDocument newStandardDocument = new XmlDocument();
            newStandardDocument.LoadXml(standardXmlString);
            // Saving overwrites the file created by ValidateInputParameters.
            newStandardDocument.Save(_outputStandardFilePath);
        }

        /// <summary>
        /// NOT_DEFINED marks a run without a usable '-m' value and is rejected during validation.
        /// </summary>
        public enum MessageExpressionOption
        {
            NOT_DEFINED,
            STRING,
            NUMERIC
        }
    }
}

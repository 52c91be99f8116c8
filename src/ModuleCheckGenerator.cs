/*
 * Converts one ESM policy module into CCS standard sections and checks, one section per OS
 * platform. MigrateModule walks the module's platforms. For each one,
 * CreateSectionForESMOSPlatform stores the platform and message categories in instance fields and
 * maps the platform to target types through FillTargetType. It then builds a non-template
 * subsection and, through virtual hooks, template-based subsections. Every generated check carries
 * an algorithm made of one expression per message ID, a "module ran" expression and a "no error"
 * expression, tied together by a predicate, plus a data collection query. Most builders read that
 * shared per-platform state, so they give correct results only after CreateSectionForESMOSPlatform
 * has set it; CreateModuleHandler picks the generator class from the module's short name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Schema;
using System.Xml.XPath;

using Alvovio.Logging;
using Alvovio.CCS.Business.Standards.Schema;
using Alvovio.CCS.Business.Standards.Interface;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// <summary>
    /// Base generator whose RegisterHandledChecks, CreateTemplateBasedChecks and ProcessESMTemplate
    /// do nothing beyond clearing, so only derived generators produce template-based output.
    /// </summary>
    class ModuleCheckGenerator
    {
        #region Properties
        /// <summary>
        /// Backs both Name and ModuleShortName, and is passed to the security content reader as the
        /// module key.
        /// </summary>
        protected string _moduleName;
        /// <summary>
        /// Stays null until MigrateModule fills it from the security content reader; every selector
        /// built from it wraps it as '[name]'.
        /// </summary>
        protected string _moduleLongName;
        /// <summary>
        /// Fixed at construction and used in every selector and data collection query this
        /// generator builds.
        /// </summary>
        protected string _policyName;
        protected string _esmPolicyDirectory;

        /// <summary>
        /// Set by FillTargetType per platform, but ProcessTemplateBasedCheck overwrites it per
        /// template and calls FillTargetType afterwards to put it back.
        /// </summary>
        protected TargetType _currentCCSTargetType;
        protected TargetType _currentESMAgentTargetType;
        /// <summary>
        /// When true, every message, module-ran and no-error expression gets an extra "not
        /// suppressed" selector, and each platform section gets a suppression check.
        /// </summary>
        protected bool _checkForSuppressedMessages;
        /// <summary>
        /// The platform currently being migrated; its Name is the key for target type mapping and
        /// for every security content lookup.
        /// </summary>
        protected ESMPolicyOSPlatform _currentESMPlatform;
        /// <summary>
        /// Category IDs that the security content reader uses to filter which message IDs a check
        /// contributes.
        /// </summary>
        protected List<int> _desiredMessageCategories;
        /// <summary>
        /// NUMERIC makes expressions match the numeric message ID field; any other value makes them
        /// match the string ID field.
        /// </summary>
        protected StandardCreator.MessageExpressionOption _messageExpression;
        /// <summary>
        /// Together with _includeESMAgent, decides which of the two target types a check lists as
        /// source types; with both false, checks get an empty source type collection.
        /// </summary>
        protected bool _includeSingleAsset;
        protected bool _includeESMAgent;
        #endregion Properties

        #region Public
        /// <summary>
        /// Name and ModuleShortName read and write the same field, so setting either one changes
        /// both.
        /// </summary>
        public string Name
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }
        public string ModuleLongName
        {
            get { return _moduleLongName; }
            set { _moduleLongName = value; }
        }
        public string ModuleShortName
        {
            get { return _moduleName; }
            set { _moduleName = value; }
        }
        public string ESMPolicyDirectory
        {
            get { return _esmPolicyDirectory; }
            set { _esmPolicyDirectory = value; }
        }
        public ESMPolicyOSPlatform ESMPlatform
        {
            get { return _currentESMPlatform; }
            set { _currentESMPlatform = value; }
        }
        /// <summary>
        /// The getter returns the stored list itself, so changes a caller makes to it are seen
        /// here.
        /// </summary>
        public List<int> DesiredMessageCategories
        {
            get { return _desiredMessageCategories; }
            set { _desiredMessageCategories = value; }
        }
        public TargetType CCSTargetType
        {
            get { return _currentCCSTargetType; }
            set { _currentCCSTargetType = value; }
        }

        public TargetType ESMTargetType
        {
            get { return _currentESMAgentTargetType; }
            set { _currentESMAgentTargetType = value; }
        }
        public StandardCreator.MessageExpressionOption MessageExpression
        {
            get { return _messageExpression; }
            set { _messageExpression = value; }
        }
        #endregion Public

        #region Protected
        /// <summary>
        /// Runs once per platform section before any check is built. Derived generators can extend
        /// it to fill _listHandledChecks with the command letters they handle through templates, so
        /// the non-template pass skips those checks.
        /// </summary>
        protected virtual void RegisterHandledChecks()
        {
            if (_listHandledChecks.Count > 0)
            {
                _listHandledChecks.Clear();
            }
        }
        /// <summary>
        /// Command letters compared against ESMPolicyCheck.CommandLetter with exact, case-sensitive
        /// string equality.
        /// </summary>
        protected List<string> _listHandledChecks = new List<string>();
        #endregion Protected

        #region Constructor
        /// <summary>
        /// Sets only the per-run options; the long name, platform, categories and target types are
        /// filled later by MigrateModule and CreateSectionForESMOSPlatform.
        /// </summary>
        public ModuleCheckGenerator(string policyName, string moduleName, string esmPolicyDirectory, bool checkForSuppressedMessages, StandardCreator.MessageExpressionOption messageExpression, bool includeSingleAsset, bool includeESMAgent)
        {
            _policyName = policyName;
            _moduleName = moduleName;
            _checkForSuppressedMessages = checkForSuppressedMessages;
            _messageExpression = messageExpression;
            _esmPolicyDirectory = esmPolicyDirectory;
            _includeESMAgent = includeESMAgent;
            _includeSingleAsset = includeSingleAsset;
        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// The nested initializer on Issue sets Fix on the Issue object the Check constructor
        /// created, rather than creating a new one. Each call draws a new GUID, so two checks with
        /// the same name still get distinct UIDs. The description is the only content text set.
        /// </summary>
        public Check CreateAndInitializeCheck(string checkName, string checkDescription)
        {
            Check chk = new Check(EvalObjectConnectionMode.OR)
            {
                Name = checkName,
                Version = ESMStandard.GenerateVersion(true, true, true),
                UID = System.Guid.NewGuid().ToString(),
                Content = ESMStandard.GenerateContent(string.Empty, checkDescription, string.Empty, string.Empty),
                Issue = { Fix = string.Empty }
            };

            return chk;
        }
        /// <summary>
        /// Returns an algorithm with an empty expression collection, which callers fill in order
        /// and then derive the predicate from.
        /// </summary>
        public Algorithm CreateAndInitializeAlgorithm(string algorithmName)
        {
            Algorithm algorithm = new Algorithm();
            algorithm.Name = algorithmName;
            algorithm.UID = System.Guid.NewGuid().ToString();
            algorithm.Version = ESMStandard.GenerateVersion(true, true, true);
            algorithm.ProcedureContainer = new ProcedureContainer();
            algorithm.ProcedureContainer.Procedure = new Procedure();
            algorithm.ProcedureContainer.Procedure.Expressions = new ExpressionCollection();

            return algorithm;
        }
        /// <summary>
        /// The loop does not stop at a match, so when several checks share a letter the last one
        /// wins; returns null when none matches. The list is only read.
        /// </summary>
        public ESMPolicyCheck GetESMPolicyCheckFromESMPolicyCheckList(ref List<ESMPolicyCheck> esmPolicyChecks, string checkLetter)
        {
            ESMPolicyCheck retVal = null;
            foreach (ESMPolicyCheck check in esmPolicyChecks)
            {
                if (check.CommandLetter.Equals(checkLetter))
                {
                    retVal = check;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Each string ID is converted to its numeric ID for this module and the current platform.
        /// It is kept only if the lookup is non-empty and its category is among
        /// DesiredMessageCategories. For example, IDs ["X","Y"] where X maps to "1234" in a wanted
        /// category and Y maps to nothing yield ["X"] in string mode and ["1234"] in NUMERIC mode.
        /// Convert.ToInt32 throws if the lookup returns non-digits.
        /// </summary>
        public List<string> TransformMessageString(ref SecurityContentReader securityContentReader, ref List<string> MessageStrings)
        {
            List<string> messageIDs = new List<string>();
            foreach (string messageString in MessageStrings)
            {
                string msgID = messageString;
                string newStringID = securityContentReader.GetNumericIDFromStringID(this.ModuleShortName, this.ESMPlatform.Name, messageString);
                if (newStringID != null && newStringID.Length > 0 && securityContentReader.MessageIDSatisfiesDesiredCategoryIDs(Convert.ToInt32(newStringID), this.DesiredMessageCategories))
                {
                    if (MessageExpression == StandardCreator.MessageExpressionOption.NUMERIC)
                    {
                        msgID = newStringID;
                    }
                    messageIDs.Add(msgID);
                }
            }
            return messageIDs;
        }
        /// <summary>
        /// Copies all six ratings from the config entry's CIA rating onto the check, overwriting
        /// any values already there.
        /// </summary>
        public void ExtractCIARatings(CheckInfoElement checkInfoElement, ref Check ccsCheck)
        {
            CIARatings cia = checkInfoElement.GetCIARating();

            ccsCheck.Confidentiality = cia.GetConfidentiality();
            ccsCheck.Integrity = cia.GetIntegrity();
            ccsCheck.Availability = cia.GetAvailability();
            ccsCheck.Authentication = cia.GetAuthentication();
            ccsCheck.AccessComplexity = cia.GetAccessComplexity();
            ccsCheck.AccessVector = cia.GetAccessVector();
        }
        /// <summary>
        /// Builds a template-based check with the ratings of its config entry; with no message
        /// records it is not migrated and null is returned.
        /// </summary>
        protected Check CreateCCSCheckFromCheckInfo(string checkName, string checkDescription, CheckInfoElement checkInfoElement, List<ESMMessageRecord> listESMMessageRecords)
        {
            // Stays null unless at least one message record exists and a check is created.
            Check check = null;
            if (listESMMessageRecords == null || listESMMessageRecords.Count <= 0)
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Warning,
                    "ESM check '{0}' does not generate any security messages. This check will not be migrated.",
                    checkName);
            }
            else
            {
                check = CreateAndInitializeCheck(checkName, checkDescription);
                if (check != null)
                {
                    ExtractCIARatings(checkInfoElement, ref check);

                    Logger.DisplayAndLogMessage(LogMessageLevels.Informational,
                        "Generating CCS check for ESM check '{0}'.",
                        checkName);
                    // The collection must exist before AddTargetTypeToCCSCheck adds to it.
                    check.SourceTypes = new TargetTypesCollection();
                    this.AddTargetTypeToCCSCheck(ref check);
                    check.Algorithm = GenerateAlgorithmForCCSCheck(checkName,
                        listESMMessageRecords,
                        this.ModuleLongName);
                }
            }
            return check;
        }
        /// <summary>
        /// Adds zero, one or two source types depending on the two include flags and on which
        /// target types FillTargetType could map. The check's SourceTypes must already be non-null.
        /// </summary>
        public void AddTargetTypeToCCSCheck(ref Check ccsCheck)
        {
            if (this._includeSingleAsset && this.CCSTargetType != null)
            {
                ccsCheck.SourceTypes.Add(this.CCSTargetType);
            }
            if (this._includeESMAgent && this.ESMTargetType != null)
            {
                ccsCheck.SourceTypes.Add(this.ESMTargetType);
            }
        }
        #endregion

        #region Private / Protected Methods
        /// <summary>
        /// Matches any message from this policy and module that has a string ID, so it tells
        /// whether the module produced output at all. GenerateAlgorithmForCCSCheck adds it before
        /// deriving the predicate, so its name appears in the ANDed list.
        /// </summary>
        private Expression GenerateModuleRanExpression(string policyName, string moduleLongName)
        {
            Expression expression = new Expression();
            expression.Name = ESMConstants.ModuleRanExpressionName;
            expression.DefaultOutCome = DefaultOutcome.True;
            expression.RollUp = RollUp.All;
            expression.Text = new FieldOperatorValue();
            expression.Text.Field = ESMConstants.MessageEntity_StringIDField;
            expression.Text.Operator = "is not";
            expression.Text.Value = "null";
            expression.Selectors = GenerateSelectorsForPolicyAndModule(policyName, moduleLongName);
            if (this._checkForSuppressedMessages)
            {
                expression.Selectors.FieldOpValues.Add(GenerateDataFilterForSuppression());
            }
            return expression;
        }
        /// <summary>
        /// Matches messages whose error flag is false. It is added to an algorithm only after the
        /// predicate string is built, so it is referenced through the second argument of
        /// PredicateFormat rather than through the ANDed list.
        /// </summary>
        private Expression GenerateNoErrorExpression(string policyName, string moduleLongName)
        {
            Expression expression = new Expression();
            expression.Name = ESMConstants.NoErrorExpressionName;
            expression.DefaultOutCome = DefaultOutcome.True;
            expression.RollUp = RollUp.All;
            expression.Text = new FieldOperatorValue();
            expression.Text.Field = ESMConstants.MessageEntity_IsErrorField;
            expression.Text.Operator = ESMConstants.EqualsOperator;
            expression.Text.Value = string.Format(ESMConstants.ValueFormat, ESMConstants.FalseValue);
            expression.Selectors = GenerateSelectorsForPolicyAndModule(policyName, moduleLongName);
            if (this._checkForSuppressedMessages)
            {
                expression.Selectors.FieldOpValues.Add(GenerateDataFilterForSuppression());
            }

            return expression;
        }
        /// <summary>
        /// Wraps the ANDed expression names and the no-error expression name in
        /// ESMConstants.PredicateFormat.
        /// </summary>
        private string GeneratePredicateExpression(ICollection<Expression> esmStringIDExpressions)
        {
            string expressionForAllESMStringIDs = GeneratePredicateForESMStringIDExpressions(esmStringIDExpressions);

            string retVal = string.Format(ESMConstants.PredicateFormat, expressionForAllESMStringIDs, ESMConstants.NoErrorExpressionName);
            return retVal;
        }

        /// <summary>
        /// Builds "(" name1 AND name2 … ")" from the expressions in collection order, with each
        /// name formatted by PredicateExpressionFormat after leading and trailing single quotes are
        /// trimmed. The opening parenthesis is written only with the first element. Both callers
        /// add at least one expression before calling, so it is always present. For example,
        /// Result1, Result2 and the module-ran expression give one parenthesised group of three
        /// terms joined by AndOperator.
        /// </summary>
        private string GeneratePredicateForESMStringIDExpressions(ICollection<Expression> esmStringIDExpressions)
        {
            string predicate = string.Empty;
            bool isFirstExpression = true;
            char[] charsToTrim = {'\''};

            foreach (Expression expression in esmStringIDExpressions)
            {
                if (!isFirstExpression)
                {
                    predicate += ESMConstants.AndOperator;
                }
                else
                {
                    predicate += ESMConstants.OpeningParanthesis;
                    isFirstExpression = false;
                }
                predicate += string.Format(ESMConstants.PredicateExpressionFormat, expression.Name.Trim(charsToTrim));
            }
            predicate += ESMConstants.ClosingParanthesis;
            return predicate;
        }

        /// <summary>
        /// Adds the record's name and info conditions, each only when valid, on top of the policy
        /// and module conditions.
        /// </summary>
        public virtual Selector GenerateSelectorsForPolicyAndModule(string policyName, string moduleLongName, ESMMessageRecord esmMsgRecord)
        {
            return GenerateSelectorsForPolicyAndModule(policyName, moduleLongName, esmMsgRecord.NameField, esmMsgRecord.InfoField);
        }
        /// <summary>
        /// Returns a fresh AND selector with two conditions: policy name equals the formatted
        /// policy name, and module name equals the long name inside brackets. For example, "Account
        /// Integrity" becomes '[Account Integrity]'.
        /// </summary>
        public virtual Selector GenerateSelectorsForPolicyAndModule(string policyName, string moduleLongName)
        {
            Selector selector = new Selector();
            selector.SelectorOperator = Alvovio.CCS.Business.Standards.Schema.SelectorOperator.AND;
            selector.FieldOpValues = new List<FieldOperatorValue>();

            FieldOperatorValue policyNameSelector = new FieldOperatorValue();
            policyNameSelector.Field = ESMConstants.MessageEntity_PolicyNameField;
            policyNameSelector.Operator = ESMConstants.EqualsOperator;
            policyNameSelector.Value = string.Format(ESMConstants.ValueFormat, policyName);
            selector.FieldOpValues.Add(policyNameSelector);

            FieldOperatorValue moduleShortNameSelector = new FieldOperatorValue();
            moduleShortNameSelector.Field = ESMConstants.MessageEntity_ModuleNameField;
            moduleShortNameSelector.Operator = ESMConstants.EqualsOperator;
            moduleShortNameSelector.Value = string.Format("'[{0}]'", moduleLongName);
            selector.FieldOpValues.Add(moduleShortNameSelector);

            return selector;
        }
        /// <summary>
        /// Appends a name condition only when nameField.IsValid(), using the record's own operator.
        /// The value is wrapped in single quotes as given, with no escaping of quotes inside it.
        /// </summary>
        public virtual Selector GenerateSelectorsForPolicyAndModule(string policyName, string moduleLongName, ESMOperatorValue nameField)
        {
            Selector selector = GenerateSelectorsForPolicyAndModule(policyName, moduleLongName);
            if (nameField.IsValid())
            {
                FieldOperatorValue identifier = new FieldOperatorValue();
                identifier.Field = ESMConstants.MessageEntity_NameField;
                identifier.Operator = nameField.Operator;
                identifier.Value = "'" + nameField.Value + "'";
                selector.FieldOpValues.Add(identifier);
            }
            return selector;
        }
        /// <summary>
        /// Builds on the name overload, so the order of selector conditions is policy, module,
        /// name, then info.
        /// </summary>
        public virtual Selector GenerateSelectorsForPolicyAndModule(string policyName, string moduleLongName, ESMOperatorValue nameField, ESMOperatorValue infoField)
        {
            Selector selector = GenerateSelectorsForPolicyAndModule(policyName, moduleLongName, nameField);

            if (infoField.IsValid())
            {
                FieldOperatorValue infoFieldValue = new FieldOperatorValue();
                infoFieldValue.Field = ESMConstants.MessageEntity_InfoField;
                infoFieldValue.Operator = infoField.Operator;
                infoFieldValue.Value = "'" + infoField.Value + "'";
                selector.FieldOpValues.Add(infoFieldValue);
            }

            return selector;
        }
        /// <summary>
        /// Expressions are added as Result1…ResultN (one per record, numbered from 1 within this
        /// algorithm), then the module-ran expression. The predicate is computed over exactly
        /// those, and only then is the no-error expression appended. With two records the
        /// collection ends up Result1, Result2, module-ran, no-error. The predicate ANDs the first
        /// three and includes no-error through PredicateFormat.
        /// </summary>
        public virtual Algorithm GenerateAlgorithmForCCSCheck(string algorithmName, List<ESMMessageRecord> esmMessageRecords, string moduleLongName)
        {
            Algorithm algorithm = this.CreateAndInitializeAlgorithm(algorithmName);
            Expression exprNoError = this.GenerateNoErrorExpression(_policyName, moduleLongName);
            Expression exprModuleRan = this.GenerateModuleRanExpression(_policyName, moduleLongName);

            int currentExpressionID = 1;
            foreach (ESMMessageRecord esmMessageRecord in esmMessageRecords)
            {
                string expressionID = string.Format("Result{0}", currentExpressionID++);
                Expression expression = this.GenerateExpressionForStringID(moduleLongName, _policyName, expressionID, esmMessageRecord);
                algorithm.ProcedureContainer.Procedure.Expressions.Add(expression);
            }
            algorithm.ProcedureContainer.Procedure.Expressions.Add(exprModuleRan);
            algorithm.ProcedureContainer.Procedure.Predicate = GeneratePredicateExpression(algorithm.ProcedureContainer.Procedure.Expressions);

            algorithm.ProcedureContainer.Procedure.Expressions.Add(exprNoError);


            // Set up Data Collection Query            
            DataCollectionQueryCreator.Initialize(Alvovio.CSM.ESM.ESMPolicyToCCSStandardConverter.LocalizableResources.ESM_DC_Query_Template);
            algorithm.MosEntities.Add(DataCollectionQueryCreator.GetDataCollectionQuery(_policyName, moduleLongName));

            return algorithm;
        }
        /// <summary>
        /// Unlike the module-ran and no-error expressions, this one defaults to False. Its operator
        /// comes from the record; records built by GetESMCheckMessageMapFromSecurityContent use
        /// NotEqualsOperator.
        /// </summary>
        public virtual Expression GenerateExpressionForStringID(string moduleLongName, string policyName, string expressionID, ESMMessageRecord esmMessageRecord)
        {
            Expression expression = new Expression();
            expression.Name = expressionID;
            expression.DefaultOutCome = DefaultOutcome.False;
            expression.RollUp = RollUp.All;
            expression.Text = new FieldOperatorValue();
            if (_messageExpression == StandardCreator.MessageExpressionOption.NUMERIC)
            {
                expression.Text.Field = ESMConstants.MessageEntity_NumericIDField;
            }
            else
            {
                expression.Text.Field = ESMConstants.MessageEntity_StringIDField;
            }
            expression.Text.Operator = esmMessageRecord.MessageIDField.Operator;
            expression.Text.Value = string.Format(ESMConstants.ValueFormat, esmMessageRecord.MessageIDField.Value);
            expression.Selectors = GenerateSelectorsForPolicyAndModule(policyName, moduleLongName, esmMessageRecord);
            if (this._checkForSuppressedMessages)
            {
                expression.Selectors.FieldOpValues.Add(GenerateDataFilterForSuppression());
            }
            return expression;
        }

        /// <summary>
        /// The long name has to be looked up first, because every selector, query and log line
        /// built for the platforms uses it. Platforms that the app config marks as not migratable
        /// are skipped before any state is changed for them.
        /// </summary>
        public virtual void MigrateModule(ref ESMPolicyModule esmModule, ref Policy sectionForESMModule, ref SecurityContentReader securityContentReader, List<int> desiredMessageCategories)
        {
            _moduleLongName = securityContentReader.GetModuleLongName(this.Name);

            foreach (ESMPolicyOSPlatform esmOSPlatform in esmModule.ESMOSPlatforms)
            {
                if (!AppConfigData.IsOSMigratable(esmOSPlatform.Name))
                {
                    Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "The OS '{0}' is not migratable as specified in the app config file. Skipping migration of checks for module {1}...", esmOSPlatform.Name, esmModule.ShortName);
                    continue;
                }
                
                Policy sectionForESMOSPlatform = CreateSectionForESMOSPlatform(esmOSPlatform, ref securityContentReader, desiredMessageCategories);
                // Only Policies are counted, so a platform section holding nothing but the
                // suppression check is not added to the module.
                if (sectionForESMOSPlatform != null && sectionForESMOSPlatform.Policies.Count > 0)
                {
                    sectionForESMModule.Policies.Add(sectionForESMOSPlatform);
                }
                else
                {
                    Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "CCS section for ESM module '{0}' does not contain any checks for '{1}' platform. Hence not migrating the module.", _moduleLongName, esmOSPlatform.Name);
                }
            }
            
        }

        /// <summary>
        /// The platform and categories must be stored before FillTargetType and the check builders
        /// run, because those read the fields rather than parameters. Returns null when the
        /// platform has no CCS target type. The handled-checks list is rebuilt for each platform.
        /// </summary>
        public Policy CreateSectionForESMOSPlatform(ESMPolicyOSPlatform currentESMPlatform, ref SecurityContentReader securityContentReader, List<int> desiredMessageCategories)
        {
            _currentESMPlatform = currentESMPlatform;
            _desiredMessageCategories = desiredMessageCategories;

            if (FillTargetType() == false)
            {
                return null;
            }

            RegisterHandledChecks();

            Logger.DisplayAndLogMessage(LogMessageLevels.Comment, "Generating CCS section for ESM OS Version '{0}'.", _currentESMPlatform.Name);
            // The section is named after the CCS target type, which FillTargetType has set.
            Policy sectionForESMOSPlatform = ESMStandard.CreateAndInitializeSection(_currentCCSTargetType.Name);
            AddESMPolicyChecksToCCSSection(ref sectionForESMOSPlatform, currentESMPlatform.ESMPolicyChecks, ref securityContentReader);

            // The suppression check goes into the section's Checks, beside the subsections, and is
            // created whenever the option is on, even if the section has no subsections.
            if (_checkForSuppressedMessages)
            {
                Check checkForSuppressedMessage = GenerateCCSCheckForSuppressedMessages(this.CCSTargetType, this.ESMTargetType, this._moduleLongName);
                sectionForESMOSPlatform.Checks.Add(checkForSuppressedMessage);
            }

            return sectionForESMOSPlatform;
        }
        public bool FillTargetType()
        {
            // Both lookups are keyed by the platform name, and each failed lookup logs the same
            // warning. Only the CCS result decides the return value.
            CCSTargetType = TargetTypesMapping.GetCCSTargetTypeForPlatforms(_currentESMPlatform.Name);
            if (CCSTargetType == null)
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "ESM OS Version '{0}' is not supported. Skipping migration of checks enabled for it.", _currentESMPlatform.Name);
            }

            ESMTargetType = TargetTypesMapping.GetESMTargetTypeForPlatforms(_currentESMPlatform.Name);
            if (ESMTargetType == null)
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "ESM OS Version '{0}' is not supported. Skipping migration of checks enabled for it.", _currentESMPlatform.Name);
            }
            // A platform counts as migratable when its CCS target type maps, since its section is
            // named after it; a missing ESM target type is left out of the source types.
            return CCSTargetType != null;
        }
        /// <summary>
        /// With template migration disabled, the handled list is emptied so every enabled check
        /// goes through the non-template path. With it enabled, checks the derived generator
        /// registered are left for CreateTemplateBasedChecks. Returns how many subsections the
        /// section holds afterwards.
        /// </summary>
        public int AddESMPolicyChecksToCCSSection(ref Policy esmSection, List<ESMPolicyCheck> esmPolicyChecks, ref SecurityContentReader securityContentReader)
        {
            if (!AppConfigData.IsTemplateBasedMigrationEnabled())
            {
                _listHandledChecks.Clear();      //Clear any existing element in handled list since we have disabled template based migration process

                Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "The option to create template based checks has been disabled.");
                CreateNonTemplateBasedChecks(ref esmSection, ref esmPolicyChecks, ref securityContentReader);
            }
            else
            {
                CreateNonTemplateBasedChecks(ref esmSection, ref esmPolicyChecks, ref securityContentReader);
                CreateTemplateBasedChecks(ref esmSection, ref esmPolicyChecks, ref securityContentReader);
            }
            return esmSection.Policies.Count;
        }
        /// <summary>
        /// Picks enabled checks whose command letter is not in the handled list. Each is turned
        /// into a CCS check using title, description and ratings looked up for this module,
        /// platform and letter. The "Non-Template Based Checks" subsection is added to the section,
        /// and true returned, only when at least one check was produced.
        /// </summary>
        public bool CreateNonTemplateBasedChecks(ref Policy esmSection, ref List<ESMPolicyCheck> esmPolicyChecks, ref SecurityContentReader securityContentReader)
        {
            bool retVal = false;
            Policy esmPolicyNonTemplate = ESMStandard.CreateAndInitializeSection("Non-Template Based Checks");
            List<ESMPolicyCheck> esmSelectedCheckList = new List<ESMPolicyCheck>();

            // Build list of ESM checks that mape to Non-Template based Policy Standard
            foreach (ESMPolicyCheck check in esmPolicyChecks)
            {
                if (check.IsEnabled() && !_listHandledChecks.Contains(check.CommandLetter))
                {
                    esmSelectedCheckList.Add(check);
                }
            }

            // Execute the checks in the select Non-Template Check list.
            if (esmSelectedCheckList.Count > 0)
            {
                foreach (ESMPolicyCheck check in esmSelectedCheckList)
                {
                    Check nonTemplateBasedCheck = null;

                    if (check.IsEnabled())
                    {
                        string title;
                        string description;
                        CIARatings ciaRatings;
                        securityContentReader.GetCheckTitleAndDescription(this.Name, _currentESMPlatform.Name, check.CommandLetter, out title, out description, out ciaRatings);

                        nonTemplateBasedCheck = CreateCCSCheckFromSecurityContent(check.CommandLetter, ref securityContentReader, ciaRatings, title, description);

                        if (nonTemplateBasedCheck != null)
                        {
                            esmPolicyNonTemplate.Checks.Add(nonTemplateBasedCheck);
                        }
                    }
                }

                if (esmPolicyNonTemplate.Checks.Count > 0)
                {
                    esmSection.Policies.Add(esmPolicyNonTemplate);
                    retVal = true;
                }
            }
            return retVal;
        }


        /// <summary>
        /// Returns null when the check yields no message records for the current platform and
        /// categories. Otherwise the ratings come from the caller's CIARatings rather than from a
        /// config entry, and the algorithm is built with the module long name set by MigrateModule.
        /// </summary>
        public Check CreateCCSCheckFromSecurityContent(string esmCheck, ref SecurityContentReader securityContentReader, CIARatings ciaRatings, string checkTitle, string checkDescription)
        {
            Check ccsCheck = null;
            List<ESMMessageRecord> esmMessageRecords = GetESMCheckMessageMapFromSecurityContent(ref securityContentReader, esmCheck, _messageExpression);

            if (esmMessageRecords == null || esmMessageRecords.Count <= 0)
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "ESM check '{0}' does not generate any security messages. This check will not be migrated.", checkTitle);
                return null;
            }

			ccsCheck = this.CreateAndInitializeCheck(checkTitle, checkDescription);

			if (ccsCheck != null)
			{
				ccsCheck.Confidentiality = ciaRatings.GetConfidentiality();
				ccsCheck.Integrity = ciaRatings.GetIntegrity();
				ccsCheck.Availability = ciaRatings.GetAvailability();
				ccsCheck.Authentication = ciaRatings.GetAuthentication();
				ccsCheck.AccessComplexity = ciaRatings.GetAccessComplexity();
				ccsCheck.AccessVector = ciaRatings.GetAccessVector();

				Logger.DisplayAndLogMessage(LogMessageLevels.Comment, "Generating CCS check for ESM check '{0}'.", checkTitle);


				ccsCheck.SourceTypes = new TargetTypesCollection();
				this.AddTargetTypeToCCSCheck(ref ccsCheck);

				ccsCheck.Algorithm = this.GenerateAlgorithmForCCSCheck(checkTitle, esmMessageRecords, this.ModuleLongName); 
			}

			return ccsCheck;
        }
        /// <summary>
        /// Reads either numeric or string IDs, depending on option, filtered by the current
        /// platform and desired categories. Each ID becomes one record with NotEqualsOperator and
        /// default name and info values, in the reader's order with duplicates kept. Returns null,
        /// not an empty list, when no IDs are found.
        /// </summary>
        public List<ESMMessageRecord> GetESMCheckMessageMapFromSecurityContent(ref SecurityContentReader securityContentReader, string esmCheckIdentifier, StandardCreator.MessageExpressionOption option)
        {
            // First get the MessageIDs
            List<string> checkMessageIDs = null;
            List<ESMMessageRecord> esmMessageList = null;
            if (StandardCreator.MessageExpressionOption.NUMERIC == option)
            {
                checkMessageIDs = securityContentReader.GetNumericIDGeneratedByCheck(this.Name, _currentESMPlatform.Name, esmCheckIdentifier, this._desiredMessageCategories);
            }
            else
            {
                checkMessageIDs = securityContentReader.GetStringIDGeneratedByCheck(this.Name, _currentESMPlatform.Name, esmCheckIdentifier, this._desiredMessageCategories);
            }

            if (checkMessageIDs != null && checkMessageIDs.Count > 0)
            {
                esmMessageList = new List<ESMMessageRecord>();

                //Now from the list of MessageIDs, collect the unique name / info values
                foreach (string messageID in checkMessageIDs)
                {
                    ESMOperatorValue messageIdentifier = new ESMOperatorValue(ESMConstants.NotEqualsOperator, messageID);
                    ESMMessageRecord esmMessageRecord = new ESMMessageRecord(messageIdentifier, new ESMOperatorValue(), new ESMOperatorValue());
                    esmMessageList.Add(esmMessageRecord);
                }
            }

            return esmMessageList;
        }
        /// <summary>
        /// Base behaviour produces no template-based checks and reports false.
        /// </summary>
        public virtual bool CreateTemplateBasedChecks(ref Policy esmSection, ref List<ESMPolicyCheck> esmPolicyChecks, ref SecurityContentReader securityContentReader)
        {
            // Do nothing for non-template-based Modules
            return false;
        }
        /// <summary>
        /// Returns null when the check is not template-based. Otherwise it returns a "Template
        /// Based Checks" section, possibly empty, with one subsection per template file that has a
        /// config element, readable rows and some output. A subsection is named "{SpecificOS} -
        /// {file}"; for example, OS1 and t1 give "OS1 - t1". Templates are read from the template
        /// folder under ESMPolicyDirectory.
        /// </summary>
        protected Policy ProcessTemplateBasedCheck(ESMPolicyCheck esmNameListCheck, ref List<ESMPolicyCheck> esmPolicyChecks, ref SecurityContentReader securityContentReader)
        {
            Policy esmPolicyTemplate = null;
            if (esmNameListCheck.IsTemplateBasedCheck())
            {
                esmPolicyTemplate = ESMStandard.CreateAndInitializeSection("Template Based Checks");

                // Process each of the template file
                List<string> templateFileList = esmNameListCheck.GetTemplateListToBeProcessed(this.ModuleShortName, ESMPlatform.Name, ESMPolicyDirectory);
                foreach (string templateFile in templateFileList)
                {
                    Policy subSectionForESMTemplate = null;
                    ESMTemplateElement templateElement = AppConfigData.GetESMTemplateElement(this.ModuleShortName, ESMPlatform.Name, templateFile);
                    if (templateElement != null)
                    {
                        string esmTemplateName = string.Format("{0} - {1}", templateElement.SpecificOS, templateFile);
                        subSectionForESMTemplate = ESMStandard.CreateAndInitializeSection(esmTemplateName);
                        subSectionForESMTemplate.Content.Description = templateElement.TemplateDescription;

                        TargetType templateTargetType = TargetTypesMapping.GetCCSTargetTypeForPlatforms(templateElement.SpecificOS);
                        // An unmapped template OS skips only that template, and a note is added to
                        // the program's critical messages besides the log warning.
                        if (templateTargetType == null)
                        {
                            Logger.DisplayAndLogMessage(LogMessageLevels.Warning, "ESM OS Version '{0}' is not supported. Skipping migration of checks enabled for it.", templateElement.SpecificOS);
							string feedbackNote = string.Format("Migration of checks based on template with extension '{0}' were skipped because 'CCSTargetTypesMapping.xml' does not contain CCS targetype for OS version '{1}'", templateElement.TemplateExtension, templateElement.SpecificOS);
							MainProgram.CriticalMessages.Add(feedbackNote);
                            continue;
                        }
                        // Checks built while processing this template pick up the template's own
                        // target type through AddTargetTypeToCCSCheck.
                        this.CCSTargetType = templateTargetType;

                        Template template = new Template();
                        template.Read(this.ESMPolicyDirectory + @"\template\" + templateFile);
                        if (template.ListTR.Count > 0)
                        {
                            //Process template here
                            ProcessESMTemplate(ref subSectionForESMTemplate, ref esmPolicyChecks, ref securityContentReader, ref template);
                            if (subSectionForESMTemplate.Policies.Count > 0 || subSectionForESMTemplate.Checks.Count > 0)
                            {
                                esmPolicyTemplate.Policies.Add(subSectionForESMTemplate);
                            }
                        }
                    }
                }

                // Restores the platform's target types after the per-template overrides above.
                FillTargetType();
            }
            else
            {
                Logger.DisplayAndLogMessage(LogMessageLevels.Critical, "No template based check was selected");
            }
            return esmPolicyTemplate;
        }
        /// <summary>
        /// Hook that derived generators override to fill the template subsection; the base leaves
        /// it unchanged.
        /// </summary>
        protected virtual void ProcessESMTemplate(ref Policy esmTemplateSection, ref List<ESMPolicyCheck> esmPolicyChecks, ref SecurityContentReader securityContentReader, ref Template template)
        {
            // Do nothing in base class
        }
        /// <summary>
        /// Returns a new condition each call, requiring the suppressed flag to be false, so
        /// suppressed messages are excluded wherever it is appended.
        /// </summary>
        public FieldOperatorValue GenerateDataFilterForSuppression()
        {
            FieldOperatorValue filterValue = new FieldOperatorValue();
            filterValue.Field = ESMConstants.MessageEntity_IsSuppressedField;
            filterValue.Operator = ESMConstants.EqualsOperator;
            filterValue.Value = string.Format(ESMConstants.ValueFormat, ESMConstants.FalseValue);
            return filterValue;
        }
        /// <summary>
        /// Builds the per-section suppression check. Unlike the other checks, it gets no CIA
        /// ratings, and its source types come from the parameters rather than the current fields.
        /// </summary>
        public Check GenerateCCSCheckForSuppressedMessages(TargetType ccsTargetType, TargetType esmTargetType, string moduleLongName)
        {
            Check check = this.CreateAndInitializeCheck(ESMConstants.Suppression_CheckName, Alvovio.CSM.ESM.ESMPolicyToCCSStandardConverter.LocalizableResources.STR_IS_MESSAGE_SUPPRESSED);
            check.Algorithm = this.GenerateAlgorithmForSuppressedMessage(ccsTargetType, moduleLongName);
            check.SourceTypes = new TargetTypesCollection();
            // Target types are added only when they are non-null, as in AddTargetTypeToCCSCheck.
            if (this._includeSingleAsset && ccsTargetType != null)
            {
                check.SourceTypes.Add(ccsTargetType);
            }
            if (this._includeESMAgent && esmTargetType != null)
            {
                check.SourceTypes.Add(esmTargetType);
            }

            return check;
        }

        /// <summary>
        /// Same layout as GenerateAlgorithmForCCSCheck: the is-suppressed expression alone forms
        /// the ANDed predicate list, then the no-error expression is appended and referenced
        /// through PredicateFormat.
        /// </summary>
        public Algorithm GenerateAlgorithmForSuppressedMessage(TargetType targetType, string moduleLongName)
        {
            Algorithm algorithm = this.CreateAndInitializeAlgorithm(ESMConstants.Suppression_CheckName);
            Expression expressionIsSuppressed = this.GenerateExpressionForIsSuppressed(moduleLongName, _policyName);
            Expression exprNoError = this.GenerateNoErrorExpression(_policyName, moduleLongName);

            algorithm.ProcedureContainer.Procedure.Expressions.Add(expressionIsSuppressed);
            algorithm.ProcedureContainer.Procedure.Predicate = GeneratePredicateExpression(algorithm.ProcedureContainer.Procedure.Expressions);
            algorithm.ProcedureContainer.Procedure.Expressions.Add(exprNoError);

            // Set up Data Collection Query            
            DataCollectionQueryCreator.Initialize(Alvovio.CSM.ESM.ESMPolicyToCCSStandardConverter.LocalizableResources.ESM_DC_Query_Template);
            algorithm.MosEntities.Add(DataCollectionQueryCreator.GetDataCollectionQuery(_policyName, moduleLongName));
            return algorithm;
        }
        /// <summary>
        /// Its selectors hold only the policy and module conditions, without the suppression filter
        /// that other expressions get.
        /// </summary>
        public Expression GenerateExpressionForIsSuppressed(string moduleLongName, string policyName)
        {
            Expression expression = new Expression();
            expression.Name = ESMConstants.Suppression_ExpressionName;
            expression.DefaultOutCome = DefaultOutcome.True;
            expression.RollUp = RollUp.All;
            expression.Text = new FieldOperatorValue();
            expression.Text.Field = ESMConstants.MessageEntity_IsSuppressedField;
            expression.Text.Operator = ESMConstants.EqualsOperator;
            expression.Text.Value = string.Format(ESMConstants.ValueFormat, ESMConstants.FalseValue);
            expression.Selectors = GenerateSelectorsForPolicyAndModule(policyName, moduleLongName);

            return expression;
        }
        #endregion Private / Protected Methods
        /// <summary>
        /// Matches the short name case-insensitively under the current culture. "registry" and
        /// "patch" get their dedicated generator classes; any other name gets this base class.
        /// </summary>
        public static ModuleCheckGenerator CreateModuleHandler(string policyName, ESMPolicyModule module, string esmPolicyDirectory, bool checkForSuppressedMessages, StandardCreator.MessageExpressionOption messageExpression, bool includeSingleAsset, bool includeESMAgent)
        {
            if (module.ShortName.Equals("registry", StringComparison.CurrentCultureIgnoreCase))
            {
                return new RegistryModuleCheckGenerator(policyName, module.ShortName, esmPolicyDirectory, checkForSuppressedMessages, messageExpression, includeSingleAsset, includeESMAgent);
            }
            else if (module.ShortName.Equals("patch", StringComparison.CurrentCultureIgnoreCase))
            {
                return new PatchModuleCheckGenerator(policyName, module.ShortName, esmPolicyDirectory, checkForSuppressedMessages, messageExpression, includeSingleAsset, includeESMAgent);
            }
            else
            {
                return new ModuleCheckGenerator(policyName, module.ShortName, esmPolicyDirectory, checkForSuppressedMessages, messageExpression, includeSingleAsset, includeESMAgent);
            }
        }
    }    
}

/*
 * Answers questions about modules, checks and messages by running XPath queries against one loaded
 * security-content XML document. LoadSecurityContentXml must run first, because every other method
 * reads _xmlSecurityContent. A check's messages are found by module short name, platform and
 * command letter. They are filtered by category through MessageIDSatisfiesDesiredCategoryIDs and
 * can be translated between numeric ids and macro names through the message mappings. Titles and
 * descriptions are looked up in a localized resource table by code, with fallbacks and warnings
 * where the lookup comes back empty.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Alvovio.Logging;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    internal class SecurityContentReader
    {
        /// <summary>
        /// Each placeholder is pasted inside single quotes unchanged. Only msg nodes whose id
        /// attribute is above 4999 are kept.
        /// </summary>
        private const string XPathQueryForMsgNodeOfSpecificModulePlatformAndCheck = 
            @"/security-content/check-message-mappings/module[./@shortname='{0}' and ./@plat='{1}']/check[./@letter='{2}']/msg[./@id>4999]";

        /// <summary>
        /// Lists one message's category nodes, leaving out any category with id 9.
        /// </summary>
        private const string XPathQueryToRetrieveCategoriesForMessageId =
            @"/security-content/message-category-mappings/message[./@id='{0}']/cat[@id!=9]";

        private const string XPathQueryToRetrieveModuleNode =
            @"/security-content/check-message-mappings/module[./@shortname='{0}']";

        private const string XPathQueryForMacroNameOfSpecificMessageId =
            @"/security-content/message-category-mappings/message[./@id='{0}']";

        private const string XPathQueryToRetrieveCheck =
            @"/security-content/check-message-mappings/module[./@shortname='{0}' and ./@plat='{1}']/check[./@letter='{2}']";

        /// <summary>
        /// Finds a message by its m attribute, which is the value GetMacroName returns for a
        /// numeric id.
        /// </summary>
        private const string XPathQueryToRetrieveTitleofStringID =
            @"/security-content/message-category-mappings/message[./@m='{0}']";

        /// <summary>
        /// The title placeholder takes an XPath string expression, quotes included.
        /// </summary>
        private const string XPathQueryRetrieveNumericID =
            @"/security-content/check-message-mappings/module[./@shortname='{0}' and ./@plat='{1}']/check/msg[./@title={2}]";

        private XmlDocument _xmlSecurityContent;

        public SecurityContentReader()
        {
        }

        public void LoadSecurityContentXml(string securityContentFilePath)
        {
            _xmlSecurityContent = new XmlDocument();
            // With no resolver, external references in the file, such as a DTD, are not fetched
            // while loading.
            _xmlSecurityContent.XmlResolver = null;
            _xmlSecurityContent.Load(securityContentFilePath);
        }

        public string GetModuleLongName(string moduleShortName)
        {
            XmlNodeList matchingModuleNodes = _xmlSecurityContent.SelectNodes(string.Format(XPathQueryToRetrieveModuleNode, moduleShortName));

            string longNameCode = string.Empty;

            // Only the first matching module's name_code is used. With no match the lookup key
            // stays empty.
            foreach (XmlNode moduleNode in matchingModuleNodes)
            {
                longNameCode = moduleNode.CreateNavigator().GetAttribute("name_code", string.Empty);
                break;
            }

            string localizedTechnologyName = Alvovio.CSM.Resources.ESMSUResources.GetString(longNameCode);

            return localizedTechnologyName;
        }

        public List<string> GetStringIDGeneratedByCheck(string moduleShortName, string esmOSPlatform,
                                                        string checkCommandLetter, List<int> desiredMessageCategoryIDs)
        {
            List<string> stringIDs = new List<string>();

            XmlNodeList msgNodesGeneratedByCheck = _xmlSecurityContent.SelectNodes(string.Format(
                                                                                   XPathQueryForMsgNodeOfSpecificModulePlatformAndCheck,
                                                                                   moduleShortName, esmOSPlatform,
                                                                                   checkCommandLetter));
            int messageID;
            string stringId;

            foreach (XmlNode msgNodeGeneratedByCheck in msgNodesGeneratedByCheck)
            {
                // Convert.ToInt32 throws if a matched node's id attribute is not numeric.
                messageID = Convert.ToInt32(msgNodeGeneratedByCheck.CreateNavigator().GetAttribute("id", string.Empty));

                if (MessageIDSatisfiesDesiredCategoryIDs(messageID, desiredMessageCategoryIDs))
                {
                    // GetMacroName throws unless the id has exactly one message entry with a
                    // non-empty m attribute, so one bad mapping aborts the whole call.
                    stringId = GetMacroName(messageID);

                    // Several ids can share one macro name. Duplicates are dropped and the
                    // first-seen order is kept, so 5001 to X, 5002 to X and 5003 to Y give X then
                    // Y.
                    if (!stringIDs.Contains(stringId))
                    {
                        stringIDs.Add(stringId);
                    }
                }
            }

            return stringIDs;
        }

        public List<string> GetNumericIDGeneratedByCheck(string moduleShortName, string esmOSPlatform, string checkCommandLetter, List<int> desiredMessageCategoryIDs)
        {                     
            List<string> numericIDs = new List<string>();

            XmlNodeList msgNodesGeneratedByCheck = _xmlSecurityContent.SelectNodes(string.Format(XPathQueryForMsgNodeOfSpecificModulePlatformAndCheck, moduleShortName, esmOSPlatform, checkCommandLetter));

            int messageID;

            foreach (XmlNode msgNodeGeneratedByCheck in msgNodesGeneratedByCheck)
            {
                messageID = Convert.ToInt32(msgNodeGeneratedByCheck.CreateNavigator().GetAttribute("id", string.Empty));

                if (MessageIDSatisfiesDesiredCategoryIDs(messageID, desiredMessageCategoryIDs))
                {
                    // Unlike the string variant, ids are not deduplicated and GetMacroName is not
                    // called, so messages without a macro entry do not throw.
                    numericIDs.Add(messageID.ToString());
                }
            }

            return numericIDs;

        }

        public string GetNumericIDFromStringID(string moduleShortName, string esmOSPlatform, string StringID)
        {
            string Title = "";
            string numericID = null;

            List<string> numericIDs = new List<string>();

            // If no message has this macro name, SelectSingleNode returns null and the next line
            // throws NullReferenceException.
            XmlNode msgNodeGeneratedByCheck = _xmlSecurityContent.SelectSingleNode(string.Format(XPathQueryToRetrieveTitleofStringID, StringID));
            Title = msgNodeGeneratedByCheck.CreateNavigator().GetAttribute("title", string.Empty);
            // The title is joined from quoted pieces, so an apostrophe in it stays part of the text.
            string titleExpression = "concat('', '" + Title.Replace("'", "', \"'\", '") + "')";
            // A title such as User's files becomes concat('', 'User', "'", 's files'). The leading
            // empty argument keeps at least the two arguments XPath concat needs when the title
            // has no apostrophe. Unlike the check query, this search has no id filter and covers
            // every check of the module and platform.
            XmlNodeList msgNodesGeneratedByCheck = _xmlSecurityContent.SelectNodes(string.Format(XPathQueryRetrieveNumericID, moduleShortName, esmOSPlatform, titleExpression));

            foreach (XmlNode msgNodeGeneratedByCheckID in msgNodesGeneratedByCheck)
            {
                numericIDs.Add(msgNodeGeneratedByCheckID.CreateNavigator().GetAttribute("id", string.Empty));
            }

            foreach (string numericIDfromList in numericIDs)
            {
                // Several ids can share a title. The first one in document order whose macro name
                // maps back to StringID wins, and null is returned if none does. GetMacroName
                // throws for a candidate id without exactly one message entry.
                string stringidfromnumericId = GetMacroName(Convert.ToInt32(numericIDfromList));

                if (stringidfromnumericId == StringID)
                {
                    numericID = numericIDfromList;
                    break;
                }
            }

            return numericID;
        }
    
        public void GetCheckTitleAndDescription(string moduleShortName, string esmOSPlatform, string commandLetter, out string checkTitle, out string checkDescription, out CIARatings ciaRatings)
        {
            XmlNodeList checkNodes = _xmlSecurityContent.SelectNodes(string.Format(XPathQueryToRetrieveCheck, moduleShortName, esmOSPlatform, commandLetter));

            checkTitle = string.Empty;
            checkDescription = string.Empty;
            // The outputs start empty, with a fresh ratings object. When no check matches, the
            // caller gets these defaults and no warning is logged.
            ciaRatings = new CIARatings();

            foreach (XmlNode checkNode in checkNodes)
            {
                // XPathNavigator.GetAttribute returns an empty string for a missing attribute, so
                // each setter receives either the raw attribute text or "".
                ciaRatings.SetConfidentiality(checkNode.CreateNavigator().GetAttribute("C", string.Empty));
                ciaRatings.SetIntegrity(checkNode.CreateNavigator().GetAttribute("I", string.Empty));
                ciaRatings.SetAvailability(checkNode.CreateNavigator().GetAttribute("A", string.Empty));
                ciaRatings.SetAuthentication(checkNode.CreateNavigator().GetAttribute("H", string.Empty));
                ciaRatings.SetAccessVector(checkNode.CreateNavigator().GetAttribute("V", string.Empty));
                ciaRatings.SetAccessComplexity(checkNode.CreateNavigator().GetAttribute("X", string.Empty));

                string titleCode = checkNode.CreateNavigator().GetAttribute("title_code", string.Empty);
                checkTitle = Alvovio.CSM.Resources.ESMSUResources.GetString(titleCode);

                // A missing localized title falls back to the node's own title attribute and logs
                // a warning.
                if (string.IsNullOrEmpty(checkTitle))
                {
                    checkTitle = checkNode.CreateNavigator().GetAttribute("title", string.Empty);
                    Logger.DisplayAndLogMessage(LogMessageLevels.Warning,"Unable to retrieve localized check title. Using default English check title from Security Content Xml as '{0}'.",checkTitle);
                }
                
                string descriptionCode= checkNode.CreateNavigator().GetAttribute("description_code", string.Empty);
                checkDescription = Alvovio.CSM.Resources.ESMSUResources.GetString(descriptionCode);

                // The description has no fallback; an empty lookup only logs a warning naming the
                // check title.
                if (string.IsNullOrEmpty(checkDescription))
                {
                    Logger.DisplayAndLogMessage(LogMessageLevels.Warning,"The remediation information for the CCS Check '{0}' may be blank as the utility could not retrieve the ESM Check Description.",checkTitle);    
                }
                // Only the first matching check node is read.
                break;
            }
        }

        public bool MessageIDSatisfiesDesiredCategoryIDs(int messageID, List<int> desiredMessageCategoryIDs)
        {
            // Returns true at the first of the message's categories found in the desired list. An
            // empty desired list, or a message with no category other than 9, gives false.
            XmlNodeList categoriesNodes = _xmlSecurityContent.SelectNodes(string.Format(XPathQueryToRetrieveCategoriesForMessageId, messageID));

            int messageCategoryId;

            foreach (XmlNode categoryNode in categoriesNodes)
            {
                messageCategoryId = Convert.ToInt32(categoryNode.CreateNavigator().GetAttribute("id", string.Empty));

                if (desiredMessageCategoryIDs.Contains(messageCategoryId))
                {
                    return true;
                }
            }

            return false;
        }

        private string GetMacroName(int messageID)
        {
            XmlNodeList messageNodes = _xmlSecurityContent.SelectNodes(string.Format(XPathQueryForMacroNameOfSpecificMessageId, messageID));

            // Both zero entries and more than one entry for the id throw.
            if (messageNodes.Count != 1)
            {
                throw new Exception(string.Format("Error retrieving message details for message id {0} from security-content.xml.", messageID));
            }

            string macroName = string.Empty;

            // The count check above means this loop runs exactly once. An empty m attribute throws
            // instead of returning "".
            foreach (XmlNode node in messageNodes)
            {
                macroName = node.CreateNavigator().GetAttribute("m", string.Empty);
                
                if (!string.IsNullOrEmpty(macroName))
                {
                    break;
                }
                else
                {
                    throw new Exception(string.Format("Macro name not found for message Id {0}.", messageID));
                }
            }             

            return macroName;
        }

    }
}

/*
 * Reads migration settings from the application configuration: on/off flags and comma-separated
 * lists from appSettings, plus template and check metadata from custom configuration sections.
 * Each flag method reads its key on every call and applies its own default when the key is absent
 * or empty, so a missing key means true for one flag and false for another. Lookups by module
 * first route the name "registry" or "patch" to that module's section collection, then scan it in
 * config order and return the first match or null. The class keeps no state of its own, so every
 * call goes back to ConfigurationManager.
 */
using System;
using System.Linq;
using System.Xml.Schema;
using System.Configuration;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    internal static class AppConfigData
    {
        /// <summary>
        /// A missing or empty setting means enabled. Any other value enables only if it equals
        /// "true" ignoring case, so "True" gives true while "yes" or "1" gives false.
        /// </summary>
        public static bool IsTemplateBasedMigrationEnabled()
		{
            bool returnValue = true;

            String esmTemplateBasedMigrationValuestr = ConfigurationManager.AppSettings.Get("esm_template_based_migration");

            if (esmTemplateBasedMigrationValuestr != null && esmTemplateBasedMigrationValuestr.Length > 0)
            {
                returnValue = esmTemplateBasedMigrationValuestr.Equals("true", StringComparison.CurrentCultureIgnoreCase);
            }

            return returnValue;		
		}

        /// <summary>
        /// Unlike the template setting, an absent key gives false here, and so does an empty one,
        /// since an empty string never equals "true".
        /// </summary>
        public static bool IsOneSectionForAllWindowsPatchesSet()
        {
            String oneSectionForAllWindowsPatchesstr = ConfigurationManager.AppSettings.Get("one_section_for_all_windows_patches");
            return oneSectionForAllWindowsPatchesstr != null && oneSectionForAllWindowsPatchesstr.Equals("true", StringComparison.CurrentCultureIgnoreCase);
        }


        /// <summary>
        /// With no list configured, every module can be migrated. Otherwise the list is split on
        /// commas without trimming, and both "ALL" and the module name must match an entry exactly,
        /// including case: "registry,patch" admits "patch", but "registry, patch" yields the entry
        /// " patch" and does not.
        /// </summary>
        public static bool IsModuleMigratable(string moduleName)
        {
            bool returnValue = true;

            string modulesToMigrateList = ConfigurationManager.AppSettings.Get("esmmodules_migration_list");

            if (modulesToMigrateList != null && modulesToMigrateList.Length > 0)
            {
                String[] modulesToMigrateArray = modulesToMigrateList.Split(new char[] { ',' });
                returnValue = (modulesToMigrateArray.Contains("ALL") || modulesToMigrateArray.Contains(moduleName));
            }
            return returnValue;
        }


        /// <summary>
        /// Uses the same default and comma splitting as the module list. The OS name is compared
        /// ignoring case, but "ALL" must still match exactly.
        /// </summary>
        public static bool IsOSMigratable(string osName)
        {
            bool returnValue = true;

            string osToMigrateList = ConfigurationManager.AppSettings.Get("os_migration_list");

            if (osToMigrateList != null && osToMigrateList.Length > 0)
            {
                String[] osToMigrateArray = osToMigrateList.Split(new char[] { ',' });
                returnValue = (osToMigrateArray.Contains("ALL") || osToMigrateArray.Contains(osName, StringComparer.CurrentCultureIgnoreCase));

                // Windows names get a second chance: if no entry matched and the name starts with
                // "WIN" in any case, an exact "ALL Windows" entry admits it. For example, the list
                // "ALL Windows,AIX" with the OS "Win2008" gives true.
                if (!returnValue && osName.StartsWith("WIN", StringComparison.CurrentCultureIgnoreCase))
                {
                    returnValue = osToMigrateArray.Contains("ALL Windows");
                }
            }

            return returnValue;
        }


        //From app.config file, match the template extension (and os in case of multiple templates with same extn)
        //to get the templateDescription element. This contains the name for the enforcement.
        public static ESMTemplateElement GetESMTemplateElement(String moduleName, string osPlatformName, string templateFileName)
        {
            ESMTemplateElement returnvalue = null;

            // Any module other than "registry" or "patch" yields a null collection here, so the
            // method returns null.
            ESMTemplateElementCollection esmTemplateElementCollection = GetESMTemplateElementCollection(moduleName);
            if (esmTemplateElementCollection != null)
            {
                foreach (ESMTemplateElement esmTemplateElement in esmTemplateElementCollection)
                {
                    if (esmTemplateElement != null)
                    {
                        // The platform must match ignoring case; an element for another platform
                        // is skipped even if its extension fits.
                        if (osPlatformName.Equals(esmTemplateElement.OSPlatform, StringComparison.CurrentCultureIgnoreCase))
                        {
                            char[] delimiterChars = { ',' };
                            // templateExtension may list several extensions separated by commas,
                            // and they are not trimmed. Each is tried as a "." suffix of the file
                            // name, ignoring case, so "abc,xyz" accepts "rules.XYZ" but not
                            // "rules.xyzz".
                            string[] supportedTemplateExtns = esmTemplateElement.TemplateExtension.Split(delimiterChars);
                            foreach (string templateExtn in supportedTemplateExtns)
                            {
                                if (templateFileName.EndsWith(("." + templateExtn), StringComparison.CurrentCultureIgnoreCase))
                                {
                                    returnvalue = esmTemplateElement;
                                    break;
                                }
                            }

                            // Leaves the outer loop on the first hit, so when two elements fit the
                            // same platform and file, the one listed first in the config wins.
                            if (returnvalue != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return returnvalue;
        }

        public static ESMTemplateElementCollection GetESMTemplateElementCollection(string esmModule)
        {
            ESMTemplateElementCollection returnvalue = null;

            // Module names are compared with plain Equals, which is case-sensitive, so "Registry"
            // returns null.
            if (esmModule.Equals("registry"))
            {
                returnvalue = GetESMRegistryTemplateElementCollection();
            }
            else if (esmModule.Equals("patch"))
            {
                returnvalue = GetESMPatchTemplateElementCollection();
            }

            return returnvalue;
        }

        private static ESMTemplateElementCollection GetESMRegistryTemplateElementCollection()
        {
            // GetSection returns null when the section is not declared, and the property read on
            // the next line would then throw, so this section must exist in the config file.
            ESMRegistryTemplateConfigSection templateElementConfigSection =
            (ESMRegistryTemplateConfigSection)ConfigurationManager.GetSection("esmodule.templateinfo/registry");

            return templateElementConfigSection.ESMRegistryTemplateElements;
        }

        private static ESMTemplateElementCollection GetESMPatchTemplateElementCollection()
        {
            // The same requirement applies to the patch template section: it must be declared in
            // the config.
            ESMPatchTemplateConfigSection templateElementConfigSection =
            (ESMPatchTemplateConfigSection)ConfigurationManager.GetSection("esmodule.templateinfo/patch");

            return templateElementConfigSection.ESMPatchTemplateElements;
        }



        //Check if the checkid element is present in the config. The check_name_format attribute
        //holds the format of the name (Name for the check in multiline string)
        public static CheckInfoElement GetCheckInfoElement(string moduleName, string checkIdentifier)
        {
            CheckInfoElement returnvalue = null;

            CheckInfoElementCollection checkInfoElementCollection = GetCheckInfoElementCollection(moduleName);
            if (checkInfoElementCollection != null)
            {
                foreach (CheckInfoElement checkInfoElement in checkInfoElementCollection)
                {
                    if (checkInfoElement != null)
                    {
                        // Check IDs are matched with case-sensitive ordinal Equals. The first
                        // element with that ID is returned, or null if none matches or the module
                        // is unknown.
                        if (checkInfoElement.CheckID.Equals(checkIdentifier))
                        {
                            returnvalue = checkInfoElement;
                            break;
                        }
                    }
                }
            }
            return returnvalue;
        }

        public static CheckInfoElementCollection GetCheckInfoElementCollection(string esmModule)
        {
            CheckInfoElementCollection returnvalue = null;

            // Routes exactly like GetESMTemplateElementCollection: only "registry" and "patch" are
            // accepted, case-sensitively, and other names give null.
            if (esmModule.Equals("registry"))
            {
                returnvalue = GetRegistryCheckInfoElementCollection();
            }
            else if (esmModule.Equals("patch"))
            {
                returnvalue = GetPatchCheckInfoElementCollection();
            }

            return returnvalue;

        }

        private static CheckInfoElementCollection GetRegistryCheckInfoElementCollection()
        {
            // The registry check-info section must be declared; if it is missing, GetSection
            // returns null and the property read throws.
            RegistryCheckInfoConfigSection esmCheckInfoElementConfigSection =
            (RegistryCheckInfoConfigSection)ConfigurationManager.GetSection("esmmodule.checkinfo/registry");

            return esmCheckInfoElementConfigSection.RegistryCheckInfoElements;

        }

        /// <summary>
        /// A registry-only lookup that skips the module routing. Unlike GetCheckInfoElement it has
        /// no null-element test, and it returns null when no ID matches.
        /// </summary>
        public static CheckInfoElement GetRegistryCheckInfoElement(string checkid)
        {
            CheckInfoElement checkInfoElement = null;
            CheckInfoElementCollection esmCheckInfoElementCollection = GetRegistryCheckInfoElementCollection();
            foreach (CheckInfoElement esmCheckInfoElement
            in esmCheckInfoElementCollection)
            {
                if (esmCheckInfoElement.CheckID.Equals(checkid))
                {
                    checkInfoElement = esmCheckInfoElement;
                    break;
                }
            }
            return checkInfoElement;
        }

        public static CheckInfoElementCollection GetPatchCheckInfoElementCollection()
        {
            PatchCheckInfoConfigSection checkInfoElementConfigSection =
            (PatchCheckInfoConfigSection)ConfigurationManager.GetSection("esmmodule.checkinfo/patch");

            return checkInfoElementConfigSection.PatchCheckInfoElements;

        }

        /// <summary>
        /// The patch counterpart of GetRegistryCheckInfoElement, with the same exact,
        /// case-sensitive ID match.
        /// </summary>
        public static CheckInfoElement GetPatchCheckInfoElement(string checkid)
        {
            CheckInfoElement checkInfoElement = null;
            CheckInfoElementCollection checkInfoElementCollection = GetPatchCheckInfoElementCollection();
            foreach (CheckInfoElement esmCheckInfoElement in checkInfoElementCollection)
            {
                if (esmCheckInfoElement.CheckID.Equals(checkid))
                {
                    checkInfoElement = esmCheckInfoElement;
                    break;
                }
            }
            return checkInfoElement;
        }

        /// <summary>
        /// Each known asset type reads its own appSettings flag. An absent or empty flag, any value
        /// other than a case-insensitive "true", and any asset type not in the switch all give
        /// false.
        /// </summary>
        public static bool IsCustomTarget(String module)
        {
            bool isCustomtarget = false;
            // The switch compares the asset type exactly against the CustomTargetTypeXmlConstant
            // names, so "db2 database" matches no case.
            switch (module)
            {
                case CustomTargetTypeXmlConstant.DB2_ASSET_TYPE:
                    //DB2: ALL the targets having new values (not set in the macro or opsec file) should migrate 
                    //as custom target to preserve the old values.
                    String iscustomDB2 = ConfigurationManager.AppSettings.Get("is_custom_DB2");
                    if (iscustomDB2 != null && iscustomDB2.Length > 0)
                    {
                        isCustomtarget = iscustomDB2.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                    break;
                case CustomTargetTypeXmlConstant.SYBASE_ASSET_TYPE:
                    //SYBASE:
                    //If the value for the keyword is not set in the m file but set in the opesec file, then also the migration service should consider this target
                     //as ‘custom’ because it has an overriding/new value set in the opsec.
                    String iscustomSybase = ConfigurationManager.AppSettings.Get("is_custom_Sybase");
                    if (iscustomSybase != null && iscustomSybase.Length > 0)
                    {
                        isCustomtarget = iscustomSybase.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                    break;
                case CustomTargetTypeXmlConstant.ESX_ASSET_TYPE:
                    //ESXi: ALL the targets having new values (not set in the macro or opsec file) should migrate 
                    //as custom target to preserve the old values.
                    String iscustomESXi = ConfigurationManager.AppSettings.Get("is_custom_ESXi");
                    if (iscustomESXi != null && iscustomESXi.Length > 0)
                    {
                        isCustomtarget = iscustomESXi.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                    break;
            }

            return isCustomtarget;
        }

        
        /// <summary>
        /// Defaults to false when include_single_asset is absent or empty; only a case-insensitive
        /// "true" turns it on.
        /// </summary>
        public static bool IncludeSingleAsset()
        {
            bool isIncludeSingleAsset = false;
    
            String includeSingleAsset = ConfigurationManager.AppSettings.Get("include_single_asset");
            if (includeSingleAsset != null && includeSingleAsset.Length > 0)
            {
                    isIncludeSingleAsset = includeSingleAsset.Equals("true", StringComparison.CurrentCultureIgnoreCase);
            }
    
            return isIncludeSingleAsset;
        }
        

   
        /// <summary>
        /// Follows the same rule as IncludeSingleAsset, applied to the include_esm_agent key.
        /// </summary>
        public static bool IncludeESMAgent()
        {
            bool isIncludeEsmAgent = false;
    
            string includeEsmAgent = ConfigurationManager.AppSettings.Get("include_esm_agent");
            if (includeEsmAgent != null && includeEsmAgent.Length > 0)
            {
                    isIncludeEsmAgent = includeEsmAgent.Equals("true", StringComparison.CurrentCultureIgnoreCase);
            }
    
            return isIncludeEsmAgent;
        }
    }
}

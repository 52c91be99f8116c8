/*
 * Maps platform names to TargetType objects read from two XML files in the working directory, one
 * map per file. Each map is built on first access through its private property and then kept for
 * the life of the process. Keys compare without regard to case. The public getters return the
 * cached instances themselves and set their Mosfilter.Entity before returning, so an object
 * obtained earlier changes whenever a later call reaches the same entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Alvovio.CCS.Business.Standards.Schema;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// <summary>
    /// This class is used to read the ESM and CCS Target Type Uids corresponding to the specific platform (OSes + Application modules)
    /// </summary>
    static class TargetTypesMapping
    {
        private static Dictionary<string, TargetType> _platformToESMTargetTypeMap;
        private static Dictionary<string, TargetType> _platformToCCSTargetTypeMap;

        private const string ESMTargetType_AllESMAgents = "AllESMAgents";

        private static void LoadCCSTargetTypesForPlatforms()
        {
            // The invariant-culture, case-insensitive comparer makes "windows" and "Windows" the
            // same key.
            _platformToCCSTargetTypeMap = new Dictionary<string, TargetType>(StringComparer.InvariantCultureIgnoreCase);

            // The path is built from the working directory, not from the executable's location.
            string mappingFile = Path.Combine(Directory.GetCurrentDirectory(), "CCSTargetTypesMapping.xml");
            
            XmlTextReader reader = new XmlTextReader(mappingFile);
            reader.XmlResolver = null;

            while (reader.Read())
            {
                // Every element below the root that has attributes is treated as a mapping entry,
                // so every such element needs a Target attribute or loading throws. The XML
                // declaration and the root element sit at depth 0.
                if (reader.Depth > 0 && reader.HasAttributes)
                {
                    string target = reader.GetAttribute("Target");
                    string targetTypeUID = reader.GetAttribute("TargetTypeUID");

                    if (string.IsNullOrEmpty(target))
                    {
                        throw new Exception("CCSTargetTypesMapping.xml has some invalid entries.");
                    }

                    // An entry with a Target but no TargetTypeUID is skipped. A UID that is not a
                    // GUID makes the Guid constructor throw FormatException, and a repeated Target
                    // replaces the earlier entry.
                    if (!string.IsNullOrEmpty(targetTypeUID))
                    {
                        TargetType targetType = new TargetType();
                        targetType.UID = new Guid(targetTypeUID);
                        targetType.Name = target;

                        _platformToCCSTargetTypeMap[target] = targetType;
                    }
                }
            }
            reader.Close();
        }

        private static void LoadESMTargetTypesForPlatforms()
        {
            _platformToESMTargetTypeMap = new Dictionary<string, TargetType>(StringComparer.InvariantCultureIgnoreCase);

            string mappingFile = Path.Combine(Directory.GetCurrentDirectory(), "ESMTargetTypesMapping.xml");
           
            XmlTextReader reader = new XmlTextReader(mappingFile);
            reader.XmlResolver = null;

            while (reader.Read())
            {
                if (reader.Depth > 0 && reader.HasAttributes)
                {
                    string esmOSPlatform = reader.GetAttribute("ESMOSPlatform");
                    string targetTypeUID = reader.GetAttribute("TargetTypeUID");

                    // Every attribute-bearing element needs ESMOSPlatform. Otherwise the skip and
                    // replace rules match the other file.
                    if (string.IsNullOrEmpty(esmOSPlatform))
                    {
                        throw new Exception("ESMTargetTypesMapping.xml has some invalid entries.");
                    }

                    if (!string.IsNullOrEmpty(targetTypeUID))
                    {
                        TargetType esmTargetType = new TargetType();
                        esmTargetType.UID = new Guid(targetTypeUID);
                        esmTargetType.Name = esmOSPlatform;

                        _platformToESMTargetTypeMap[esmOSPlatform] = esmTargetType;
                    }
                }
            }
            reader.Close();
        }

        private static Dictionary<string, TargetType> PlatformToCCSTargetTypeMap
        {
            get
            {
                // The first read loads the file; every later read reuses the same dictionary.
                if (_platformToCCSTargetTypeMap == null) LoadCCSTargetTypesForPlatforms();
                return _platformToCCSTargetTypeMap;
            }
        }

        private static Dictionary<string, TargetType> PlatformToESMTargetTypeMap
        {
            get
            {
                if (_platformToESMTargetTypeMap == null) LoadESMTargetTypesForPlatforms();
                return _platformToESMTargetTypeMap;
            }
        }

        public static TargetType GetCCSTargetTypeForPlatforms(string platform)
        {
            TargetType targetType;

            // An unknown platform leaves targetType null, and null is returned. A null platform
            // makes TryGetValue throw ArgumentNullException.
            PlatformToCCSTargetTypeMap.TryGetValue(platform, out targetType);

            if (targetType != null )
            {
                // Clears the entity filter on the cached object itself, not on a copy.
                targetType.Mosfilter.Entity = "";
            }
            return targetType;
        }

        public static TargetType GetESMTargetTypeForPlatforms(string platform)
        {
            TargetType targetType;

            PlatformToESMTargetTypeMap.TryGetValue(platform, out targetType);

            if (targetType != null)
            {
                targetType.Mosfilter.Entity = "";
            }
            return targetType;
        }

        public static TargetType GetCCSTargetTypeCommonForAllESMPlatforms()
        {
            TargetType targetType;

            // Reads the CCS map, keyed by the literal AllESMAgents, and throws if that entry is
            // missing.
            PlatformToCCSTargetTypeMap.TryGetValue(ESMTargetType_AllESMAgents, out targetType);

            if (targetType == null)
            {
                throw new Exception("Target Type mapping for 'AllESMAgents' is missing. Seems 'ESMTargetTypesMapping.xml' has been tampered or is corrupted. If the problem persists, kindly contact Technical Support Team.");
            }

            // The entity is set on the shared instance. A later GetCCSTargetTypeForPlatforms call
            // with the same key resets it to "" on that same object.
            targetType.Mosfilter.Entity = "ESM.Agent";

            return targetType;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    class ESMCheckExComparer : IEqualityComparer<ESMPolicyCheckEx>
    {
        public bool Equals(ESMPolicyCheckEx policyX,
                           ESMPolicyCheckEx policyY)
        {
            // Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(policyX, policyY)) return true;

            // Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(policyX, null) || Object.ReferenceEquals(policyY, null))
            { return false; }

            bool result = false;

            // A title match also merges policyY's messages into policyX, so this comparison
            // changes policyX and is called for that effect as well as for the result.
            if (String.Equals(policyX.CheckTitle, policyY.CheckTitle, StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (ESMMessageRecord record in policyY.EsmMessageRecords)
                {
                    // A new comparer is built for each record; messages with a matching
                    // MessageIDField are skipped, so policyX keeps its own copy and gains no
                    // duplicate IDs.
                    if (!policyX.EsmMessageRecords.Contains(record, new ESMMessageRecordIDComparer()))
                    {
                        policyX.EsmMessageRecords.Add(record);
                    }
                }
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The hash comes from CheckTitle alone, ignoring case as Equals does; a null title hashes
        /// to 0.
        /// </summary>
        public int GetHashCode(ESMPolicyCheckEx policy)
        {
            // Check whether the object is null.
            if (Object.ReferenceEquals(policy, null)) return 0;

            // Get hash code for the CheckTitle field if it is not null.
            int policyName = policy.CheckTitle == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(policy.CheckTitle);

            // Return the hash code of the check title.
            return policyName;

        }

    }
}

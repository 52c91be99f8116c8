using System;
using System.Collections.Generic;
using System.Linq;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    class ESMCheckExComparer : IEqualityComparer<ESMPolicyCheckEx>
    {
        public bool Equals(ESMPolicyCheckEx checkX,
                           ESMPolicyCheckEx checkY)
        {
            // Check whether the compared objects reference the same data.
            if (Object.ReferenceEquals(checkX, checkY)) return true;

            // Check whether any of the compared objects is null.
            if (Object.ReferenceEquals(checkX, null) || Object.ReferenceEquals(checkY, null))
            { return false; }

            bool result = false;

            // A title match also merges checkY's messages into checkX, so this comparison
            // changes checkX and is called for that effect as well as for the result.
            if (String.Equals(checkX.CheckTitle, checkY.CheckTitle, StringComparison.InvariantCultureIgnoreCase))
            {
                foreach (ESMMessageRecord record in checkY.EsmMessageRecords)
                {
                    // A new comparer is built for each record; messages with a matching
                    // MessageIDField are skipped, so checkX keeps its own copy and gains no
                    // duplicate IDs.
                    if (!checkX.EsmMessageRecords.Contains(record, new ESMMessageRecordIDComparer()))
                    {
                        checkX.EsmMessageRecords.Add(record);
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
        public int GetHashCode(ESMPolicyCheckEx check)
        {
            // Check whether the object is null.
            if (Object.ReferenceEquals(check, null)) return 0;

            // Get hash code for the CheckTitle field if it is not null.
            int hashCheckTitle = check.CheckTitle == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(check.CheckTitle);

            // Return the hash code of the check title.
            return hashCheckTitle;

        }

    }
}

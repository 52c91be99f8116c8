using System;
using System.Collections.Generic;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    /// This class will compare the object member field(MessageIDField) and defines the equality of ESMMessage objects.
    internal class ESMMessageRecordIDComparer : IEqualityComparer<ESMMessageRecord>
    {
        public bool Equals(ESMMessageRecord record1,
                           ESMMessageRecord record2)
        {
            // Only the message identifier decides equality, so two records with the same ID count
            // as the same message.
            return (record1.MessageIDField.Value == record2.MessageIDField.Value);
        }

        public int GetHashCode(ESMMessageRecord record)
        {
            if (Object.ReferenceEquals(record, null)) return 0;

            // The hash is the identifier's hash, or 0 when it is null, so equal records land
            // together.
            int hashMessageID = record.MessageIDField == null ? 0 : record.MessageIDField.Value.GetHashCode();
          
            return hashMessageID;
        }
    }
}

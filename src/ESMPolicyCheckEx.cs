/*
 * Wraps an ESMPolicyCheck together with its display title, description, OS platform, CIA ratings
 * and message records. The title, description and ratings are filled on demand from a
 * SecurityContentReader. PolicyCheck and OSPlatform must be set before GetCheckTitleAndDescription
 * is called, because the lookup passes the check's command letter and the platform.
 */
using System.Collections.Generic;
using Alvovio.CCS.Business.Standards;
using Alvovio.CCS.Business.Standards.Schema;

namespace Alvovio.CSM.ESM.ESMPolicyToCCSStandard
{
    internal class ESMPolicyCheckEx
    {
        ESMPolicyCheck _esmPolicyCheck;
        CIARatings _ciaRatings;
        string _checkTitle;
        string _checkDescription;
        string _osPlatform;
        List<ESMMessageRecord> _esmMessageRecords;
 
        public ESMPolicyCheck PolicyCheck
        {
            get
            {
                return _esmPolicyCheck;
            }

            set
            {
                _esmPolicyCheck = value;
            }
        }

        public string CheckTitle
        {
            get
            {
                return _checkTitle;
            }

            set
            {
                _checkTitle = value;
            }
        }

        public string OSPlatform
        {
            get
            {
                return _osPlatform;
            }

            set
            {
                _osPlatform = value;
            }
        }

        public CIARatings CiaRatings
        {
            get
            {
                return _ciaRatings;
            }

            set
            {
                _ciaRatings = value;
            }
        }

        public string CheckDescription
        {
            get
            {
                return _checkDescription;
            }

            set
            {
                _checkDescription = value;
            }
        }

        public List<ESMMessageRecord> EsmMessageRecords
        {
            get
            {
                return _esmMessageRecords;
            }
            set
            {
                _esmMessageRecords = value;
            }
        }

        public void GetCheckTitleAndDescription(string moduleName, ref SecurityContentReader securityContentReader)
        {
            // The reader is asked only while the title or the description is still null, so values
            // already set through both properties are kept. When the reader does run, its out
            // arguments overwrite all three fields, including any ratings set earlier.
            if (_checkTitle == null || _checkDescription == null)
            {
                securityContentReader.GetCheckTitleAndDescription(moduleName, _osPlatform, _esmPolicyCheck.CommandLetter, out _checkTitle, out _checkDescription, out _ciaRatings);
            }
        }
    }
}

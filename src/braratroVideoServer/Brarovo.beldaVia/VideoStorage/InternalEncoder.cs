/*
 * Fallback chosen by EncoderFactory for unrecognized settings. DoEncode returns null, so Encode
 * logs an empty-result error and returns null.
 */
using System.Collections.Generic;
using log4net;

namespace Brarovo.beldaVia.VideoStorage {
    class InternalEncoder : EncoderHelper
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InternalEncoder));

        protected override List<EncodedFile> DoEncode(EncoderValues values, List<StorageFileInfo> src, string tmpPath)
        {
            return null;
        }
    }
}

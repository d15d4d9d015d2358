/*
 * Exception whose message puts the path that could not be created in front of the inner
 * exception's message.
 */
using System;

namespace Brarovo.beldaVia.VideoStorage {
    public class FailedToCreateSaveDirectoryException : Exception
    {
        public FailedToCreateSaveDirectoryException(string path, Exception innerException)
            : base(path + ": " + innerException.Message, innerException)
        {
        }
    }
}

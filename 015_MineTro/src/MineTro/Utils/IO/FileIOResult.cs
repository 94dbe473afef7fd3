/*
 * Carries the outcome of a file read or write: a success or failure flag, the path involved, and
 * optionally the exception behind a failure. Only Exception can change after construction.
 */
using System;

namespace MineTro.Utils.IO
{
    public class FileIOResult
    {
        public enum IOResult
        {
            Success,
            Failed
        }

        public FileIOResult (IOResult result, string filePath)
        {
            _resultProperty = result;
            _filePathProperty = filePath;
        }

        /// <summary>
        /// Use this form when a caught exception should travel with the result; the two-argument
        /// form leaves Exception null.
        /// </summary>
        public FileIOResult (IOResult result, string filePath, Exception exc)
            : this(result, filePath)
        {
            _excProperty = exc;
        }

        IOResult _resultProperty;
        public IOResult Result {
            get {
                return _resultProperty;
            }
        }

        string _filePathProperty;
        public string FilePath {
            get {
                return _filePathProperty;
            }
        }

        Exception _excProperty;
        public Exception Exception {
            get {
                return _excProperty;
            }
            set {
                _excProperty = value;
            }
        }
    }
}

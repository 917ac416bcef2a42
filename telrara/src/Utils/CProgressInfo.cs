/*
 * Holds one progress report as four plain values (title, message, percentage and timeout), each
 * readable and writable through the IProgressInfo properties with no range checks.
 */
using System;

namespace telrara.Utils
{
    public class CProgressInfo : IProgressInfo
    {
        int _procent = 0;
        int _timeout = 0;
        string _title = String.Empty;
        string _message = String.Empty;

        /// <summary>
        /// Leaves both strings empty and both numbers zero, so the properties can be filled in one
        /// at a time.
        /// </summary>
        public CProgressInfo() { }
        public CProgressInfo(string title, string message, int procent, int timeout)
        {
            _title = title;
            _message = message;
            _procent = procent;
            _timeout = timeout;
        }

        public string Title { get { return _title; } set { _title = value; } }

        public string Message { get { return _message; } set { _message = value; } }

        public int Procent { get { return _procent; } set { _procent = value; } }

        public int Timeout { get { return _timeout; } set { _timeout = value; } }
    }
}

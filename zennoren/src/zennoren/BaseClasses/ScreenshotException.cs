/*
 * Wraps an exception raised while creating a screenshot, with a localized header line followed by
 * extra detail.
 */
using System;

namespace zennoren.BaseClasses
{
    public class ScreenshotException : Exception
    {
        /// <summary>
        /// The message is the localized error text, a newline and additionalMessage. The original
        /// exception is kept as the inner exception.
        /// </summary>
        public ScreenshotException(Exception innerException, string additionalMessage)
            : base(Properties.Resources.ErrorCreatingScreenshot + Environment.NewLine + additionalMessage, innerException) { }
    }
}

using System;
using System.IO;

namespace zennoren.Executors
{
    /// <summary>
    /// Shows an executor's message box or dialog, written as a lambda so that the executor's own
    /// method needs no WPF to compile and runs where WPF is absent (the tests under Mono). There
    /// nothing is shown and the given answer stands for the user's.
    /// </summary>
    internal static class CDialogRunner
    {
        public static bool ask(Func<bool> dialog, bool answerWithoutWpf)
        {
            try
            {
                return dialog();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException f && (f.FileName ?? string.Empty).StartsWith("Presentation"))
            {
                return answerWithoutWpf;
            }
        }

        public static void show(Action dialog)
        {
            ask(() => { dialog(); return true; }, true);
        }
    }
}

using System;

namespace eBalanceKitMessageBox2.Controls
{
    /// <summary>
    /// The message dialog. No UI framework runs here, so it shows its text on standard error.
    /// </summary>
    public class DlgMessageBoxExt
    {
        private static DlgMessageBoxExt _instance;

        public static DlgMessageBoxExt GetInstance()
        {
            return _instance ?? (_instance = new DlgMessageBoxExt());
        }

        public void Show(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}

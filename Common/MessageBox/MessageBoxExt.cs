namespace eBalanceKitMessageBox2.MessageBox
{
    /// <summary>
    /// Holds the message box that the libraries show their messages with.
    /// </summary>
    public static class MessageBoxExt
    {
        public static eBalanceKitMessageBox2.Controls.DlgMessageBoxExt OwnMessageBox { get; set; }
    }
}

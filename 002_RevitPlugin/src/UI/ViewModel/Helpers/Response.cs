namespace RevitPlugin.UI.ViewModel.Helpers
{
    /// <summary>
    /// Result holds the payload on Success. On Error it is null, or the message text for
    /// DeleteBookmark.
    /// </summary>
    internal class Response
    {
        public ResponseStatus Status { get; set; }
        public object Result { get; set; }
    }
}

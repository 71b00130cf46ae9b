namespace WixInstallBA
{
    /// <summary>
    /// The resolver service's JSON answer for one payload: {"PayloadPath": "download URL"}.
    /// </summary>
    public class PayloadResponse
    {
        public string PayloadPath { get; set; }
    }
}

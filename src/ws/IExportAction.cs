namespace jp.co.belnoria.ws
{
    // an action that writes a file; the server sends it on /{m}/download
    public interface IExportAction
    {
        string FileName { get; }
    }
}

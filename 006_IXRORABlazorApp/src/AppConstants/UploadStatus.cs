namespace AppConstants;

/// <summary>
/// How a finished report left the app; FinishReportModal shows its name's text and icon.
/// </summary>
public enum UploadStatus
{
    ONLINE_UPLOAD_SUCCESS,
    ONLINE_UPLOAD_SKIPPED,
    ONLINE_UPLOAD_FAILED
}

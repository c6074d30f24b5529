/*
 * Holds the outcome of a deletion: a success flag, a message and a file name.
 */
namespace SAT_IP_Transcoder.http
{
    public class DeleteRecordingResult
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public string FileName { get; set; } = string.Empty;
    }
}

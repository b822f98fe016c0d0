/*
 * Generic API result. A new instance sets ResponseType to "Error" and leaves _id and Other empty,
 * so any path that never sets ResponseType reports an error.
 */
namespace IXVATO.API.Models
{
    public class ResponseModel
    {
        public ResponseModel()
        {
            ResponseType = "Error";
            _id = "";
            Other = "";
        }
        public string? ResponseType { get; set; }
        public string? Message { get; set; }
        public string? _id { get; set; }
        public int StatusCode { get; set; }
        public string? Other { get; set; }
        public string? ResponseUrl { get; set; }
        public int UnReadMessageCount { get; set; }
    }

}

/*
 * Wraps a single optional message string as a response body.
 */
namespace IXVATO.API.Models
{
    public class StringResponseModel
    {
        public string? responseMessage { get; set; }
    }
}

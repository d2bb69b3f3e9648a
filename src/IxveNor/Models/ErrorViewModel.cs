/*
 * Holds one request identifier for an error page; it is null unless set.
 */
namespace IxveNor.Models
{
    public class ErrorViewModel
    {
        public string RequestId { get; set; }
    }
}

/*
 * Shape of a failure body that RestServiceResponse reads to build its error text.
 */
namespace TelbeTra.WebService
{
    public class ErrorMessage
    {
        public string Message { get; set; }
        public int ErrorCode { get; set; }
        public string FieldName { get; set; }
    }
}

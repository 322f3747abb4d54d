/*
 * Reports whether an operation succeeded, with error text for when it did not.
 */
namespace SharedRazorComponents.Data
{
    public class ResultData
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}

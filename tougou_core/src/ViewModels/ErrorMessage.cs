/*
 * Holds one error's text, from a server reply or a network failure.
 */
namespace tougou_core.ViewModels
{
    public class ErrorMessage
    {
        public string Message { get; set; }
    }
}

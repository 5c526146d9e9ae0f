/*
 * Carries one validation error: the property it concerns and its message text.
 */
namespace Belvovan.Core.Logic
{
    public class ValidationMessage
    {
        public string PropertyName { get; set; }
        public string ErrorMessage { get; set; }
    }
}

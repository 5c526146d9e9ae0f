using System.Collections.Generic;

namespace Belvovan.Core.Logic
{
    /// <summary>
    /// A job model that checks its own rules. Validate returns the error messages, or an empty list
    /// when the model is valid; GetErrorMessages and IsValid add the data-annotation checks to it.
    /// </summary>
    public interface IValidatedModel
    {
        List<string> Validate();
    }
}

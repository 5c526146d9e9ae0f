/*
 * Numeric error codes for the REST API. The model-state code sits well apart from the two low
 * codes.
 */
namespace Brabefen.Cloud.Core.Server.Interfaces.RESTApi
{
    public class ApiErrors
    {
        public const int GENERAL_EXCEPTION = 1;
        public const int ENTITY_NOT_FOUND = 2;
        public const int MODEL_STATE_INVALID = 20000;
    }
}

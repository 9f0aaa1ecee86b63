/*
 * Response status codes, where every value except ErrorNormal uses the number of an HTTP status
 * code.
 */
namespace AuraPlugin.Types.Enums
{
    public enum WebSocketResponseStatusCode
    {
        ErrorNormal = 0,
        OK = 200, //Success
        Accepted = 202,
        BadRequest = 400,
        Forbidden = 403,
        NotFound = 404,
        NotAllowed = 405,
        Conflict = 409,
        InternalServerError = 500
    }
}

/*
 * Kinds of secret a login credential may carry, including none.
 */
namespace AuraPlugin.Types.Enums
{
    public enum LoginCredentialSecretKeyType
    {
        None,
        HA1,
        Password
    }
}

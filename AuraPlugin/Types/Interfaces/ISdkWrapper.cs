/*
 * Joins seven SDK interfaces into one type that declares no members of its own.
 */
namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkWrapper : ISdkBaseOperations, ISdkLoginFeature, ISdkVoicemailFeature, ISdkMediaFeature, ISdkCallFeature, ISdkCallServices, ISdkContactService
    {
    }
}

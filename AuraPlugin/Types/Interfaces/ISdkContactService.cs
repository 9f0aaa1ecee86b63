/*
 * Contact list access, served by the shared wrapper singleton.
 */
using AuraPlugin.Types.Cls.sdk_classes;
using System.Collections.Generic;

namespace AuraPlugin.Types.Interfaces
{
    public interface ISdkContactService
    {
        List<AppContact> GetContacts(); 
    }
}

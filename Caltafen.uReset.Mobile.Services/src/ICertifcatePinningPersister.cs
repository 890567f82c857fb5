/*
 * Declares saving, loading and deleting one stored list of strings.
 */
using System.Collections.Generic;

namespace Caltafen.uReset.Mobile.Services
{
    public interface ICertifcatePinningPersister
    {
        void Save(List<string> settings);

        List<string> Load();

        void Delete();
    }
}

using Newtonsoft.Json.Linq;

namespace Serialization
{
    // A scene component whose state goes into save files.
    public interface ISavable
    {
        JToken CaptureAsJToken();
        void RestoreFromJToken(JToken state);
        void ResetState();
    }
}

// Stand-in for Unity's UnityEngine.Audio AudioMixer: an asset the project binds; nothing is played.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}

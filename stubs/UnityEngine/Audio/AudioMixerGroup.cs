// Plain stand-in for the Unity engine: AudioMixerGroup, a named output for AudioSources.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup() { }
        public AudioMixerGroup(string name) { this.name = name; }
    }
}

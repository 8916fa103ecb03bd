// Stand-in for Unity: UnityEngine.Animator. No animation controllers exist here, so an animator has no
// states: it plays nothing, its parameters go nowhere and no clip raises events.
namespace UnityEngine
{
    public sealed class Animator : Behaviour
    {
        public static int StringToHash(string name)
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return false;
        }

        public void Play(int stateNameHash)
        {
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetFloat(string name, float value)
        {
        }
    }
}

// Part of the engine stand-in: animation components. No clips exist, so playing changes nothing; the speed
// is kept.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        public void Play(string stateName, int layer, float normalizedTime)
        {
        }
    }

    public class Animation : Behaviour
    {
        public bool Play(string animation)
        {
            return false;
        }
    }
}

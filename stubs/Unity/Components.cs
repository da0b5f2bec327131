// Stand-in for the Unity components and values that the project sets but that draw, play or
// animate in the engine (particles, trails, audio, animators): plain fields, no rendering.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float startSpeed = 5f;
        public float startSize = 1f;
        public float gravityModifier;
        public int maxParticles = 1000;
    }

    public class ParticleEmitter : Component
    {
        public float minSize = 0.1f;
        public float maxSize = 0.1f;
        public Vector3 worldVelocity;
        public Vector3 localVelocity;
        public Vector3 rndVelocity;
        public float angularVelocity;
        public float rndAngularVelocity;
    }

    public class ParticleAnimator : Component
    {
        public Vector3 force;
        public Vector3 rndForce;
    }

    public class TrailRenderer : Component
    {
        public float startWidth = 1f;
        public float endWidth = 1f;
    }

    public class AudioListener : Behaviour
    {
    }

    public class AudioSource : Behaviour
    {
        private bool m_playing;

        public bool isPlaying
        {
            get { return m_playing; }
        }

        /// <summary>
        /// isPlaying stays true until Stop; in Unity it turns false once a clip that does not loop
        /// has played to its end.
        /// </summary>
        public void Play()
        {
            m_playing = true;
        }

        public void Stop()
        {
            m_playing = false;
        }
    }

    public class Animator : Behaviour
    {
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class ScriptableObject : Object
    {
    }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}

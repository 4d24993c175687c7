// Stand-in for UnityEngine.ParticleSystem (Unity engine, particles).
// No particles are emitted or simulated. The system keeps its main module's start speed and start
// lifetime (two-constant curves) and whether Play or Stop was called last. MainModule is a handle, as
// in Unity: setting a value through a copy of it changes the system.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        [SerializeField] private MinMaxCurve m_StartSpeed = new MinMaxCurve(5f, 5f);
        [SerializeField] private MinMaxCurve m_StartLifetime = new MinMaxCurve(5f, 5f);

        private bool m_Playing;

        public MainModule main => new MainModule(this);

        public void Play() => m_Playing = true;

        public void Stop() => m_Playing = false;

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve startSpeed
            {
                get => m_System.m_StartSpeed;
                set => m_System.m_StartSpeed = value;
            }

            public MinMaxCurve startLifetime
            {
                get => m_System.m_StartLifetime;
                set => m_System.m_StartLifetime = value;
            }
        }

        /// <summary>A value picked between two constants.</summary>
        public struct MinMaxCurve
        {
            [SerializeField] private float m_ConstantMin;
            [SerializeField] private float m_ConstantMax;

            public MinMaxCurve(float min, float max)
            {
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public float constantMin
            {
                get => m_ConstantMin;
                set => m_ConstantMin = value;
            }

            public float constantMax
            {
                get => m_ConstantMax;
                set => m_ConstantMax = value;
            }
        }
    }
}

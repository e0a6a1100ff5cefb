/*
 * Holds a named particle system with a start time and an audio string.
 */
using UnityEngine;

class DelayParticle
{
    public string name;
    public ParticleSystem par;
    public float startTime;
    public string audio;
}

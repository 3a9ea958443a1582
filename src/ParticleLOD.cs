/*
 * Removes particle systems according to the quality settings' maximum LOD level. Each Group lists
 * the emitters to drop at one level. Awake picks the group at index
 * QualitySettings.maximumLODLevel and destroys its emitters, doing nothing when that index is past
 * the array. CascadeGroups rewrites the groups so that each index also holds every emitter listed
 * at higher indices.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleLOD : MonoBehaviour
{
    [System.Serializable]
    public class Group
    {
        [HideInInspector]
        public string name = "name";
        public ParticleSystem[] disabledEmitters;
    }

    public Group[] m_lodGroups = new Group[7];

    void Awake()
    {
        if (QualitySettings.maximumLODLevel >= m_lodGroups.Length)
        {
	        return;
        }

        Group lodGroup = m_lodGroups[QualitySettings.maximumLODLevel];

        foreach (ParticleSystem emitter in lodGroup.disabledEmitters)
        {
            // Emission is turned off first because Destroy takes effect only at the end of the
            // frame.
            emitter.playOnAwake = false;
            emitter.enableEmission = false;

	        Destroy(emitter);
        }
    }



    public void CascadeGroups()
    {
        HashSet<ParticleSystem> unionLowers = new HashSet<ParticleSystem>();

        // Copy (by Union) lower quality LOD sets into higher quality LOD sets.
        //   This is so there is a cascade of removal for LOD, matching what the
        //   quality settings are already doing. Lower quality will have the union of
        //   lower quality emitter sets.
        for (int i = m_lodGroups.Length - 1; i >= 0; i--)
        {
	        unionLowers.UnionWith(m_lodGroups[i].disabledEmitters);
	        m_lodGroups[i].disabledEmitters = new ParticleSystem[unionLowers.Count];
	        unionLowers.CopyTo(m_lodGroups[i].disabledEmitters);
        }
    }

    // called by animation event
    void Stop()
    {
        particleSystem.Stop();
    }

    // called by animation event
    void Play()
    {
        particleSystem.Play();
    }
}

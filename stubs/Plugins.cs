// Stand-ins for the outside plug-ins that the scripts call: the tween library's namespace
// (DG.Tweening, unused), the phone's share sheet (NativeShare), the sprite exploder (Explodable)
// and the UI particle effect (UIParticleSystem).
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    static class Unused { }
}

public static class NativeShare
{
    public static void Share(string text, string filePath) { Debug.Log("Share sheet: \"" + text + "\" with " + filePath); }
}

/// <summary>Breaks the block into fragment objects with a Rigidbody2D each.</summary>
public class Explodable : MonoBehaviour
{
    public List<GameObject> fragments = new List<GameObject>();

    public void explode()
    {
        for (int i = 0; i < 4; i++)
        {
            var fragment = new GameObject("Fragment", typeof(Rigidbody2D));
            fragment.transform.position = transform.position + new Vector3((i % 2 - 0.5f) / 4, (i / 2 - 0.5f) / 4);
            fragments.Add(fragment);
        }
    }

    public void deleteFragments()
    {
        foreach (var fragment in fragments)
            Destroy(fragment);
        fragments.Clear();
    }
}

/// <summary>Counts the plays of the effect.</summary>
public class UIParticleSystem : MonoBehaviour
{
    public int Plays;
    public void Play() { Plays++; }
}

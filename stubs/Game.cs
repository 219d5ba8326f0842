// Stand-in for the game's own types that the add-on uses, in the global namespace as in the game. Plain:
// no game rules. Each method that is patched (by the add-on or by the Jotunn stand-in) is NoInlining.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance { get; private set; }
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab && prefab.name == name);
}

public class Piece : MonoBehaviour
{
    public string m_name = "", m_description = "";
    public int m_comfort;
}

public class Fireplace : MonoBehaviour
{
    public EffectList m_fuelAddedEffects = new EffectList();
}

public class EffectList
{
    public EffectData[] m_effectPrefabs = new EffectData[0];

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class Humanoid : MonoBehaviour { }

public class Bed : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool hold, bool alt) => true;
}

/// <summary>Makes a puff of m_smokePrefab every m_interval seconds.</summary>
public class SmokeSpawner : MonoBehaviour
{
    public GameObject m_smokePrefab;
    public float m_interval = 0.5f;
    private float m_time;

    private void Update()
    {
        m_time += Time.deltaTime;
        if (m_time < m_interval) return;
        m_time = 0f;
        Spawn();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Spawn() => Instantiate(m_smokePrefab).transform.position = transform.position;
}

/// <summary>A puff that fades over m_ttl seconds.</summary>
public class Smoke : MonoBehaviour
{
    public float m_ttl = 10f, m_alpha = 1f;
    private float m_time;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnEnable() { }

    private void Update() => CustomUpdate(Time.deltaTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomUpdate(float deltaTime)
    {
        m_time += deltaTime;
        m_alpha = GetAlpha();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetAlpha() => 1f - System.Math.Min(m_time / m_ttl, 1f);
}

/*
 * Stand-in for the game's own classes that the mod uses (Valheim's main assembly): the network
 * object with world time, the day cycle, water volumes, instanced vegetation, characters, biomes
 * and ground heights. The host builds the world; nothing is rendered or simulated beyond that.
 * The methods that the mod patches have bodies and are kept from inlining, so Harmony can hook them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Holds the world time, which each Update frame moves on by m_frameSeconds.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public double m_netTime;
    public float m_frameSeconds = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() => m_netTime += m_frameSeconds;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDestroy() => instance = null;
}

/// <summary>Reads the day and its fraction from ZNet's world time.</summary>
public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public double m_dayLengthSec = 1800;

    public EnvMan() => instance = this;

    public int GetDay() => (int)(ZNet.instance.m_netTime / m_dayLengthSec);

    public float GetDayFraction() => (float)(ZNet.instance.m_netTime % m_dayLengthSec / m_dayLengthSec);
}

public class WaterVolume : MonoBehaviour
{
    public static readonly List<WaterVolume> Instances = new();
    public Renderer m_waterSurface = new();

    public WaterVolume() => Instances.Add(this);
}

/// <summary>Draws many copies of one mesh, one matrix each; Instances lists the enabled renderers.</summary>
public class InstanceRenderer : MonoBehaviour
{
    public static readonly List<InstanceRenderer> Instances = new();
    public Material m_material;
    private Matrix4x4[] m_instances;
    private int m_instanceCount;

    public void SetInstances(Matrix4x4[] instances)
    {
        m_instances = instances;
        m_instanceCount = instances.Length;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnable() => Instances.Add(this);
}

public class Character : MonoBehaviour
{
    public CapsuleCollider m_collider = new();
    /// <summary>The share of its speed that the game's own liquid slowdown leaves a character.</summary>
    public float m_liquidSpeedFactor = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyLiquidResistance(ref float speed) => speed *= m_liquidSpeedFactor;
}

public class Heightmap
{
    public enum Biome { Meadows, Swamp }
}

/// <summary>The host hands in the map of biomes.</summary>
public class WorldGenerator
{
    public static WorldGenerator instance;
    private readonly Func<Vector3, Heightmap.Biome> _biome;

    public WorldGenerator(Func<Vector3, Heightmap.Biome> biome)
    {
        _biome = biome;
        instance = this;
    }

    public Heightmap.Biome GetBiome(Vector3 point) => _biome(point);
}

/// <summary>The host hands in the terrain's height.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly Func<Vector3, float> _groundHeight;

    public ZoneSystem(Func<Vector3, float> groundHeight)
    {
        _groundHeight = groundHeight;
        instance = this;
    }

    public float GetGroundHeight(Vector3 point) => _groundHeight(point);
}

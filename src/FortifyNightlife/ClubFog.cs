/*
 * The club's fog machines. BuildMachines puts two machines at the back corners of the dance
 * floor, each with a cloud in front of it. Update ramps one density towards full while the fog is
 * wanted (music plus a player near) and back to nothing otherwise, over about four seconds; the
 * clouds show only while there is fog, and grow with the density.
 */
using System.Collections.Generic;
using FybCommon;
using UnityEngine;

namespace FortifyNightlife;

static class ClubFog
{
    static readonly Vector3[] Spots = { new(-5f, 0f, -5.5f), new(5f, 0f, -5.5f) };
    static readonly List<Transform> Clouds = new();
    static float _density;

    public static void BuildMachines(Transform club)
    {
        Clear();
        var body = FortifyApi.Mat("club_fog_machine", new Color(0.1f, 0.1f, 0.12f), 0.6f, 0.5f);
        var fog = FortifyApi.Mat("club_fog", new Color(0.85f, 0.85f, 0.95f, 0.25f), 0f, 0.1f);
        foreach (var s in Spots)
        {
            FortifyApi.Part(club, PrimitiveType.Cube, s + new Vector3(0f, 0.2f, 0f), new Vector3(0.6f, 0.4f, 0.4f), body, null, false, "FogMachine");
            var cloud = FortifyApi.Part(club, PrimitiveType.Sphere, s + new Vector3(0f, 0.8f, 1.2f), Vector3.one, fog, null, false, "Fog");
            cloud.SetActive(false);
            Clouds.Add(cloud.transform);
        }
    }

    public static void Clear()
    {
        Clouds.Clear();
        _density = 0f;
    }

    public static void Update(bool on, bool near)
    {
        _density = Mathf.MoveTowards(_density, on && near ? 1f : 0f, Time.deltaTime / 4f);
        foreach (var c in Clouds)
        {
            if (c == null) continue;
            c.gameObject.SetActive(_density > 0f);
            c.localScale = Vector3.one * (0.5f + 5f * _density);
        }
    }
}

/*
 * Two fog machines in front of the speakers either side of the DJ riser, each with a cloud that
 * rolls over the dance floor. Update ramps one density towards 1 while the fog is on and a player
 * is near and back to 0 otherwise; the clouds show only while it is above 0, growing and
 * thickening with it. Clear removes the machines and clouds.
 */
namespace FortifyNightlife;

using System.Collections.Generic;
using FybCommon;
using UnityEngine;

internal static class ClubFog
{
    static readonly List<GameObject> Parts = new List<GameObject>();
    static readonly List<GameObject> Clouds = new List<GameObject>();
    static Material _fog;
    static float _density;

    public static void BuildMachines(Transform club)
    {
        Clear();
        var body = FortifyApi.Mat("club_fog_machine", new Color(0.1f, 0.1f, 0.12f), 0.5f, 0.4f);
        _fog = FortifyApi.Mat("club_fog", new Color(0.75f, 0.72f, 0.85f, 0f), 0f, 0.1f);
        _fog.renderQueue = 3000;
        foreach (float s in new[] { -1f, 1f })
        {
            Parts.Add(FortifyApi.Part(club, PrimitiveType.Cube, new Vector3(s * 4.6f, 0.2f, -6.5f), new Vector3(0.6f, 0.4f, 0.9f), body, collide: true, name: "FogMachine"));
            var cloud = FortifyApi.Part(club, PrimitiveType.Sphere, new Vector3(s * 3f, 0.8f, -3.5f), Vector3.one, _fog, name: "Fog");
            cloud.SetActive(false);
            Parts.Add(cloud);
            Clouds.Add(cloud);
        }
    }

    public static void Clear()
    {
        foreach (var p in Parts) if (p != null) Object.Destroy(p);
        Parts.Clear();
        Clouds.Clear();
        _density = 0f;
    }

    // Takes about 4 s to fill and 4 s to clear.
    public static void Update(bool on, bool near)
    {
        _density = Mathf.MoveTowards(_density, on && near ? 1f : 0f, Time.deltaTime * 0.25f);
        if (Clouds.Count == 0) return;
        bool show = _density > 0f;
        if (show) _fog.color = new Color(0.75f, 0.72f, 0.85f, 0.35f * _density);
        float grow = 0.3f + 0.7f * _density;
        foreach (var c in Clouds)
        {
            if (c == null) continue;
            if (c.activeSelf != show) c.SetActive(show);
            if (show) c.transform.localScale = new Vector3(6f, 1.6f, 6f) * grow;
        }
    }
}

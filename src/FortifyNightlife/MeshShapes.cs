/*
 * Appends geometry to vertex and index lists owned by the caller, offsetting every index by the
 * vertex count at entry, so many tubes and bulbs can be batched into one pair of lists. Make then
 * turns a finished pair into one child object with its own mesh and renderer, with shadows off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace FortifyNightlife;
// Vertex-built geometry for the shapes a box can't do: tubes and bulbs.
static class MeshShapes
{
    // A tube with the given number of sides between two points.
    public static void Tube(List<Vector3> v, List<int> t, Vector3 a, Vector3 b, float r, int sides)
    {
        Vector3 d = b - a; float len = d.magnitude;
        if (len < 0.0001f) return;
        d /= len;
        Vector3 side = Vector3.Cross(d, Vector3.up);
        // A segment parallel to up gives a zero cross product, so right is used instead to get a
        // perpendicular.
        if (side.sqrMagnitude < 0.000001f) side = Vector3.Cross(d, Vector3.right);
        side.Normalize();
        Vector3 side2 = Vector3.Cross(side, d);
        int g = v.Count;
        for (int k = 0; k < sides; k++)
        {
            float th = k * Mathf.PI * 2f / sides;
            Vector3 o = (side * Mathf.Cos(th) + side2 * Mathf.Sin(th)) * r;
            // Vertices interleave, with even offsets on the ring at a and odd offsets on the ring
            // at b; with 6 sides that gives 12 vertices and 36 indices.
            v.Add(a + o); v.Add(b + o);
        }
        for (int k = 0; k < sides; k++)
        {
            // On the last side, j wraps to the first pair, which closes the tube; the ends stay
            // open.
            int i = g + k * 2, j = g + ((k + 1) % sides) * 2;
            t.Add(i); t.Add(j); t.Add(i + 1);
            t.Add(j); t.Add(j + 1); t.Add(i + 1);
        }
    }

    // A lamp bulb: six-point diamond around a centre.
    public static void Bulb(List<Vector3> v, List<int> t, Vector3 c, float r)
    {
        int g = v.Count;
        v.Add(c + Vector3.up * r * 1.3f); v.Add(c + Vector3.down * r * 1.3f);
        v.Add(c + Vector3.right * r); v.Add(c + Vector3.forward * r);
        v.Add(c + Vector3.left * r); v.Add(c + Vector3.back * r);
        for (int k = 0; k < 4; k++)
        {
            int i = g + 2 + k, j = g + 2 + (k + 1) % 4;
            t.Add(g); t.Add(j); t.Add(i);
            t.Add(g + 1); t.Add(i); t.Add(j);
        }
    }

    public static void Make(Transform parent, string name, List<Vector3> v, List<int> t, Material m)
    {
        if (v.Count == 0) return;
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var mesh = new Mesh { name = "Afterglow_" + name };
        // 16-bit indices top out at 65535, so larger meshes switch to 32-bit indices.
        if (v.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = new Il2CppStructArray<Vector3>(v.ToArray());
        mesh.triangles = new Il2CppStructArray<int>(t.ToArray());
        // Normals are averaged over shared vertices, so tube sides and bulb faces shade smoothly.
        mesh.RecalculateNormals(); mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        var mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = m;
        try { mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; } catch { }
    }
}

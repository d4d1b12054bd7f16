/*
 * The club's sound system: one looping, spatial AudioSource on a Club_Speakers child of the club.
 * Tracks 0 to 3 are the club's own short beat loops, synthesized on first play; tracks from 4 up
 * are the player's own 16-bit PCM .wav files from UserData/Nightlife Music, read on first play,
 * their tempo guessed from the energy peaks (120 BPM when no guess holds). The beat (BeatIndex,
 * Beat01, Pulse) is worked out from the time since Play and the track's tempo.
 */
namespace FortifyNightlife;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MelonLoader;
using UnityEngine;

/// <summary>
/// Keeps one speaker and one track list for the whole session. Attach must run before Play, because
/// Play does nothing while there is no AudioSource. The list starts with four built-in loops, and
/// the first read of All appends the user's files after them.
/// </summary>
internal static class ClubMusic
{
    public const string Folder = "Nightlife Music";
    /// <summary>
    /// Sample rate in Hz for the synthesized loops. Eight beats at 122 BPM come to about (60 / 122)
    /// × 8 × 11025 ≈ 43 377 samples.
    /// </summary>
    const int Rate = 11025;

    /// <summary>
    /// A null File marks a built-in loop. Clip is built on the first successful Play and kept after
    /// that. For a user file, Bpm is replaced by the Tempo guess when the wav is read.
    /// </summary>
    sealed class Song { public string Name, File; public float Bpm = 120f; public AudioClip Clip; }
    static readonly List<Song> Songs = new List<Song>
    {
        new Song { Name = "Neon Drift", Bpm = 122f }, new Song { Name = "Basement Heat", Bpm = 128f },
        new Song { Name = "Afterhours", Bpm = 116f }, new Song { Name = "Strobe Kiss", Bpm = 134f },
    };
    static bool _scanned;
    static AudioSource _src;
    static float _started;

    public static int Track { get; private set; }
    public static float Volume { get; private set; } = 0.7f;
    public static bool Playing => _src != null && _src.isPlaying;
    public static int Count => All.Count;
    public static string Now => Playing ? TrackName(Track) : "nothing";
    /// <summary>
    /// Index 4 and up are always user files, since the list holds four built-ins and the scan only
    /// appends.
    /// </summary>
    public static bool IsYours(int i) => i >= 4;
    public static string TrackName(int i) => i >= 0 && i < All.Count ? All[i].Name : "";

    // Beats since Play at the playing track's tempo; 0 while silent.
    static float Beats => Playing ? Mathf.Max(0f, Time.time - _started) * All[Track].Bpm / 60f : 0f;
    public static int BeatIndex => (int)Beats;
    /// <summary>
    /// At 128 BPM and 2.0 s after Play, Beats is 4.267, so BeatIndex is 4 and Beat01 is about
    /// 0.267.
    /// </summary>
    public static float Beat01 => Beats - (int)Beats;
    /// <summary>
    /// Pulse is 1 at each beat's start and falls to e^-6 ≈ 0.0025 by its end. At Beat01 0.267 it is
    /// about 0.20.
    /// </summary>
    public static float Pulse => Playing ? Mathf.Exp(-6f * Beat01) : 0f;

    static List<Song> All
    {
        get
        {
            // The folder is scanned only once per session, so files added later are not listed. If
            // the scan fails, a warning is logged and the list keeps what it already had.
            if (_scanned) return Songs;
            _scanned = true;
            try
            {
                string dir = Path.Combine(MelonEnvironment.UserDataDirectory, Folder);
                Directory.CreateDirectory(dir);
                var files = Directory.GetFiles(dir, "*.wav");
                // The case-insensitive sort fixes the track numbers by file name rather than by
                // directory order.
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                foreach (var f in files) Songs.Add(new Song { Name = Path.GetFileNameWithoutExtension(f), File = f });
            }
            catch (Exception e) { MelonLogger.Warning("Nightlife music folder: " + e.Message); }
            return Songs;
        }
    }

    public static void Attach(Transform club)
    {
        // Detaching first means a second Attach never leaves two speaker objects.
        Detach();
        var go = new GameObject("Club_Speakers");
        go.transform.SetParent(club, false);
        _src = go.AddComponent<AudioSource>();
        _src.loop = true;
        _src.playOnAwake = false;
        // The sound is fully 3D: full volume within 6 m, fading out towards 45 m.
        _src.spatialBlend = 1f;
        _src.minDistance = 6f;
        _src.maxDistance = 45f;
        _src.volume = Volume;
    }

    public static void Detach()
    {
        Stop();
        if (_src != null) UnityEngine.Object.Destroy(_src.gameObject);
        _src = null;
    }

    public static void Play(int i)
    {
        // For a bad index or a missing speaker, nothing changes and the current track keeps
        // playing.
        if (_src == null || i < 0 || i >= All.Count) return;
        var s = All[i];
        if (s.Clip == null)
        {
            // Errors are logged and leave Clip null. An unsupported wav also gives null, without a
            // warning. Either way the file is read again on the next Play of that track.
            try { s.Clip = s.File == null ? Synth(i) : ReadWav(s); }
            catch (Exception e) { MelonLogger.Warning($"Can't play {s.Name}: {e.Message}"); }
            if (s.Clip == null) return;
        }
        _src.clip = s.Clip;
        _src.volume = Volume;
        _src.Play();
        // Track and _started change only after a clip is playing, so the beat clock restarts with
        // the new track.
        Track = i;
        _started = Time.time;
    }

    public static void Stop() { if (_src != null) _src.Stop(); }

    public static void SetVolume(float v)
    {
        Volume = Mathf.Clamp01(v);
        if (_src != null) _src.volume = Volume;
    }

    // Two bars of kick on every beat, a hat on the off-beats and a bass line, so the loop is seamless.
    static AudioClip Synth(int k)
    {
        // spb is seconds per beat. The loop lasts 8 beats, two bars of four.
        float spb = 60f / Songs[k].Bpm;
        int n = (int)(spb * 8f * Rate);
        var d = new float[n];
        // The noise is seeded per track, so the hats sound the same every time that track is
        // built.
        var rng = new System.Random(k + 1);
        float[] roots = { 55f, 61.7f, 49f, 65.4f };
        for (int i = 0; i < n; i++)
        {
            // t is seconds into the loop, b is beats elapsed, p is seconds since the current beat
            // started, and h is seconds since the last half-beat.
            float t = (float)i / Rate, b = t / spb, p = (b - (int)b) * spb, h = (b * 2f - (int)(b * 2f)) * spb * 0.5f;
            // The phase term adds about 3.3 quickly fading cycles, so the kick sweeps down in
            // pitch to 55 Hz while decaying with exp(-7p).
            float kick = Mathf.Sin(2f * Mathf.PI * (55f * p + 3.3f * (1f - Mathf.Exp(-30f * p)))) * Mathf.Exp(-7f * p);
            // Noise plays only on odd half-beats, the off-beats, and dies out within a few
            // milliseconds.
            float hat = (int)(b * 2f) % 2 == 1 ? ((float)rng.NextDouble() * 2f - 1f) * Mathf.Exp(-60f * h) * 0.3f : 0f;
            // The root changes every two beats, cycling the four roots from an offset of k, and
            // odd tracks sit an octave up. For k=1 at beat 3 it is roots[2] × 2 = 98 Hz.
            float f = roots[((int)b / 2 + k) % 4] * (1 + k % 2);
            // The (1 - e^-200p) factor ramps each bass note in, so it does not start with a step.
            float bass = Mathf.Sin(2f * Mathf.PI * f * t) * 0.3f * Mathf.Exp(-3f * p) * (1f - Mathf.Exp(-200f * p));
            d[i] = (kick * 0.6f + hat + bass) * 0.8f;
        }
        var clip = AudioClip.Create(Songs[k].Name, n, 1, Rate, false);
        clip.SetData(d, 0);
        return clip;
    }

    // A plain RIFF reader: 16-bit PCM only, any channel count and rate.
    static AudioClip ReadWav(Song s)
    {
        using var r = new BinaryReader(File.OpenRead(s.File));
        string Id() => Encoding.ASCII.GetString(r.ReadBytes(4));
        if (Id() != "RIFF") return null;
        r.ReadInt32();
        if (Id() != "WAVE") return null;
        int ch = 0, rate = 0;
        while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
        {
            string id = Id();
            int len = r.ReadInt32();
            // RIFF chunks are padded to an even length, so an odd length skips one extra byte. A
            // 17-byte chunk moves the position 18 bytes on.
            long next = r.BaseStream.Position + len + (len & 1);
            if (id == "fmt ")
            {
                // The fields are read in order: format tag, channels, sample rate, byte rate
                // (skipped), block align (skipped), then bits per sample on the next line. Only
                // format 1 at 16 bits is accepted.
                int fmt = r.ReadInt16(); ch = r.ReadInt16(); rate = r.ReadInt32(); r.ReadInt32(); r.ReadInt16();
                if (fmt != 1 || r.ReadInt16() != 16) return null;
            }
            else if (id == "data" && ch > 0)
            {
                var raw = r.ReadBytes(len);
                int frames = raw.Length / 2 / ch;
                if (frames == 0) return null;
                var d = new float[frames * ch];
                // Each sample is a little-endian signed 16-bit value scaled into [-1, 1).
                for (int i = 0; i < d.Length; i++) d[i] = (short)(raw[2 * i] | raw[2 * i + 1] << 8) / 32768f;
                s.Bpm = Tempo(d, ch, rate);
                var clip = AudioClip.Create(s.Name, frames, ch, rate, false);
                clip.SetData(d, 0);
                return clip;
            }
            r.BaseStream.Position = next;
        }
        return null;
    }

    // Energy in 10 ms frames over the first 30 s; the rises are autocorrelated over 70..180 BPM.
    static float Tempo(float[] d, int ch, int rate)
    {
        // hop is 10 ms of interleaved samples. At 44 100 Hz stereo, hop is 882 and the first 30 s
        // give 3000 frames. Under 300 frames (about 3 s) the guess falls back to 120.
        int hop = Math.Max(1, rate / 100) * ch, frames = Math.Min(d.Length, rate * ch * 30) / hop;
        if (frames < 300) return 120f;
        var rise = new float[frames];
        float last = 0f;
        for (int f = 0; f < frames; f++)
        {
            float e = 0f;
            for (int i = f * hop; i < (f + 1) * hop; i++) e += d[i] * d[i];
            // Only rises in energy count, so steady sound adds nothing and onsets stand out.
            rise[f] = Mathf.Max(0f, e - last);
            last = e;
        }
        float fps = (float)rate * ch / hop, best = 0f;
        int lag = 0;
        // At 100 frames per second, lags run from 33 to 85 frames, which covers 180 down to about
        // 70 BPM.
        for (int l = (int)(fps * 60f / 180f); l <= (int)(fps * 60f / 70f); l++)
        {
            float sum = 0f;
            for (int f = 0; f + l < frames; f++) sum += rise[f] * rise[f + l];
            // Dividing by the number of pairs keeps longer lags from losing just for having fewer
            // products.
            sum /= frames - l;
            if (sum > best) { best = sum; lag = l; }
        }
        // A best lag of 47 at 100 fps gives 6000 / 47 ≈ 127.7 BPM. A silent file has no positive
        // sum and gives 120.
        return lag > 0 && best > 0f ? 60f * fps / lag : 120f;
    }
}

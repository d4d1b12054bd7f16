/*
 * The club's sound system. The first four tracks are the club's own, made on first play: two bars
 * of kick, hats and bass at the track's tempo, looped. After them come the player's own songs,
 * 16-bit PCM .wav files in UserData/Nightlife Music, their tempo estimated from the spacing of
 * the loud onsets (120 when it can't be told). One looping AudioSource under the club plays the
 * chosen track, and the beat the lights and the dancers follow is counted from the moment it
 * started at the track's tempo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelonLoader;
using UnityEngine;

namespace FortifyNightlife;

static class ClubMusic
{
    sealed class Song { public string Name, File; public float Bpm; public AudioClip Clip; }

    public const string Folder = "Nightlife Music";
    static readonly (string name, float bpm)[] Own =
    {
        ("Neon Pulse", 124f), ("Midnight Drive", 118f), ("Afterglow Anthem", 128f), ("Basement Heat", 132f),
    };
    const int Rate = 11025;
    static List<Song> _songs;
    static AudioSource _src;
    static int _track = -1;
    static float _volume = 0.8f, _started;

    static List<Song> Songs
    {
        get
        {
            if (_songs != null) return _songs;
            _songs = new List<Song>();
            foreach (var (name, bpm) in Own) _songs.Add(new Song { Name = name, Bpm = bpm });
            try
            {
                string dir = Path.Combine(MelonEnvironment.UserDataDirectory, Folder);
                if (Directory.Exists(dir))
                {
                    var files = Directory.GetFiles(dir, "*.wav");
                    Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                    foreach (var f in files) _songs.Add(new Song { Name = Path.GetFileNameWithoutExtension(f), File = f, Bpm = 120f });
                }
            }
            catch (Exception e) { NightCore.Log?.Warning("Music: couldn't read your songs (" + e.Message + ")."); }
            return _songs;
        }
    }

    public static int Count => Songs.Count;
    public static bool IsYours(int i) => i >= Own.Length;
    public static string TrackName(int i) => i >= 0 && i < Count ? Songs[i].Name : "";
    public static int Track => _track;
    public static bool Playing => _track >= 0;
    public static string Now => Playing ? TrackName(_track) : "nothing";
    public static float Volume => _volume;
    public static void SetVolume(float v)
    {
        _volume = Mathf.Clamp01(v);
        if (_src != null) _src.volume = _volume;
    }

    public static void Attach(Transform club)
    {
        Detach();
        var go = new GameObject("Club_Speakers");
        go.transform.SetParent(club, false);
        _src = go.AddComponent<AudioSource>();
        _src.playOnAwake = false;
        _src.loop = true;
        _src.spatialBlend = 1f;
        _src.minDistance = 6f;
        _src.maxDistance = 60f;
        _src.volume = _volume;
    }

    public static void Detach()
    {
        Stop();
        if (_src != null) UnityEngine.Object.Destroy(_src.gameObject);
        _src = null;
    }

    /// <summary>A track that can't be read doesn't play, and whatever played goes on.</summary>
    public static void Play(int i)
    {
        if (i < 0 || i >= Count) return;
        var s = Songs[i];
        s.Clip ??= s.File == null ? Synth(s.Name, s.Bpm, i) : Read(s);
        if (s.Clip == null) return;
        _track = i;
        _started = Time.time;
        if (_src == null) return;
        _src.clip = s.Clip;
        _src.volume = _volume;
        _src.Play();
    }

    public static void Stop()
    {
        _track = -1;
        if (_src != null) _src.Stop();
    }

    static float Beats => Playing ? (Time.time - _started) * Songs[_track].Bpm / 60f : 0f;
    public static int BeatIndex => (int)Beats;
    public static float Beat01 => Beats - Mathf.Floor(Beats);
    /// <summary>1 on each beat, dying away before the next.</summary>
    public static float Pulse => Playing ? Mathf.Exp(-5f * Beat01) : 0f;

    static AudioClip Synth(string name, float bpm, int seed)
    {
        int beat = Mathf.RoundToInt(Rate * 60f / bpm), n = beat * 8;
        var d = new float[n];
        var rng = new System.Random(seed);
        float[] notes = { 55f, 65.4f, 49f, 73.4f };
        for (int i = 0; i < n; i++)
        {
            int b = i / beat;
            float t = (i % beat) / (float)Rate, half = ((i + beat / 2) % beat) / (float)Rate;
            float kick = Mathf.Sin(2f * Mathf.PI * (50f + 100f * Mathf.Exp(-30f * t)) * t) * Mathf.Exp(-8f * t);
            float hat = ((float)rng.NextDouble() * 2f - 1f) * Mathf.Exp(-60f * half) * 0.25f;
            float f = notes[(b / 2 + seed) % notes.Length];
            float bass = ((f * i / Rate) % 1f * 2f - 1f) * 0.3f * Mathf.Exp(-3f * t);
            d[i] = Mathf.Clamp(kick * 0.7f + hat + bass, -1f, 1f);
        }
        var clip = AudioClip.Create(name, n, 1, Rate, false);
        clip.SetData(d, 0);
        return clip;
    }

    /// <summary>A RIFF WAVE file of 16-bit PCM; anything else gives null and a log line.</summary>
    static AudioClip Read(Song s)
    {
        try
        {
            using var r = new BinaryReader(File.OpenRead(s.File));
            if (new string(r.ReadChars(4)) != "RIFF") throw new InvalidDataException("not a RIFF file");
            r.ReadInt32();
            if (new string(r.ReadChars(4)) != "WAVE") throw new InvalidDataException("not a WAVE file");
            int channels = 0, rate = 0, bits = 0;
            while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
            {
                string id = new string(r.ReadChars(4));
                int size = r.ReadInt32();
                long next = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    if (r.ReadInt16() != 1) throw new InvalidDataException("not PCM");
                    channels = r.ReadInt16(); rate = r.ReadInt32(); r.ReadInt32(); r.ReadInt16(); bits = r.ReadInt16();
                }
                else if (id == "data")
                {
                    if (bits != 16 || channels < 1) throw new InvalidDataException("not 16-bit PCM");
                    int frames = size / 2 / channels;
                    var d = new float[frames * channels];
                    for (int i = 0; i < d.Length; i++) d[i] = r.ReadInt16() / 32768f;
                    s.Bpm = Tempo(d, channels, rate);
                    var clip = AudioClip.Create(s.Name, frames, channels, rate, false);
                    clip.SetData(d, 0);
                    return clip;
                }
                r.BaseStream.Position = next;
            }
            throw new InvalidDataException("no sound data");
        }
        catch (Exception e)
        {
            NightCore.Log?.Warning($"Music: couldn't play {s.Name} ({e.Message}).");
            return null;
        }
    }

    /// <summary>
    /// Energy in 10 ms steps, its rises as onsets, and the lag between 70 and 180 BPM at which the
    /// onsets line up best.
    /// </summary>
    static float Tempo(float[] d, int channels, int rate)
    {
        int hop = Math.Max(1, rate / 100), steps = d.Length / channels / hop;
        var onset = new float[steps];
        float last = 0f;
        for (int k = 0; k < steps; k++)
        {
            float e = 0f;
            for (int i = k * hop * channels; i < (k + 1) * hop * channels; i++) e += d[i] * d[i];
            onset[k] = Math.Max(0f, e - last);
            last = e;
        }
        float best = 0f, bpm = 120f;
        for (int lag = 6000 / 180; lag <= 6000 / 70; lag++)
        {
            float sum = 0f;
            for (int k = lag; k < steps; k++) sum += onset[k] * onset[k - lag];
            if (sum > best) { best = sum; bpm = 6000f / lag; }
        }
        return bpm;
    }
}

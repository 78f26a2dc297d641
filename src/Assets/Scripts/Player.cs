/*
 * Keeps player-wide state that survives scene reloads: the score, the owned cats and the music and
 * sound-effect players. Start loads everything from PlayerPrefs, and Update starts a new random
 * track whenever music stops.
 */
using System.Collections.Generic;
using UnityEngine;


public class Player : MonoBehaviour
{
    public static Player player;
    public int score;
    public AudioSource musicplayer;
    public List<AudioClip> musics;
    /// <summary>
    /// Starts at a value no real track index should match, so the first pick can be any track.
    /// </summary>
    private int songindex = 999;
    private float effectsvolume;

    public AudioSource soundeffectplayer;
    public List<AudioClip> sounds;
    public void playnextsong()
    {
        int nextsong = songindex;
        // Rerolls until the new track differs from the previous one, so the same song does not
        // play twice in a row.
        while (nextsong == songindex)
        {
            nextsong = UnityEngine.Random.Range(0, musics.Count);
        }
        musicplayer.clip = musics[nextsong];
        musicplayer.Play();
        songindex = nextsong;
    }
    public List<int> inventory = new List<int>();
    private void Start()
    {
        // If an instance already exists, only this component is destroyed, and Player.player keeps
        // pointing at the first instance.
        if (player != null)
        {
            Destroy(this);
        }
        else
        {
            player = this;

            DontDestroyOnLoad(gameObject);
        }
        effectsvolume = PlayerPrefs.GetFloat("EffectsVolume", 0.25f);
        soundeffectplayer.volume = effectsvolume;
        musicplayer.volume = PlayerPrefs.GetFloat("volume", 0f);
        score = PlayerPrefs.GetInt("score", 0);
        // The saved string has one character per cat, written by controller.addcat: '1' at
        // position i means cat i is owned. For example, "0110" loads inventory [1, 2].
        string temp = PlayerPrefs.GetString("cats", "");
        Debug.Log(temp);
        for (int i = 0; i < temp.Length; i++)
        {
            if (temp[i] == '1')
            {
                inventory.Add(i);
            }
        }
    }

    public void adjustvolume(float volume)
    {
        musicplayer.volume = volume;
        PlayerPrefs.SetFloat ("volume", volume);
    }
    private void Update()
    {
        if (!musicplayer.isPlaying)
        {
            playnextsong();
        }
    }
    public void playsound(int effectindex)
    {
        soundeffectplayer.clip = sounds[effectindex];
        soundeffectplayer.Play();
        Debug.Log("playing a sound clip: " + effectindex);
    }
}

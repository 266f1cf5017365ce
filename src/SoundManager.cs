/*
 * Drives two AudioSources on one object, the first for music and the second for effects. Effects
 * are looked up by clip name and played one-shot at a per-clip volume from mVolumes, which
 * defaults to 1. Each frame, music volume is set to its starting level or to zero from the music
 * setting and a periodic external-music check.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundManager : MonoBehaviour 
{
	public AudioClip[] audioClips;
	
	private AudioSource mMusicAudioSource;
	private AudioSource mSFXAudioSource;
	private float mInitialMusicVolume;

    private Dictionary<string, float> mVolumes = new Dictionary<string, float>();

	/// <summary>
	/// Starting at 10 makes the first Update check immediately, and OnApplicationPause resets it to
	/// 10 so a check follows pause and resume.
	/// </summary>
	private int mCheckExternalMusic = 10;

	private bool mMusicDisabledForExternalMusic;

	// Use this for initialization
	void Start () 
	{
		// The component order matters: index 0 is music and index 1 is effects.
		mMusicAudioSource = GetComponents<AudioSource>()[0];
		mSFXAudioSource = GetComponents<AudioSource>()[1];
		
		mInitialMusicVolume = mMusicAudioSource.volume;

		SetupVolumes();
	}

    private void SetupVolumes()
    {
 
    }
	
	public void PlayMusic(string music)
	{
		AudioClip clip = AudioClipWithName(music);
		mMusicAudioSource.clip = clip;
		mMusicAudioSource.Play();
	}
	
	public void PlayEffect(string effect)
	{
		// The setting is checked before the lookup, so with effects off even a bad name logs
		// nothing.
		if (!Game.instance.GetComponent<GameData>().sfxEnabled) {
			return;
		}
		
		AudioClip audioClip = AudioClipWithName(effect);
		if (audioClip == null) {
			Debug.LogError("Audio clip not found: " + effect);
			return;
		}
		PlayEffect(audioClip);
	}

    /// <summary>
    /// Calling this overload directly skips the sfxEnabled check.
    /// </summary>
    public void PlayEffect(AudioClip clip)
    {
        // If the clip can't be found the volume defaults to 1.0f (full volume)
        float volume = 1.0f;
        bool foundVolume = mVolumes.TryGetValue(clip.name, out volume);
        if (!foundVolume)
        {
            volume = 1.0f;
        }

        mSFXAudioSource.PlayOneShot(clip, volume);
    }
	
	/// <summary>
	/// An exact, case-sensitive linear match that returns the first clip with that name, or null.
	/// </summary>
	private AudioClip AudioClipWithName(string name)
	{
		for (int i=0;i<audioClips.Length;++i) {
			if (audioClips[i].name.Equals(name)) {
				return audioClips[i];
			}
		}
		return null;
	}
	
	void OnApplicationPause(bool pause)
	{
		mCheckExternalMusic = 10;
	}
	
	// Update is called once per frame
	void Update () 
	{
		GameData gameData = Game.instance.GetComponent<GameData>();
		
		// After a reset to 0, the counter reads 5 and then 6 on the next frames. Both trigger a
		// check, and 6 also resets, so checks run on two consecutive frames in every six.
		mCheckExternalMusic++;

		// While music is off the flag keeps its last value, which is harmless because the volume
		// is zero anyway.
		if (gameData.musicEnabled && mCheckExternalMusic >= 5){
			if (Game.IsExternalMusicPlaying()) {
				mMusicDisabledForExternalMusic = true;
			}else {
				mMusicDisabledForExternalMusic = false;
			}

		}	
		if (mCheckExternalMusic > 5) {
			mCheckExternalMusic = 0;
		}

		bool music = gameData.musicEnabled && !mMusicDisabledForExternalMusic;
		mMusicAudioSource.volume = music ?  mInitialMusicVolume : 0;
		
			
	}
}

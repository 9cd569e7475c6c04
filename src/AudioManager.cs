/*
 * Keeps one persistent audio player that owns seven AudioSources and plays music and effects only
 * when two on/off settings saved in PlayerPrefs allow it. Awake registers the first instance and
 * builds the sources. Callers then use Instance and the per-sound Play methods, which go through
 * PlaySound or PlayMusic and start playback only when the matching static flag is set. SetMusic
 * saves the setting and at once starts or stops the music, while the sound setting only takes
 * effect at the next play call.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour {

	AudioClip menuMusicClip, clickMenuSound, gameOver, lineRemoved, newItems, putDown, rotateSound;

	AudioSource [] audioSources;

	private static AudioManager instance;

	public static AudioManager Instance
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// Cached copies of the saved settings; PlaySound and PlayMusic read these, not PlayerPrefs.
	/// </summary>
	private static bool hasMusic;
	private static bool hasSound;

	void Awake()
	{
		DontDestroyOnLoad (gameObject);

		if (this != instance) {
			if (instance == null) {
				instance = this;
			} else {
				Destroy (gameObject);
			}
		}

		loadResources ();
		CheckMusic ();
	}

	public void loadResources()
	{
		menuMusicClip = Resources.Load ("Sound/music") as AudioClip;
		clickMenuSound = Resources.Load ("Sound/clickmenus") as AudioClip;
		gameOver = Resources.Load ("Sound/gameoverfail") as AudioClip;
		lineRemoved = Resources.Load ("Sound/lineremoved") as AudioClip;
		newItems = Resources.Load ("Sound/newitems") as AudioClip;
		putDown = Resources.Load ("Sound/putdown") as AudioClip;
		rotateSound = Resources.Load ("Sound/rotate") as AudioClip;

		// The array index is the sound's identity: 0 looping menu music, 1 click, 2 game over, 3
		// line removed, 4 new items, 5 put down, 6 rotate; the Play methods below depend on this
		// order.
		audioSources = new AudioSource[7];

		for (int i = 0; i < audioSources.Length; i++) {
			audioSources[i] = gameObject.AddComponent<AudioSource>();
			audioSources[i].playOnAwake = false;
		}

		// Both settings default to on when nothing has been saved, since HasMusic and HasSound
		// pass 1 as the default.
		hasMusic = HasMusic ();
		hasSound = HasSound ();

		audioSources [0].clip = menuMusicClip;
		audioSources [0].volume = 0.18f;
		audioSources [0].loop = true;

		audioSources [1].clip = clickMenuSound;
		audioSources [1].volume = 1f;

		audioSources [2].clip = gameOver;
		audioSources [2].volume = 1f;

		audioSources [3].clip = lineRemoved;
		audioSources [3].volume = 1f;

		audioSources [4].clip = newItems;
		audioSources [4].volume = 0.4f;

		audioSources [5].clip = putDown;
		audioSources [5].volume = 1f;

		audioSources [6].clip = rotateSound;
		audioSources [6].volume = 1f;
	}

	public float GetGameMusicVolume()
	{
		return audioSources [0].volume;
	}

	public void SetGameMusicVolume(float volume)
	{
		// Setting the volume has no effect while the music is stopped.
		if (audioSources [0].isPlaying) {
			audioSources [0].volume = volume;
		}
	}

	public void StopGameMusic()
	{
		if (audioSources [0].isPlaying) {
			StopSound (audioSources [0]);
		}
	}

	public void PlayGameMusic()
	{		
		if (!audioSources [0].isPlaying) {
			PlayMusic (audioSources [0]);
		}
	}

	public void RePlayGameMusic()
	{
		// Unlike PlayGameMusic, this calls Play even when the music is already playing, which
		// restarts the clip from its start.
		PlayMusic (audioSources [0]);
	}

	public void PlayButtonClick()
	{
		PlaySound (audioSources [1]);
	}

	public void PlayGameOver()
	{
		PlaySound (audioSources [2]);
	}

	public void PlayLineRemove()
	{
		PlaySound (audioSources [3]);
	}

	public void PlayNewItems()
	{
		PlaySound (audioSources [4]);
	}

	public void PlayPutDown()
	{
		PlaySound (audioSources [5]);
	}

	public void PlayRotate()
	{
		PlaySound (audioSources [6]);
	}

	/// <summary>
	/// Only stores the setting; unlike SetMusic, it does not start or stop music that is already
	/// playing.
	/// </summary>
	public static void SetMusicOn()
	{
		hasMusic = true;
		PlayerPrefs.SetInt ("music", 1);
		PlayerPrefs.Save ();
	}

	public static void SetMusicOff()
	{
		hasMusic = false;
		PlayerPrefs.SetInt ("music", 0);
		PlayerPrefs.Save ();
	}

    public static void SetMusic(bool hasMusic)
    {
        AudioManager.hasMusic = hasMusic;

        if (hasMusic)
        {
            PlayerPrefs.SetInt("music", 1);
        }
        else
        {
            PlayerPrefs.SetInt("music", 0);
        }

        PlayerPrefs.Save();
        AudioManager.Instance.CheckMusic();
    }

    public void CheckMusic()
    {
        // Uses Instance rather than this, so it acts on the registered manager.
        if (hasMusic)
            Instance.PlayGameMusic();
        else
            Instance.StopGameMusic();
    }

	public static void SetSound(bool hasSound)
	{
		AudioManager.hasSound = hasSound;

		if (hasSound) 
		{
			PlayerPrefs.SetInt ("sound", 1);
		} 
		else 
		{
			PlayerPrefs.SetInt ("sound", 0);
		}

		PlayerPrefs.Save();
	}

	public static void SetSoundOn()
	{
		hasSound = true;
		PlayerPrefs.SetInt ("sound", 1);
		PlayerPrefs.Save ();
	}

	public static void SetSoundOff()
	{
		hasSound = false;
		PlayerPrefs.SetInt ("sound", 0);
		PlayerPrefs.Save ();
	}

	public static bool HasSound()
	{
		return PlayerPrefs.GetInt ("sound", 1) == 1;
	}

	public static bool HasMusic()
	{
		return PlayerPrefs.GetInt ("music", 1) == 1;
	}

	public static void PlaySound(AudioSource source)
	{
		if (hasSound) {
			source.Play ();
		}
	}

	public static void PlayMusic(AudioSource source)
	{
		if (hasMusic) {
			source.Play ();
		}
	}

	public static void PauseSound(AudioSource source)
	{
		source.Pause ();
	}

	public static void StopSound(AudioSource source)
	{
		source.Stop ();
	}
}

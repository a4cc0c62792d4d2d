using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

// Sounds and music through AudioSources on this object: one for the music, a few shared by the
// effects and one for each looping sound. Clips load on first use from Resources/Sounds/<sound> and
// Resources/Music/<theme>.
public class SoundManager : MonoBehaviour
{
	public enum Sounds
	{
		ArrowShoot, BossAppear, BossDeath1, BossDeath2, BossDeath3, BowUse, CannonShoot, CannonUse, ChestExchange,
		CoinCollect, CriticalHit, EnterRoom, EquipmentAmbient1, EquipmentAmbient2, EquipmentAmbient3, Error, FireUse,
		FreezeUse, GoldenDragonAppear, HardKickSpeedUp, HardLandShake, HorseRun, IngredientCollect, KnightAttack,
		LightningUse, MegaBossRoomEnter, MegabossDieFanfare, MonsterDeath1, MonsterDeath2, MonsterDeath3, MonsterSpeech1,
		MonsterSpeech2, MonsterSpeech3, MonsterSpeech4, MonsterSpeech5, New, NewChapter, NewEquipment, NewPotion,
		NormalHit, PageTurn, PoisonDrop, PotionUse, RapidSlashUse, ResetCooldowns, RouletteSpin, SnowHit, SoundOn,
		SpearUse, SwordsRingsAndArmorBuy, ToggleClick, UpgradeBuy1, Whip
	}

	public enum MusicThemes
	{
		MainTheme1,
		MainTheme2
	}

	// Boss sounds cut one another off, so a boss death is not buried under the boss's roar.
	public static readonly Sounds[] BOSS_SOUNDS = { Sounds.BossAppear, Sounds.BossDeath1, Sounds.BossDeath2, Sounds.BossDeath3 };

	private const int EFFECT_SOURCES_COUNT = 8;
	private const float MUSIC_DUCK_DURATION = 0.25f;
	private const float MUSIC_RESUME_DURATION = 1f;

	private AudioSource musicSource;
	private AudioSource[] effectSources;
	private Sounds[] effectSourceSounds;
	private int lastEffectSource;
	private Dictionary<Sounds, AudioSource> loopSources;
	private Dictionary<Sounds, float> loopVolumes;
	private Dictionary<Sounds, AudioClip> clips;
	private float musicFade = 1f;
	private float musicDuck = 1f;
	private bool allMuted;
	private bool soundsEnabled = true;
	private bool musicEnabled = true;

	// Saved in the save file; MainManager sets both after loading it.
	public bool SoundsEnabled
	{
		get { return soundsEnabled; }
		set
		{
			soundsEnabled = value;
			if (!value)
			{
				StopEffects();
				foreach (AudioSource source in loopSources.Values)
					source.Stop();
			}
		}
	}

	public bool MusicEnabled
	{
		get { return musicEnabled; }
		set
		{
			musicEnabled = value;
			if (!value)
				musicSource.Stop();
			else if (musicSource.clip != null && !musicSource.isPlaying)
				musicSource.Play();
			UpdateMusicVolume();
		}
	}

	public void Init()
	{
		musicSource = gameObject.AddComponent<AudioSource>();
		effectSources = new AudioSource[EFFECT_SOURCES_COUNT];
		effectSourceSounds = new Sounds[EFFECT_SOURCES_COUNT];
		for (int i = 0; i < EFFECT_SOURCES_COUNT; i++)
			effectSources[i] = gameObject.AddComponent<AudioSource>();
		loopSources = new Dictionary<Sounds, AudioSource>();
		loopVolumes = new Dictionary<Sounds, float>();
		clips = new Dictionary<Sounds, AudioClip>();
	}

	// _pitchMax is the pitch the sound plays at; with _pitchMin it drops at random by up to that much,
	// so quick repeats do not all sound the same. _delay is in real seconds. Sounds of
	// _boostableSounds still playing are stopped, so this one is heard on its own.
	public void PlaySound(Sounds sound, float _volumeScale = 1f, float _delay = 0f, float _pitchMax = 1f, float _pitchMin = 0f, Sounds[] _boostableSounds = null)
	{
		if (!soundsEnabled || allMuted)
			return;
		if (_delay > 0f)
		{
			StartCoroutine(PlaySoundDelayedCoroutine(sound, _volumeScale, _delay, _pitchMax, _pitchMin, _boostableSounds));
			return;
		}
		if (_boostableSounds != null)
		{
			for (int i = 0; i < EFFECT_SOURCES_COUNT; i++)
			{
				if (effectSources[i].isPlaying && Array.IndexOf(_boostableSounds, effectSourceSounds[i]) >= 0)
					effectSources[i].Stop();
			}
		}
		int index = GetFreeEffectSourceIndex();
		AudioSource source = effectSources[index];
		effectSourceSounds[index] = sound;
		source.clip = GetClip(sound);
		source.volume = _volumeScale;
		source.pitch = _pitchMax - UnityEngine.Random.value * _pitchMin;
		source.Play();
	}

	// The other sounds stop and the music hushes while this one plays, then the music comes back
	// (tween ids "audiovolume" and "audiovolumeresume" + sound, spared by MainManager on a reset).
	public void PlaySoundExclusively(Sounds sound, float _volumeScale = 1f, float _delay = 0f, float _pitchMax = 1f)
	{
		if (!soundsEnabled || allMuted)
			return;
		StopEffects();
		DOTween.Kill("audiovolumeresume" + sound);
		DOTween.To(SetMusicDuck, musicDuck, 0f, MUSIC_DUCK_DURATION).SetId("audiovolume").SetUpdate(true);
		PlaySound(sound, _volumeScale, _delay, _pitchMax);
		DOTween.To(SetMusicDuck, 0f, 1f, MUSIC_RESUME_DURATION).SetDelay(_delay + GetClip(sound).length / _pitchMax).SetId("audiovolumeresume" + sound).SetUpdate(true);
	}

	public void PlaySoundLoop(Sounds sound, bool _restart, float _volumeScale = 1f)
	{
		if (!soundsEnabled)
			return;
		AudioSource source;
		if (!loopSources.TryGetValue(sound, out source))
		{
			source = gameObject.AddComponent<AudioSource>();
			source.clip = GetClip(sound);
			source.loop = true;
			loopSources.Add(sound, source);
		}
		ChangePlayingSoundLoopVolume(sound, _volumeScale);
		if (_restart || !source.isPlaying)
			source.Play();
	}

	public void ChangePlayingSoundLoopVolume(Sounds sound, float volume)
	{
		loopVolumes[sound] = volume;
		AudioSource source;
		if (loopSources.TryGetValue(sound, out source))
			source.volume = allMuted ? 0f : volume;
	}

	public void StopSoundLoop(Sounds sound)
	{
		AudioSource source;
		if (loopSources.TryGetValue(sound, out source))
			source.Stop();
	}

	// The theme fades in over fadeDuration real seconds.
	public void PlayMusic(MusicThemes theme, Action onFadeInCompleted, float fadeDuration, bool loop)
	{
		musicSource.clip = Resources.Load<AudioClip>("Music/" + theme);
		musicSource.loop = loop;
		SetMusicFade(0f);
		if (musicEnabled)
			musicSource.Play();
		DOTween.To(SetMusicFade, 0f, 1f, fadeDuration).SetId("audiovolume").SetUpdate(true).OnComplete(() =>
		{
			if (onFadeInCompleted != null)
				onFadeInCompleted();
		});
	}

	// Silences everything while an ad or a system window is up.
	public void MuteAllAudio(bool mute)
	{
		allMuted = mute;
		if (mute)
			StopEffects();
		UpdateMusicVolume();
		foreach (KeyValuePair<Sounds, AudioSource> pair in loopSources)
			pair.Value.volume = mute ? 0f : loopVolumes[pair.Key];
	}

	private IEnumerator PlaySoundDelayedCoroutine(Sounds sound, float volumeScale, float delay, float pitchMax, float pitchMin, Sounds[] boostableSounds)
	{
		yield return new WaitForSecondsRealtime(delay);
		PlaySound(sound, volumeScale, 0f, pitchMax, pitchMin, boostableSounds);
	}

	// A free source if there is one, otherwise the sources are taken in turn.
	private int GetFreeEffectSourceIndex()
	{
		for (int i = 0; i < EFFECT_SOURCES_COUNT; i++)
		{
			if (!effectSources[i].isPlaying)
				return i;
		}
		lastEffectSource = (lastEffectSource + 1) % EFFECT_SOURCES_COUNT;
		return lastEffectSource;
	}

	private AudioClip GetClip(Sounds sound)
	{
		AudioClip clip;
		if (!clips.TryGetValue(sound, out clip))
		{
			clip = Resources.Load<AudioClip>("Sounds/" + sound);
			clips.Add(sound, clip);
		}
		return clip;
	}

	private void StopEffects()
	{
		for (int i = 0; i < EFFECT_SOURCES_COUNT; i++)
			effectSources[i].Stop();
	}

	private void SetMusicFade(float value)
	{
		musicFade = value;
		UpdateMusicVolume();
	}

	private void SetMusicDuck(float value)
	{
		musicDuck = value;
		UpdateMusicVolume();
	}

	private void UpdateMusicVolume()
	{
		musicSource.volume = musicEnabled && !allMuted ? musicFade * musicDuck : 0f;
	}
}

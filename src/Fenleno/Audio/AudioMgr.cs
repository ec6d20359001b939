/*
 * Plays background music, one-shot sounds and a looping sound through three AudioSources that
 * Start sets up on the singleton's object; Start must run before the other public calls, which use
 * those sources. Clips sit in two dictionaries keyed by their position in the lists given to
 * PreloadAudio, so music ID 0 and sound ID 0 are separate entries. The AssetReference overload of
 * PreloadAudio stores music references for PreLoadMusic to load on demand, starts async sound
 * loads through ResMgr, and reports progress from OnSoundLoadFinish. The static switches work by
 * enabling or disabling the sources. While music is marked as playing, Update keeps the music
 * source playing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Fenleno.Utils;

namespace Fenleno.Audio
{
    /// <summary>
    /// 音频管理类
    /// </summary>
    [RequireComponent(typeof(AudioListener))]
    [RequireComponent(typeof(AudioSource))]
    public class AudioMgr : Singleton<AudioMgr>
    {
        /// <summary>
        /// 表示未播放任何音符的ID值
        /// </summary>
        private const int AUDIO_ID_UNKNOWN = -1;

        /// <summary>
        /// 音乐起始角标位置
        /// </summary>
        private const int MUSIC_START_INDEX = 0;

        /// <summary>
        /// 音效起始角标位置
        /// </summary>
        private const int SOUND_START_INDEX = 0;

        /// <summary>
        /// 音乐开关
        /// </summary>
        public static bool IsPlayMusic = true;

        /// <summary>
        /// 音效开关
        /// </summary>
        public static bool IsPlaySound = true;

        /// <summary>
        /// 按钮点击音效
        /// </summary>
        public const int SOUND_BUTTON_CLICK = 1;

        /// <summary>
        /// 按钮关闭音效
        /// </summary>
        public const int SOUND_BUTTON_CLOSE = 2;

        /// <summary>
        /// 背景音乐播放组件
        /// </summary>
        private AudioSource musicSource = null;

        /// <summary>
        /// 音效播放组件
        /// </summary>
        private AudioSource soundSource = null;

        /// <summary>
        /// 当前的背景音乐ID
        /// </summary>
        private int curMusicID = AUDIO_ID_UNKNOWN;

        /// <summary>
        /// 存储音乐的AudioClip的字典(key:音乐id,value:AudioClip对象)
        /// </summary>
        private Dictionary<int, AudioClip> musicAudioClipDic;

        /// <summary>
        /// 存储音效的AudioClip的字典(key:音效id,value:AudioClip对象)
        /// </summary>
        private Dictionary<int, AudioClip> soundAudioClipDic;


        /// <summary>
        /// Music Addressables references keyed by music ID. The AssetReference overload of
        /// PreloadAudio fills it, PreLoadMusic reads it, and ClearMusicCache empties it.
        /// </summary>
        private readonly Dictionary<int, AssetReference> musicAssetReferenceDic =
            new Dictionary<int, AssetReference>();

        /// <summary>
        /// Last Time.time at which each sound ID was allowed to play. IsSoundCanPlay uses it to
        /// limit each ID to one play per 0.05 s. ClearSoundCache does not touch it.
        /// </summary>
        private readonly Dictionary<int, float> soundPlayTimeDic = new Dictionary<int, float>();

        /// <summary>
        /// Progress reporting for the sound preload that PreloadAudio starts. OnSoundLoadFinish
        /// counts each load only while isPreloading is set, and ClearPreload turns that off.
        /// </summary>
        private Action<float> preloadProgressCallback;

        private bool isPreloading;

        private int preloadTotalCount;

        private int preloadLoadedCount;

        /// <summary>
        /// Created lazily on first read, so the dictionary is never null when read through this
        /// property.
        /// </summary>
        private Dictionary<int, AudioClip> MusicAudioClipDic
        {
            get { return musicAudioClipDic ?? (musicAudioClipDic = new Dictionary<int, AudioClip>()); }
        }

        private Dictionary<int, AudioClip> SoundAudioClipDic
        {
            get { return soundAudioClipDic ?? (soundAudioClipDic = new Dictionary<int, AudioClip>()); }
        }


        /// <summary>
        /// A separate source for looping sounds, so StopSound and one-shot playback leave the loop
        /// alone, and changing the loop clip leaves one-shots alone.
        /// </summary>
        private UnityEngine.AudioSource loopSoundSource;
        
        private void Start()
        {
            gameObject.AddComponent<AudioSource>();
            gameObject.AddComponent<AudioSource>();
            gameObject.AddComponent<AudioSource>();
            // The three fields take the first three sources in the order GetComponents returns
            // them.
            AudioSource[] ass = GetComponents<AudioSource>();
            musicSource = ass[0];
            soundSource = ass[1];
            loopSoundSource = ass[2];
            musicSource.volume = 0.7f;
            soundSource.volume = 1f;
            this.loopSoundSource.volume = 1f;

            // Music loops by default. PlayMusic can change this for each track.
            musicSource.loop = true;
            this.loopSoundSource.loop = true;

            // Applies the static switches at once, so a category that is already switched off
            // starts disabled.
            RefreshMusicAndSoundEnabled();
        }

        /// <summary>
        /// Call this after changing IsPlayMusic or IsPlaySound. A disabled source makes the
        /// matching Play and Stop methods return early.
        /// </summary>
        public void RefreshMusicAndSoundEnabled()
        {
            this.musicSource.enabled = AudioMgr.IsPlayMusic;
            this.soundSource.enabled = AudioMgr.IsPlaySound;
            this.loopSoundSource.enabled = AudioMgr.IsPlaySound;
        }

        private bool isPlayingMusic = false;

        /// <summary>
        /// Restarts music that has stopped or been disabled while a track is marked playing and the
        /// music switch is on. A track played with bLoop false therefore starts again from the
        /// beginning when it ends. Turning the switch back on resumes the track without another
        /// PlayMusic call.
        /// </summary>
        private void Update()
        {
            if (isPlayingMusic)
            {
                if (curMusicID != AUDIO_ID_UNKNOWN && musicSource && AudioMgr.IsPlayMusic)
                {
                    if (!musicSource.enabled || !musicSource.isPlaying)
                    {
                        musicSource.enabled = true;
                        musicSource.Play();
                    }
                }
            }
        }

        #region LoadResource

        /// <summary>
        /// Resets the playing state first, so Update stops restarting music. It then unloads each
        /// clip's audio data and drops the clips and references. After this, PreLoadMusic fails for
        /// every ID until PreloadAudio runs again. The music source itself is not stopped here;
        /// StopMusic does that.
        /// </summary>
        private void ClearMusicCache()
        {
            isPlayingMusic = false;
            curMusicID = AUDIO_ID_UNKNOWN;
            if (MusicAudioClipDic != null)
            {
                foreach (var clip in MusicAudioClipDic.Values)
                {
                    if (clip)
                    {
                        clip.UnloadAudioData();
                    }
                }

                MusicAudioClipDic.Clear();
            }

            musicAssetReferenceDic?.Clear();
        }

        /// <summary>
        /// Unloads and drops every sound clip. The throttle times in soundPlayTimeDic are kept.
        /// </summary>
        private void ClearSoundCache()
        {
            if (SoundAudioClipDic != null)
            {
                foreach (var clip in SoundAudioClipDic.Values)
                {
                    if (clip)
                    {
                        clip.UnloadAudioData();
                    }
                }

                SoundAudioClipDic.Clear();
            }
        }

        public void ClearCache()
        {
            ClearMusicCache();
            ClearSoundCache();
        }

        /// <summary>
        /// A missing ID logs an error and returns null. Every caller treats null as "play nothing".
        /// </summary>
        private AudioClip GetAudioClip(int audioID, Dictionary<int, AudioClip> dict)
        {
            if (!dict.TryGetValue(audioID, out var clip))
            {
                Debug.LogError(string.Format("GetAudioClip failed with audioID:{0}", audioID));
            }

            return clip;
        }

        private AudioClip GetMusicAudioClip(int audioID)
        {
            return GetAudioClip(audioID, MusicAudioClipDic);
        }

        public AudioClip GetSoundAudioClip(int audioID)
        {
            return GetAudioClip(audioID, SoundAudioClipDic);
        }

        public void PreloadSoundAudioClip(int audioID)
        {
        }

        public void PreloadMusicAudioClip(int audioID)
        {
        }

        //直接加载
        public void PreloadAudio(List<AudioClip> musics, List<AudioClip> sounds)
        {
            // Registers clips that are already loaded, using their list position as the ID, so
            // musics [a, b] get IDs 0 and 1. Dictionary.Add throws on an existing key, so calling
            // this twice without ClearCache throws.
            int musicIndex = MUSIC_START_INDEX;
            for (int i = 0; i < musics.Count; i++)
            {
                var m = musics[i];
                MusicAudioClipDic.Add(musicIndex + i, m);
            }

            // The variable is reused for sounds. Sound IDs start at 0 too, in their own
            // dictionary.
            musicIndex = SOUND_START_INDEX;
            for (int i = 0; i < sounds.Count; i++)
            {
                var s = sounds[i];
                SoundAudioClipDic.Add(musicIndex + i, s);
            }
        }

        /// <summary>
        /// 预加载音效资源
        /// </summary>
        /// <param name="sounds">音效配置信息集合</param>
        /// <param name="progressCallback">资源加载进度回调</param>
        public void PreloadAudio(AssetReference[] musics, AssetReference[] sounds, Action<float> progressCallback)
        {
            isPreloading = true;
            preloadLoadedCount = 0;
            // Progress counts only sounds, because music references are stored here and not
            // loaded. With 4 sounds the callback gets 0.25, 0.5, 0.75 and 1.
            preloadTotalCount = sounds.Length;
            preloadProgressCallback = progressCallback;
            //将放在bundle中的音频,手动跳过加载,只加载放在resource文件下的音频.
            int musicIndex = MUSIC_START_INDEX;
            for (int i = 0; i < musics.Length; i++)
            {
                int key = musicIndex + i;
                // A reference that is already stored for the key is replaced, so preloading again
                // does not throw.
                if (!this.musicAssetReferenceDic.ContainsKey(key))
                {
                    this.musicAssetReferenceDic.Add(key, musics[i]);
                }
                else
                {
                    this.musicAssetReferenceDic[key] = musics[i];
                }
            }

            musicIndex = SOUND_START_INDEX;
            for (int i = 0; i < sounds.Length; i++)
            {
                // Each load passes its sound ID as the callback parameter, and OnSoundLoadFinish
                // casts it back to int.
                ResMgr.Instance.LoadAsync<AudioClip>(sounds[i], OnSoundLoadFinish, musicIndex + i, "Null",
                    ResMgr.AssetReleaseTiming.SceneOnExit);
            }
        }

        /// <summary>
        /// Only stops progress reporting. Loads still in flight still store their clips when they
        /// finish.
        /// </summary>
        public void ClearPreload()
        {
            isPreloading = false;
            preloadProgressCallback = null;
        }

        /// <summary>
        /// param is the music ID that PreLoadMusic passed to LoadAsync. A failed load only logs and
        /// leaves any earlier clip for that ID in place.
        /// </summary>
        private void OnMusicLoadFinish(AudioClip asset, string errorMsg, object param)
        {
            int musicID = (int) param;
            if (asset)
            {
                if (MusicAudioClipDic.ContainsKey(musicID))
                {
                    MusicAudioClipDic[musicID] = asset;
                }
                else
                {
                    MusicAudioClipDic.Add(musicID, asset);
                }
            }
            else
            {
                Debug.Log("OnMusicLoadFinish errorMsg:" + errorMsg);
            }
        }

        private void OnSoundLoadFinish(AudioClip asset, string errorMsg, object param)
        {
            int audioID = (int) param;

            // A clip that loads again for an ID replaces the earlier one instead of throwing as
            // Add would.
            if (asset)
            {
                if (SoundAudioClipDic.ContainsKey(audioID))
                {
                    SoundAudioClipDic[audioID] = asset;
                }
                else
                {
                    SoundAudioClipDic.Add(audioID, asset);
                }
            }
            else
            {
                Debug.Log("OnSoundLoadFinish errorMsg:" + errorMsg);
            }

            //预加载回调
            if (isPreloading)
            {
                preloadLoadedCount++;
                float progress = Mathf.Clamp01((preloadLoadedCount * 1.0f) / preloadTotalCount);
                preloadProgressCallback?.Invoke(progress);
            }
        }


        /// <summary>
        /// Loads the clip for a music ID that the AssetReference PreloadAudio registered. The clip
        /// is stored through OnMusicLoadFinish before the caller's callback runs, so the callback
        /// can call PlayMusic(audioId). For an unknown ID the callback runs at once, with a null
        /// asset and a null param.
        /// </summary>
        public void PreLoadMusic(int audioId, ResMgr.LoadAssetDelegate<AudioClip> callback, string releaseScene,
            ResMgr.AssetReleaseTiming releaseTiming)
        {
            if (musicAssetReferenceDic.TryGetValue(audioId, out var assetReference))
            {
                ResMgr.Instance.LoadAsync<AudioClip>(assetReference, (asset, errorMsg, param) =>
                {
                    OnMusicLoadFinish(asset, errorMsg, param);
                    callback?.Invoke(asset, errorMsg, param);
                }, audioId, releaseScene, releaseTiming);
            }
            else
            {
                callback?.Invoke(null, "Can not get AssetReference from musicAssetReferenceDic", null);
            }
        }

        #endregion

        #region PlayMusic

        /// <summary>
        /// 播放背景音乐
        /// </summary>
        /// <param name="audioID">音效ID</param>
        /// <param name="bLoop">是否无限循环</param>
        public void PlayMusic(int audioID, bool bLoop = true)
        {
            // Asking for the ID that is already current does nothing, so the track is not
            // restarted. While music is switched off the request is dropped, not queued.
            if (musicSource == null || !musicSource.enabled || audioID == curMusicID)
                return;

            var curMusicAudioClip = GetAudioClip(audioID, MusicAudioClipDic);
            if (curMusicAudioClip != null)
            {
                // State changes only when the clip is found, so a missing ID keeps the previous
                // track.
                curMusicID = audioID;
                musicSource.clip = curMusicAudioClip;
                musicSource.loop = bLoop;
                musicSource.Play();
                isPlayingMusic = true;
            }
        }

        public void StopMusic()
        {
            // Cleared first so that Update stops restarting the music and PlayMusic starts the same
            // track again, even when the source is disabled.
            isPlayingMusic = false;
            curMusicID = AUDIO_ID_UNKNOWN;
            if (musicSource == null || !musicSource.enabled)
                return;

            musicSource.Stop();
        }

        /// <summary>
        /// Overrides the 0.7 volume that Start sets.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            if (musicSource)
            {
                musicSource.volume = value;
            }
        }

        public bool IsMusicPlaying()
        {
            // Reports false while the source is disabled, even if a track is still marked as
            // playing.
            if (musicSource == null || !musicSource.enabled)
                return false;

            return musicSource.isPlaying;
        }

        #endregion


        #region SoundFunction

        /// <summary>
        /// 播放音效
        /// 
        /// </summary>
        /// <param name="audioID">音效ID</param>
        public void PlaySound(int audioID)
        {
            if (soundSource == null || !soundSource.enabled)
                return;

            // A clip must exist and pass the 0.05 s throttle. A throttled call is dropped, not
            // delayed.
            var curSoundAudioClip = GetAudioClip(audioID, SoundAudioClipDic);
            if ((curSoundAudioClip != null) && IsSoundCanPlay(audioID))
            {
                // PlayOneShot lets sounds overlap on one source without changing its clip.
                soundSource.PlayOneShot(curSoundAudioClip);
            }
        }

        /// <summary>
        /// The first request for an ID stores -1, so it always passes, because Time.time is never
        /// negative. The stored time is updated only when play is allowed. Example: a play at 1.00
        /// s blocks a call at 1.03 s and allows one at 1.05 s.
        /// </summary>
        private bool IsSoundCanPlay(int audioID)
        {
            float soundPlayTime;


            if (soundPlayTimeDic.ContainsKey(audioID))
            {
                soundPlayTime = soundPlayTimeDic[audioID];
            }
            else
            {
                soundPlayTime = -1;
                soundPlayTimeDic.Add(audioID, soundPlayTime);
            }

            if (Time.time - soundPlayTime >= 0.05f)
            {
                soundPlayTimeDic[audioID] = Time.time;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the same 0.05 s test without recording a time, so asking does not use up the slot.
        /// </summary>
        public bool CheckSoundCanPlay(int audioID)
        {
            float soundPlayTime = -1;
            if (soundPlayTimeDic.ContainsKey(audioID))
            {
                soundPlayTime = soundPlayTimeDic[audioID];
            }

            if (Time.time - soundPlayTime >= 0.05f)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// 停止播放音效
        /// </summary>
        public void StopSound()
        {
            // Stops every one-shot on the sound source. The looping sound keeps playing.
            if (soundSource == null || !soundSource.enabled)
                return;

            soundSource.Stop();
        }

        #endregion


        /// <summary>
        /// Looping clips come from the sound dictionary. A new call replaces the current loop, and
        /// Play restarts it even when the clip is the same.
        /// </summary>
        public void PlayLoopSound(int audioID)
        {
            if (loopSoundSource == null || !loopSoundSource.enabled)
                return;

            var curSoundAudioClip = GetAudioClip(audioID, SoundAudioClipDic);
            if (curSoundAudioClip != null)
            {
                loopSoundSource.clip = curSoundAudioClip;
                loopSoundSource.Play();
            }
        }

        public void StopLoopSound()
        {
            if (loopSoundSource == null || !loopSoundSource.enabled)
                return;
            loopSoundSource.Stop();
        }
    }
}

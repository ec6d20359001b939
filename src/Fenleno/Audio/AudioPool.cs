/*
 * Holds sound and music Addressables references as serialized arrays, the shape that
 * AudioMgr.PreloadAudio accepts.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Fenleno.Audio
{
    public class AudioPool : MonoBehaviour
    {
        public AssetReference[] sounds;
        public AssetReference[] musics;
    }
}

/*
 * Plays a sound through AudioMgr each time the required Button on the same object is clicked.
 * Awake adds the listener, and clickSound chooses which sound ID plays.
 */
using UnityEngine;
using UnityEngine.UI;
using Fenleno.Utils;

namespace Fenleno.Audio
{
    /// <summary>
    /// 添加该脚本之后自动绑定点击播放按钮音效
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonSound : MonoBehaviour
    {
        public enum SoundType
        {
            Normal,

            Close,

            Null
        }

        /// <summary>
        /// Null plays nothing, because OnClick has no case for it.
        /// </summary>
        public SoundType clickSound = SoundType.Normal;

        private void OnClick()
        {
            switch (clickSound)
            {
                case SoundType.Normal:
                {
                    // The ID is a sound-list position, so the click and close clips must be at
                    // positions 1 and 2 of the preloaded sounds.
                    AudioMgr.Instance.PlaySound(AudioMgr.SOUND_BUTTON_CLICK);
                    break;
                }

                case SoundType.Close:
                {
                    AudioMgr.Instance.PlaySound(AudioMgr.SOUND_BUTTON_CLOSE);
                    break;
                }
            }
        }

        private void Awake()
        {
            var button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.AddListener(OnClick);
            }
        }
    }
}

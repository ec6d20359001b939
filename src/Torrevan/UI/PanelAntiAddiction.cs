/*
 * Once closing finishes and base cleanup has run, the UI goes back to the first scene.
 */
using Torrevan.Audio;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class PanelAntiAddiction : PanelBase
    {
        public override void OnCloseFinish()
        {
            base.OnCloseFinish();
            
            Singleton<UIMgr>.Instance.SwitchToFirstScene();
        }
    }
}

/*
 * Adds nothing to PanelBase; GSLogin opens it from the age button.
 */
using Torrevan.Data.Enum;
using Torrevan.ECS;
using Fenleno;
using Fenleno.Audio;
using Fenleno.Data;
using Fenleno.Utils;

namespace Torrevan.UI
{
    public class PanelAgeTip : PanelBase
    {

    }
}

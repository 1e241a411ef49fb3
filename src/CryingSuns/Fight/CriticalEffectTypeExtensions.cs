/*
 * Maps a critical effect type to the key of its icon prefab and to the i18n key and translated
 * text of its name.
 */
using UnityEngine;
using CryingSuns.UI;
using CryingSuns.UITools;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;

namespace CryingSuns.Fight
{
   public static class CriticalEffectTypeExtensions
   {
      public static string GetIconPrefabKey(this CriticalEffectType _criticalEffect)
      {
         string iconSuffix = null;
         switch (_criticalEffect)
         {
            // Damage effects always use the squadron icon, "icon-critical-squadron", no matter
            // which room they hit.
            case CriticalEffectType.damages:
               iconSuffix = "squadron";
               break;
            case CriticalEffectType.fire:
            case CriticalEffectType.breach:
               // The enum name is used as the suffix, so fire gives "icon-critical-fire".
               iconSuffix = _criticalEffect.ToString();
               break;
            default:
               // Unknown types trip the assertion. The null suffix then concatenates as empty,
               // giving "icon-critical-".
               UnityEngine.Assertions.Assert.IsTrue(false, $"Can't find any icon for critical {_criticalEffect}");
               break;
         }

         return "icon-critical-" + iconSuffix;
      }

      public static string GetNameKey(this CriticalEffectType  _criticalEffect)
      {
         // This matches the key CriticalEffect.TranslatedName uses for types other than damages.
         return $"cs.fight.critical.{_criticalEffect.ToString()}";
      }

      public static string GetTranslatedName(this CriticalEffectType  _criticalEffect)
      {
         return Tools.Internationalization.i18n.t(GetNameKey(_criticalEffect));
      }
   }

   
}

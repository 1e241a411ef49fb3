/*
 * Shows one critical effect in the fight UI. Init binds the widget to an effect and subscribes to
 * its OnRemove and OnTimerChanged events. Timer changes update the completion image's fill, and
 * removal destroys this game object, whose OnDestroy then unsubscribes from both events. Hovering
 * with the pointer shows the shared info popup for the effect, and leaving hides it and resets the
 * mouse feedback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CryingSuns.UITools;
using CryingSuns.Tools;
using CryingSuns.UI;

namespace CryingSuns.Fight
{
   public class CriticalEffectUI : MonoBehaviour, IPointerEnterHandler , IPointerExitHandler
   {
      [SerializeField] private TextMeshProUGUI                text;
      [SerializeField] private Image                          icon;
      [SerializeField] private Image                          completionImage;
      [SerializeField] private Image                          foregroundImage;
      [SerializeField] private Image                          backgroundImage;
      [SerializeField] private Color                          activatedColor;
      [SerializeField] private Color                          activatedColorTransparent;
      [Tooltip("Icones de critiques")]
      [SerializeField] private Sprite                         dockIcon;
      [SerializeField] private Sprite                         fireIcon;
      [SerializeField] private UnitInfoPopupUI                unitInfoPopupUI;
      public           CriticalEffect                         CriticalEffect { get; private set; }

      /// <summary>
      /// This must run before the object can be destroyed, because OnDestroy unsubscribes through
      /// CriticalEffect.
      /// </summary>
      public void Init( CriticalEffect _criticalEffect)
      {
         CriticalEffect = _criticalEffect;
         CriticalEffect.OnRemove += OnRemoved;
         CriticalEffect.OnTimerChanged += OnTimerChanged;

         // Effects whose TimerCompletion is negative hide the completion image. Fire keeps it
         // visible.
         if (_criticalEffect.HasTimer == false)
         {
            completionImage.gameObject.SetActive(false);
         }

         // The first letter of the type name is shown in both branches, for example "f" for fire.
         // The icon is shown only when a sprite exists for the type.
         Sprite iconSprite = getIcon(_criticalEffect.type);
         if (iconSprite != null)
         {
            icon.sprite         = iconSprite;
            icon.gameObject.SetActive(true);
            text.text           = _criticalEffect.type.ToString().Substring(0, 1);
            text.gameObject.SetActive(true);
         }
         else
         {
            // Breach has no sprite here, so only its letter "b" is displayed.
            text.text      = _criticalEffect.type.ToString().Substring(0, 1);
            icon.gameObject.SetActive(false);
            text.gameObject.SetActive(true);
         }

         completionImage.color    = activatedColor;
         backgroundImage.color   = activatedColorTransparent;
         foregroundImage.gameObject.SetActive(true);
      }

      /// <summary>
      /// Only damages and fire have sprites. Any other type logs a warning and returns null.
      /// </summary>
      private Sprite getIcon ( CriticalEffectType _type )
      {
         Sprite spriteToReturn = null;

         switch (_type)
         {
            case CriticalEffectType.damages:
               spriteToReturn = dockIcon;
               break;
            case CriticalEffectType.fire:
               spriteToReturn = fireIcon;
               break;
            default:
               Debug.LogWarning($"Can't find any icon for critical {_type}");
               break;
         }

         return spriteToReturn;
      }
      
      private void OnDestroy()
      {
         CriticalEffect.OnRemove -= OnRemoved;
         CriticalEffect.OnTimerChanged -= OnTimerChanged;
      }

      /// <summary>
      /// Destroying the object leads to OnDestroy, which removes both subscriptions.
      /// </summary>
      private void OnRemoved(IRemovableUpdatable _effect)
      {
         Object.Destroy(gameObject);
      }
      
      private void OnTimerChanged(CriticalEffect _effect)
      {
         completionImage.fillAmount = _effect.TimerCompletion;
      }

      public void SetInfoPopupUI( UnitInfoPopupUI _unitInfoPopupUI)
      {
         unitInfoPopupUI = _unitInfoPopupUI;
      }
      /// <summary>
      /// The popup is anchored to this widget's RectTransform. A popup must be set, either in the
      /// inspector or through SetInfoPopupUI, before the pointer reaches the widget.
      /// </summary>
      public void OnPointerEnter(PointerEventData eventData)
      {
         unitInfoPopupUI.Show(this.CriticalEffect, transform as RectTransform);
      }

      public void OnPointerExit(PointerEventData eventData)
      {
         unitInfoPopupUI.Hide();
         MouseFeedback.Instance.ResetTextAndCursor();
      }
   }
}

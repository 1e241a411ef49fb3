/*
 * Counts what an expedition collected and shows it in a summary panel. The counts are artefacts
 * and predicaments against their totals, scrap, fuel, and up to two artefact slots. Init sets the
 * totals, shows the panel and hides the second slot when fewer than two artefacts are expected.
 * UpdateWith is then called for each resolved situation: it adds to the counts, fills artefact
 * slots through SetArtefactData and redraws with Refresh. Refresh only copies the fields into the
 * UI, so it can be called at any time.
 */
using CryingSuns.Outcomes;
using CryingSuns.Tools;
using CryingSuns.Tools.Internationalization;
using CryingSuns.UITools;
using System.Diagnostics.Tracing;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CryingSuns.Expedition {

  public class ExpeditionCollectedReward : MonoBehaviour {
    [SerializeField] private TMP_Text predicamentText;
    [SerializeField] private GameObject predicamentZone;
    [SerializeField] private TMP_Text scrapAmountText;
    [SerializeField] private TMP_Text fuelAmountText;
    [SerializeField] private TMP_Text artefactText;
    [SerializeField] private TMP_Text artefact1NameText;
    [SerializeField] private Image artefact1Icon;
    [SerializeField] private TMP_Text artefact2NameText;
    [SerializeField] private Image artefact2Icon;
    [SerializeField] private Sprite artefactNotCollectedIcon;


    /// <summary>
    /// The totals come from Init. The running counts below start at zero and change only in
    /// UpdateWith.
    /// </summary>
    private int totalArtefactCount = 0;
    private int totalPredicamentCount = 0;
    private int artefactCount = 0;
    private int predicamentCount = 0;
    private int scrapCount = 0;
    private int fuelCount = 0;
    private Sprite artefact1Sprite = null;
    private string artefact1Name;
    private Color artefact1Color;
    private Sprite artefact2Sprite = null;
    private string artefact2Name;
    private Color artefact2Color;

    /// <summary>
    /// Initialize at display time
    /// </summary>
    /// <param name="_artefactCount"></param>
    /// <param name="_predicamentCount"></param>
    public void Init(int _artefactCount, int _predicamentCount) {

      totalArtefactCount = _artefactCount;
      totalPredicamentCount = _predicamentCount;
      // Needs a UIGroupManager on the same GameObject.
      GetComponent<UIGroupManager>().Show(-1);
      Refresh();

      /// Idk -- This has never been tested with 1 artefact, so.
      /// I'm going to hide the second one if there's only one
      /// Just to prevent any weird behavior
      if (totalArtefactCount < 2) {
        // Hides the parent, so the whole second slot goes, including the name.
        artefact2Icon.transform.parent.gameObject.SetActive(false);
      } else {
        artefact2Icon.transform.parent.gameObject.SetActive(true);
      }
    }

    /// <summary>
    /// Takes the current data of this component, and update the display outside of the animations and sequences.
    /// </summary>
    public void Refresh() {
      // With no predicaments the zone is hidden. Otherwise it shows collected over total, for
      // example "1/3".
      if (totalPredicamentCount == 0) {
        predicamentZone.SetActive(false);
      } else {
        predicamentZone.SetActive(true);
        predicamentText.text = $"{predicamentCount}/{totalPredicamentCount}";
      }

      scrapAmountText.text = scrapCount.ToString();
      fuelAmountText.text = fuelCount.ToString();
      artefactText.text = $"{artefactCount}/{totalArtefactCount}";

      // A slot is only overwritten once data is set, so until then it keeps whatever the prefab
      // shows.
      if (artefact1Sprite != null) {
        artefact1Icon.sprite = artefact1Sprite;
        artefact1Icon.color = artefact1Color;
        artefact1NameText.text = artefact1Name;
        artefact1NameText.color = artefact1Color;
      }
      if (artefact2Sprite != null) {
        artefact2Icon.sprite = artefact2Sprite;
        artefact2Icon.color = artefact2Color;
        artefact2NameText.text = artefact2Name;
        artefact2NameText.color = artefact2Color;
      }
    }

    /// <summary>
    /// Allows to not assume and just dynamically set the artefact 1 and 2 based on which is not set.
    /// </summary>
    /// <param name="_sprite"></param>
    /// <param name="_name"></param>
    /// <param name="_color"></param>
    public void SetArtefactData(Sprite _sprite, string _name, Color _color) {
      // The first call fills slot 1 and every later call fills slot 2. A third call replaces the
      // second artefact. If a null sprite is stored in slot 1, the next call writes slot 1 again.
      if (artefact1Sprite == null) {
        artefact1Name = _name;
        artefact1Sprite = _sprite;
        artefact1Color = _color;
      } else {
        artefact2Name = _name;
        artefact2Sprite = _sprite;
        artefact2Color = _color;
      }
    }

    /// <summary>
    /// Depending on artefact type, predicament or other, update specific data fields,
    /// Then triggers a visual refresh
    /// </summary>
    /// <param name="_situation"></param>
    public void UpdateWith(ExpeditionSituation _situation) {
      ColorsConfiguration colors = GameConfig.Configuration.ColorsConfiguration;
      if (_situation.type == ExpeditionSituationType.Artefact) {
        // Counts the artefact whether or not it was collected.
        ++artefactCount;
        if (_situation.HasOutcome) {
          string name = _situation.MainOutcome.ItemName();
          // A scrap artefact also adds to the scrap total. Its label becomes the type's localized
          // name followed by the amount in parentheses, so an amount of 30 gives "<name> (30)".
          if (_situation.MainOutcome.type == OutcomeItemType.Scrap) {
            scrapCount += _situation.MainOutcome.amount;
            name = $"{_situation.MainOutcome.type.I8nName()} ({_situation.MainOutcome.amount})";
          }
          SetArtefactData(_situation.MainOutcome.GetIcon(), name, Color.white);
        } else {
          // An artefact that was not collected gets the placeholder icon, a localized label and
          // the neutral colour at half alpha.
          SetArtefactData(
            artefactNotCollectedIcon,
            i18n.t("expedition.artefact.notcollected"),
            colors.DefaultNeutral.EWithAlpha(0.5f)
          );
        }
      } else if (_situation.type == ExpeditionSituationType.Predicament) {
        ++predicamentCount;
      } else {
        if (_situation.HasOutcome) {
          // Only the last step's result is counted. When HasOutcome is true, situationResults must
          // not be empty, or the index is out of range.
          ExpeditionSituationStepResult lastResult = _situation.situationResults[_situation.situationResults.Count - 1];
          OutcomeResult outcomeResult = lastResult.OutcomeResult;
          foreach (OutcomeItem item in outcomeResult.OutcomeItems) {
            if (item.type == OutcomeItemType.Scrap) {
              scrapCount += item.amount;
            } else if (item.type == OutcomeItemType.Fuel) {
              fuelCount += item.amount;
            } else {
              // Any item type other than scrap or fuel fails an assertion and is not counted.
              Assert.IsFalse(true, $"Unhandled expedition outcome {item}");
            }
          }
        }
      }
      Refresh();
    }
  }
}

/*
 * Drives the shield sphere around a hex cell object. Init subscribes to shield and modifier events
 * and sets the starting visibility from the current shield. Each change runs RefreshShield, which
 * shows the sphere while the shield is positive and the object is not invincible, hides it
 * otherwise, and flashes it when the shield drops. Show, Hide and TakeDamage share one DOTween
 * sequence and kill the previous one first, except the Hide that follows a hit, which appends
 * after the flash. OnDestroy unsubscribes.
 */
using UnityEngine;
using CryingSuns.Tools;
using CryingSuns.PlayerStatus;
using DG.Tweening;
using System.Runtime.CompilerServices;

namespace CryingSuns.Fight {
public class ShieldViz : MonoBehaviour
{
	[SerializeField]
	private Vector3 scaleFactor = Vector3.one;

	[SerializeField]
	private AutoRotate autoRotate;

	[SerializeField]
	private MeshRenderer sphereRenderer;

	private HexCellObject hexCellObject;

	private Sequence appearingSequence;

	/// <summary>
	/// This flag tracks the target state rather than animation progress, so RefreshShield does not
	/// restart a show that is already under way.
	/// </summary>
	private bool showingOrShown;

	private MaterialPropertyBlock materialPropertyBlock;

	private float alpha;

	private float edge = 3f;

	private float previousShield;

	public void Init(HexCellObject _hco)
	{
		hexCellObject = _hco;
		hexCellObject.attributes.OnModifierAdded += OnHcoModifierChangedCb;
		hexCellObject.attributes.OnModifierRemoved += OnHcoModifierChangedCb;
		hexCellObject.OnShieldChanged += OnShieldChangeCb;
		materialPropertyBlock = new MaterialPropertyBlock();
		showingOrShown = false;
		if (hexCellObject.CurrentShield > 0f)
		{
			Show();
		}
		else if (hexCellObject.CurrentShield == 0f)
		{
			base.gameObject.SetActive(false);
		}
		previousShield = hexCellObject.CurrentShield;
	}

	private void OnHcoModifierChangedCb(HcoAttribute _attribute, AttributeModifier<HcoAttribute> _modifier)
	{
		RefreshShield();
	}

	private void UpdateColors()
	{
		Color teamColor = hexCellObject.Team.GetTeamColor();
		// The existing block is read first so other per-renderer properties are kept when these
		// four are written.
		sphereRenderer.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetColor("_EdgeColor", teamColor);
		materialPropertyBlock.SetColor("_Color", ColorExtensions.EDarken(teamColor, 0.75f, 0.125f));
		materialPropertyBlock.SetFloat("_Alpha", alpha);
		materialPropertyBlock.SetFloat("_Edge", edge);
		sphereRenderer.SetPropertyBlock(materialPropertyBlock);
	}

	public void TakeDamage()
	{

        CleanAppearingSequence();
        appearingSequence = DOTween.Sequence();

        // The edge drops to 0.1 and tweens back to 3 over 0.15 s, while the scale pulses from 95%
        // back to full size.
        edge = 0.1f;
		UpdateColors();

		base.transform.localScale = scaleFactor * 0.95f;
        appearingSequence.Append(
            DOTween.To(() => edge,(_edge)=>
		{
			edge = _edge;
			UpdateColors();
		},3f,0.15f));

        appearingSequence.Insert(0f, base.transform.DOScale(scaleFactor, 0.15f));
    }

	public void Show()
	{
		showingOrShown = true;
		CleanAppearingSequence();
        appearingSequence = DOTween.Sequence();

        // The sphere starts transparent at a quarter of its scale; as alpha tweens from 0 to 1
        // over 0.35 s, it also drives autoRotate's speed from 0 to 1.
        base.transform.localScale = scaleFactor * 0.25f;
		alpha = 0f;
		edge = 3f;
		base.gameObject.SetActive(value: true);
        appearingSequence.Append(
		DOTween.To(() => alpha,(_alpha)=>
		{
			alpha = _alpha;
			UpdateColors();
			autoRotate.RotationFactor = _alpha;
		},1f,0.35f));
        appearingSequence.Insert(0f, base.transform.DOScale(scaleFactor, 0.35f));
    }

	public void Hide(bool _cleanBefore = true)
	{
		showingOrShown = false;
		float _insert = 0f;
		if (_cleanBefore)
		{
			CleanAppearingSequence();
            appearingSequence = DOTween.Sequence();
        }
		else
		{
			// Here the scale-up starts where the existing sequence ends; after a hit flash of 0.15
			// s, for example, the fade and the expansion both begin at 0.15 s.
			_insert = appearingSequence.Duration();
		}

        appearingSequence.Append(
		DOTween.To(
		() => alpha,(_alpha) =>
		{
			alpha = _alpha;
			UpdateColors();
			autoRotate.RotationFactor = _alpha;
		},0f, 0.25f));
        appearingSequence.Insert(_insert, base.transform.DOScale(scaleFactor * 1.5f, 0.25f));
        // The object is deactivated only once the fade-out has finished.
        appearingSequence.AppendCallback(() =>
        {
            base.gameObject.SetActive(false);
        });
    }

	private void CleanAppearingSequence()
	{
		// The IsActive check avoids calling Kill on a sequence that has already completed or been
		// killed.
		if (appearingSequence != null && appearingSequence.IsActive())
		{
			appearingSequence.Kill();
		}
		appearingSequence = null;
	}

	private void RefreshShield()
	{
		// An invincible object hides its shield even while it has shield points.
		bool shouldShowShield = hexCellObject.CurrentShield > 0f && !hexCellObject.IsInvincible;
		if (shouldShowShield && !showingOrShown)
		{
			Show();
		}
		else if (!shouldShowShield && showingOrShown)
		{
			Hide();
		}
		// The flash plays only when a positive shield went down. For a drop from 30 to 0, the Hide
		// above is first replaced by TakeDamage's new sequence, and then Hide(false) queues the
		// fade after the flash.
		if (previousShield > 0f && previousShield > hexCellObject.CurrentShield)
		{
			TakeDamage();
			if (hexCellObject.CurrentShield == 0f)
			{
				Hide(_cleanBefore: false);
			}
		}
		// The value is remembered so the next refresh can tell whether the shield went down.
		previousShield = hexCellObject.CurrentShield;
	}

	public void OnShieldChangeCb(HexCellObject _hco)
	{
		RefreshShield();
	}

	private void OnDestroy()
	{
		// Killing the sequence first stops tweens from touching this object after it is destroyed.
		CleanAppearingSequence();
		if (hexCellObject != null)
		{
            hexCellObject.OnShieldChanged -= OnShieldChangeCb;
            hexCellObject.attributes.OnModifierAdded -= OnHcoModifierChangedCb;
            hexCellObject.attributes.OnModifierRemoved -= OnHcoModifierChangedCb;
        }
	}
}
}

/*
 * Asset holding the tuning for ship destruction visuals: the prefab, ranges for random spin, glide
 * and height, the fade and explosion timings, and a probability. Each Random property draws a new
 * value on every read, so a caller that needs one consistent value must read it once.
 */
using System;
using UnityEngine;

namespace CryingSuns.Fight
{
   [CreateAssetMenu(fileName = "Ship Viz Destruction Params", menuName = "Crying Suns/Ship Viz Destruction Params")]
   public class ShipVizDestructionParams : ScriptableObject, IDefinitionSubItem
   {
      [SerializeField] private GameObject destructionPrefab;

      /// <summary>
      /// Each rotation axis is drawn independently between the minimum and the maximum, by default
      /// 0 to 720 degrees.
      /// </summary>
      [SerializeField] private float maxRotationAngle = 720;
      [SerializeField] private float minRotationAngle;

      [SerializeField] private float minGlideDuration = 1.5f;
      [SerializeField] private float maxGlideDuration = 3;
      [SerializeField] private float minGlideDistance = 1;
      [SerializeField] private float maxGlideDistance = 2;
      [SerializeField] private float minHeightVariation = -10;
      [SerializeField] private float maxHeightVariation = 10;
      
      [SerializeField] private float delayBeforeFade = 1;
      [SerializeField] private float explosionDuration = 0.35f;

      /// <summary>
      /// The Range attribute limits this to 0–1 in the inspector.
      /// </summary>
      [SerializeField, Range(0, 1)] private float destructionObjectsProbability = 0.5f;

      public GameObject DestructionPrefab => destructionPrefab;

      public Vector3 RandomGlideRotation => new Vector3(
         UnityEngine.Random.Range(minRotationAngle, maxRotationAngle),
         UnityEngine.Random.Range(minRotationAngle, maxRotationAngle),
         UnityEngine.Random.Range(minRotationAngle, maxRotationAngle)
      );

      public float RandomGlideDistance => UnityEngine.Random.Range(minGlideDistance, maxGlideDistance);

      public float RandomGlideDuration => UnityEngine.Random.Range(minGlideDuration, maxGlideDuration);

      public float RandomHeightVariation => UnityEngine.Random.Range(minHeightVariation, maxHeightVariation);

      public float DelayBeforeFade => delayBeforeFade;

      public float ExplosionDuration => explosionDuration;

      public float DestructionObjectsProbability => destructionObjectsProbability;
   }
}

/*
 * In Awake, assigns the renderer a sprite picked at random from the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryingSuns.Fight
{
	public class SpriteRandomizer : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer spriteRenderer;
		[SerializeField] private List<Sprite> possibleSprites;
		void Awake()
		{
			// The integer Random.Range excludes Count, so every index from 0 to Count-1 can be
			// picked.
			spriteRenderer.sprite = possibleSprites[UnityEngine.Random.Range(0, possibleSprites.Count)];
		}
	}
}

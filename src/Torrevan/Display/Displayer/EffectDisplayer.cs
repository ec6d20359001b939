/*
 * Displayer that hands itself back to the entity controller once duration seconds have passed
 * since OnEnter. A duration of zero or less means it never recycles itself.
 */
using UnityEngine;

namespace Torrevan.Display.Displayer
{
	public class EffectDisplayer : DisplayerBase
	{
		public float duration;
		float elapsed;

		public override void OnEnter()
		{
			base.OnEnter();
			elapsed = 0f;
		}
		private void Update()
		{
			if (duration > 0f)
			{
				elapsed += Time.deltaTime;
				if (elapsed >= duration)
				{
					torrevanWorld.entityController.RecycleDisplayer(this);
				}
			}
		}
	}
}

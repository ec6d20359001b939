/*
 * Calls the entity controller's recycle step each time it updates; DisableAutoCreation keeps the
 * default world setup from creating it.
 */
using Unity.Entities;

namespace Torrevan.ECS {
	[DisableAutoCreation]
	public class RecycleEntitySystem : TorrevanSystem, ILateUpdateSystem {
		protected override void OnUpdate() {
			torrevanWorld.entityController.DoRecycleEntities();
		}
	}
}

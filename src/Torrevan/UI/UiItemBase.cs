/*
 * Base for UI items created by UIMgr. Init runs once: it names the object after the prefab file,
 * then calls InitTransform, OnLanguageChange and OnInitTransformFinish in that order.
 * OnInitTransformFinish sets isInit, so an override must call the base or later Init calls will
 * repeat the setup. SetActive toggles the GameObject and calls OnEnter or OnExit to match.
 */
using System.IO;
using System.Reflection;
using Torrevan.Controller;
using UnityEngine;
using Fenleno.Utils;
using Torrevan.ECS;
using Unity.Entities;

namespace Torrevan.UI
{
	public class UiItemBase : MonoBehaviour
	{
		protected bool isInit = false;
		protected bool isActive = false;
		public string uiItemName;

		private static string PrefabPath
		{
			get
			{
				// Inside this getter the declaring type is always UiItemBase, giving
				// "UI/P_UiItemBase.prefab"; being private, the property is not found by UIMgr's
				// public static lookup.
				var type = MethodBase.GetCurrentMethod()!.DeclaringType;
				return "UI/P_" + type!.Name + ".prefab";
			}
		}
		
		protected static TorrevanWorld TorrevanWorld => WorldMgr.Instance.World;
		protected static EntityManager EntityManager => TorrevanWorld.entityManager;
		
		public virtual bool Init(string prefabPath = "")
		{
			if (isInit)
			{
				return true;
			}
			
			// "UI/P_PanelTip.prefab" names the item and its GameObject "P_PanelTip"; the default
			// empty path gives an empty name.
			uiItemName = Path.GetFileNameWithoutExtension(prefabPath);
			name = uiItemName;

			InitTransform();
			
			OnLanguageChange();
			
			OnInitTransformFinish();

			// Returns true whatever InitTransform returned.
			return true;
		}
		
		protected virtual bool InitTransform()
		{
			return true;
		}

		public virtual void OnInitTransformFinish()
		{
			isInit = true;
		}

		public virtual void OnExit()
		{ }

		public virtual void OnEnter()
		{ }
		
		public bool IsActive => isActive;

		public virtual void SetActive(bool active)
		{
			// `!this` catches a component that Unity has already destroyed, so a late call does
			// nothing.
			if (!this || !gameObject)
			{
				return;
			}
			
			isActive = active;
			gameObject.SetActive(isActive);

			if (isActive)
			{
				OnEnter();
			}
			else
			{
				OnExit();
			}
		}
		
		public virtual void OnLanguageChange()
		{ }
		
		public virtual void SetRenderEnabled(bool enabled)
		{
			gameObject.SetActive(enabled);
		}
	}
}

/*
 * Manages the current scene's UI canvas, scene switching and the list of open popup panels. The
 * canvas is found by the "Canvas" tag, cached, and looked up again after each scene load. Panels
 * load asynchronously through CreateAsync, FindOrCreateTransformAsync and ResMgr. Each
 * AddPanelAsync request takes the next panelIndex, which is recorded as that type's maximum.
 * ClearPopPanel raises a type's clear index, so a panel whose request index is at or below it is
 * closed on arrival instead of opened. Update drops closed or destroyed panels from popPanelList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Fenleno.Utils;
using Torrevan.Data.Config;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace Torrevan.UI
{
	public class UIMgr : Singleton<UIMgr>
	{
		public SceneType curSceneType = SceneType.Null;
		protected Canvas curCanvas;
		protected RectTransform curCanvasRectTransform;
		public Camera canvasCamera;

		public Canvas switchSceneCanvas;
		public GameObject switchSceneCanvasNode;
		
		/// <summary>
		/// Grows by one on every AddPanelAsync call and becomes the loaded panel's layerIndex, so a
		/// higher value means a later request.
		/// </summary>
		protected int panelIndex = 0;

		public void Init(Action callback)
		{
			// Drops any cached canvas so the current scene's canvas is looked up again.
			GetCanvas(true);

			Singleton<ResMgr>.Instance.LoadAsync<GameObject>("UI/P_SwitchSceneCanvas.prefab", (asset, errorMsg, _) =>
			{
				switchSceneCanvasNode = Instantiate(asset, transform);
				switchSceneCanvasNode.transform.localPosition = Vector3.zero;
				switchSceneCanvas = switchSceneCanvasNode.GetComponentInChildren<Canvas>();

				// Without a screen rim the switch-scene canvas is hidden and the callback runs at
				// once. Otherwise the callback waits for the rim panel's load to finish, and runs
				// whether or not the panel loaded.
				if (!UITool.IsNeedScreenFitRim)
				{
					switchSceneCanvasNode.SetActive(false);
					callback?.Invoke();
					return;
				}
				
				// Passing true skips the search in the canvas, so the rim panel is always loaded
				// as a new instance.
				CreateAsync<PanelScreenFitRim>((panel, errorMsg1) =>
				{
					callback?.Invoke();

					if (!panel)
					{
						return;
					}
				
					var switchSceneCanvasTrans = switchSceneCanvas.transform;
					var panelTrans = panel.transform;
					// The rim panel is moved under the switch-scene canvas and given its sorting
					// layer and object layer, so it draws with that canvas rather than the scene
					// canvas.
					panelTrans.SetParent(switchSceneCanvasTrans, false);
					var canvas = panelTrans.GetComponent<Canvas>();
					var switchSceneCanvasComponent = switchSceneCanvasTrans.GetComponent<Canvas>();
					canvas.sortingLayerName = switchSceneCanvasComponent.sortingLayerName;
					Fenleno.Utils.Tool.ChangeLayerRecursively(panelTrans,
						switchSceneCanvasTrans.gameObject.layer);

				}, true, "Null");
			});
			
		}

		public void BroadcastOnInitFinish()
        {
            Broadcast("OnInitFinish");
		}

        public void Broadcast(string message)
        {
			// Calls the named method on every component under the canvas; having no receiver is
			// not an error. curCanvasRectTransform must already be set by GetCanvas.
			curCanvasRectTransform.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
		}

		public void SwitchToFirstScene()
		{
			// Returning early when already on Login keeps the world from being destroyed and the
			// scene from reloading.
			if (SceneManager.GetActiveScene().name == "Login")
			{
				return;
			}

			Singleton<Controller.WorldMgr>.Instance.DestroyCurrentWorld();
			SwitchScene("Login", null);
		}

		public void SwitchToGameScene()
		{
			if (SceneManager.GetActiveScene().name == "ThemeMain")
			{
				return;
			}
			SwitchScene("ThemeMain", () =>
			{
				// The world is initialised only after the new scene has loaded and its canvas has
				// been fetched, and its completion broadcasts OnInitFinish to that canvas.
				Singleton<Controller.WorldMgr>.Instance.Init(BroadcastOnInitFinish);
			});
		}
		
		public string GetSceneName()
		{
			return SceneManager.GetActiveScene().name;
		}

		public void SwitchScene(string sceneName, Action callback = null)
		{
			SceneManager.LoadSceneAsync(sceneName).completed += (action) =>
			{
				// The previous scene's canvas is gone after loading, so the new one is fetched
				// before the callback can use it.
				GetCanvas(true);
				
				callback?.Invoke();
			};
		}

		/// <summary>
		/// Panels that are open, in the order they were opened.
		/// </summary>
		public List<PanelBase> popPanelList = new List<PanelBase>();

        /// <summary>
        /// Per panel type, the latest request index handed out, and the index up to which requests
        /// count as cleared.
        /// </summary>
        protected Dictionary<Type, int> maxPanelIndexMap = new Dictionary<Type, int>();
		protected Dictionary<Type, int> clearPanelIndexMap = new Dictionary<Type, int>();

		private void Update()
		{
			for (int i = 0; i < popPanelList.Count; i++)
			{
				var curPanel = popPanelList[i];
				// An equality check on a Unity object also treats destroyed panels as null, so
				// they are dropped too.
				if (curPanel == null || curPanel.isClosed)
				{
					popPanelList.RemoveAt(i);
					// Stepping back after RemoveAt keeps the next panel, which shifted into slot
					// i, from being skipped.
					i--;
					// A panel is destroyed only when flagged, and only if the object still exists.
					if (curPanel && curPanel.isDestroyWhenRemoved)
					{
						curPanel.Destroy();
					}
				}
			}
		}

		public void ShowTip(TipType tipType)
		{
			var content = Singleton<Controller.WorldMgr>.Instance.World.cfgData.GetTip(tipType);
			ShowTip(content);
		}

		public void ShowTip(string msg, bool isCloseable = true, bool isShowShutterBg = false, float delay = 0, float stayDuration = 1.5f)
		{
			// If a tip is already showing, the new tip gets its own instance instead of reusing
			// that object, and that extra instance is destroyed once it is removed.
			var isSkipFind = HasPopPanel<PanelTip>();
			AddPanelAsync<PanelTip>(null, (panel, errorMsg) =>
			{
				if (!panel)
				{
					return;
				}
				panel.isDestroyWhenRemoved = isSkipFind;
				panel.ShowTip(msg, isCloseable, isShowShutterBg, delay, stayDuration);
			}, false, isSkipFind, false);
		}

		public PanelBase AddPanel(PanelBase panel, bool isAnim = true)
		{
			if (panel != null)
			{
				panel.Open(isAnim);
				popPanelList.Add(panel);
				panel.transform.SetAsLastSibling();
			}

			return panel;
		}
		
		public delegate void CreateCallback<in T>(T asset, string errorMsg);
		public void AddPanelAsync<T>(CreateCallback<T> preOpenCallback = null, CreateCallback<T> postOpenCallback = null, bool isAnim = true, bool isSkipFind = false, bool isReleaseWhenSwitchScene = true) where T:PanelBase
		{
			// An open panel of this type means the object found in the canvas would be the one
			// already in use, so a new instance is loaded instead.
			if (!isSkipFind && HasPopPanel<T>())
			{
				isSkipFind = true;
			}

			var type = typeof(T);
			// Example: with panelIndex at 4, this request gets 5 and the type's max becomes 5. If
			// ClearPopPanel for this type runs before the load finishes, the clear index becomes
			// 5, and the check below (5 > 5) closes the panel instead of opening it.
			panelIndex++;
			var curPanelIndex = panelIndex;
			SetPanelMaxIndex(type, panelIndex);

			CreateAsync<T>((panel, errorMsg) =>
			{
				if (panel)
				{
					panel.layerIndex = curPanelIndex;
					if (panel.layerIndex > GetPanelClearIndex(type))
					{
						// preOpenCallback runs before Open and postOpenCallback after it, so setup
						// can happen before the panel shows.
						preOpenCallback?.Invoke(panel, errorMsg);
						AddPanel(panel, isAnim);
						postOpenCallback?.Invoke(panel, errorMsg);
					}
					else
					{
						//清除过，直接关闭
						panel.OnCloseFinish();
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(errorMsg))
					{
						Debug.LogError("UIMgr.AddPanelAsync errorMsg:" + errorMsg);
					}
					// On a failed load both callbacks still run, with a null panel and the load's
					// error message.
					preOpenCallback?.Invoke(panel, errorMsg);
					postOpenCallback?.Invoke(panel, errorMsg);
				}
				
			}, isSkipFind, isReleaseWhenSwitchScene ? "Any" : "Null");
		}
		
		/// <summary>
		/// Resolves the prefab path for T, finds the object in the canvas or instantiates it there,
		/// and calls Init on the first T found in it or its children. A missing component or an
		/// Init that returns false gives the callback a null item with no error message.
		/// </summary>
		public static void CreateAsync<T>(CreateCallback<T> callback, bool isSkipFind = false, string assetReleaseScene = "Any", ResMgr.AssetReleaseTiming assetReleaseTiming = ResMgr.AssetReleaseTiming.SceneOnExit) where T : UiItemBase
		{
			var prefabPath = GetPrefabPathByType(typeof(T));
			FindOrCreateTransformAsync(prefabPath, (transform, errorMsg) =>
			{
				if (transform == null)
				{
					callback?.Invoke(null, errorMsg);
					return;
				}

				// A transform at zero scale would be invisible, so it is reset to unit scale.
				if (transform.localScale == Vector3.zero)
				{
					transform.localScale = new Vector3(1, 1, 1);
				}
				
				T curBase = transform.GetComponentInChildren<T>();
				
				try
				{
					if (curBase == null || !curBase.Init(prefabPath))
					{
						curBase = null;
					}
				}
				catch (Exception exc)
				{
					Debug.LogError("[UiItemBase] Create " + typeof(T).Name + " Exception:\n" + exc.Message + "\n" + exc.StackTrace);
				}

				callback?.Invoke(curBase, null);
			}, isSkipFind, assetReleaseScene, assetReleaseTiming);
		}

		public static string GetPrefabPathByType(Type type)
		{
			try
			{
				// Only a public static PrefabPath on the type is found; without one the path comes
				// from the type name, e.g. PanelTip gives "UI/P_PanelTip.prefab".
				var propertyInfo = type.GetProperty("PrefabPath", BindingFlags.Public | BindingFlags.Static);
				if (propertyInfo != null)
				{
					return (propertyInfo.GetValue(null) as string);
				}
				else
				{
					return "UI/P_" + type.Name + ".prefab";
				}
			}
			catch (Exception exc)
			{
				Debug.LogError("GetPrefabPathByType exception:" + exc.Message);
			}

			return null;
		}

		public static void FindOrCreateTransformAsync(string prefabPath,
			CreateCallback<Transform> callback, bool isSkipFind = false, string assetReleaseScene = "Any",
			ResMgr.AssetReleaseTiming assetReleaseTiming = ResMgr.AssetReleaseTiming.SceneOnEnter)
		{
			// "UI/P_PanelTip.prefab" gives "P_PanelTip". The name is used both to look up an
			// existing child of the canvas and to rename a new instance, so a later lookup matches
			// it.
			var name = Path.GetFileNameWithoutExtension(prefabPath);
			var canvas = Singleton<UIMgr>.Instance.GetCanvas().transform;
			Transform ret = null;
			if (canvas != null)
			{
				if (!isSkipFind)
				{
					ret = canvas.Find(name);
				}

				if (ret == null)
				{
					Singleton<ResMgr>.Instance.LoadAsync<GameObject>(prefabPath, (asset, errorMsg, _) =>
					{
						if (asset)
						{
							var obj = UnityEngine.Object.Instantiate(asset, canvas);
							ret = obj.transform;
							if (ret)
							{
								ret.gameObject.name = name;
							}
						}
						
						callback?.Invoke(ret, errorMsg);
					}, null, assetReleaseScene, assetReleaseTiming);
				}
				else
				{
					callback?.Invoke(ret, null);
				}
			}
			else
			{
				Debug.LogError("UIMgr.FindOrCreateTransformAsync error, can't find Canvas.");
			}
		}
		
		public Canvas GetCanvas(bool isSetOriginToNull = false)
		{
			if (isSetOriginToNull)
			{
				curCanvas = null;
				curCanvasRectTransform = null;
			}

			// Unity's null check also catches a canvas that was destroyed, for example by a scene
			// change.
			if (!curCanvas || !curCanvas.gameObject)
			{
				var canvasObj = GameObject.FindWithTag("Canvas");
				if (canvasObj)
				{
					curCanvas = canvasObj.GetComponent<Canvas>();
					
					// The canvas camera's viewport is fitted to the screen before the camera is
					// cached.
					UITool.ScreenFitCanvas(curCanvas);
					curCanvasRectTransform = canvasObj.GetComponent<RectTransform>();

					canvasCamera = curCanvas.worldCamera;
				}
			}
            
			return curCanvas;
		}

		public Vector2 ConvertViewPortToCanvasPosition(Vector3 viewPortPos)
		{
			if (curCanvasRectTransform)
			{
				Vector2 canvasSize = curCanvasRectTransform.sizeDelta;
				// Viewport coordinates run from 0 to 1 and the canvas origin is its center: (0.75,
				// 0.5) on a 1080×1920 canvas gives (270, 0).
				viewPortPos.x = (viewPortPos.x - .5f) * canvasSize.x;
				viewPortPos.y = (viewPortPos.y - .5f) * canvasSize.y;

				return viewPortPos;
			}
			else
			{
				Debug.LogError("ConvertViewPortPositionToUiPosition error, rectTransform not set yet");
				return (Vector2.zero);
			}
		}

		public Vector2 ConvertWorldToCanvasPosition(Vector3 worldPos, Camera camera = null)
		{
			if (!camera)
			{
				camera = Camera.main;
			}

			var viewPortPoint = camera.WorldToViewportPoint(worldPos);
			// The viewport point's z is dropped when the result becomes a Vector2.
			return ConvertViewPortToCanvasPosition(viewPortPoint);
		}

		public bool HasPopPanel<T>() where T : PanelBase
		{
			return GetPopPanel<T>() != null;
		}

		public T GetPopPanel<T>() where T : PanelBase
		{
			for (int i = 0; i < popPanelList.Count; i++)
			{
				var panel = popPanelList[i];
				// Returns the first match in opening order; the `is` test also matches subclasses
				// of T.
				if (panel is T)
				{
					return (T)panel;
				}
			}
			return null;
		}
		
		public int GetPopPanelCount<T>() where T : PanelBase
		{
			var count = 0;
			for (int i = 0; i < popPanelList.Count; i++)
			{
				if (popPanelList[i] is T) count++;
			}
			return count;
		}

		public void ClearTip()
		{
			ClearPopPanel(false, typeof(PanelTip));
		}
		
		public void ClearPopPanel(bool isClearAllPanel, Type type = null, SceneType checkClearSceneType = SceneType.Null)
		{
			for (var i = 0; i < popPanelList.Count; i++)
			{
				var curPanel = popPanelList[i];
				if (curPanel != null)
				{
					// Unlike GetPopPanel, a type filter here matches the exact type only, not
					// subclasses.
					if (isClearAllPanel || (type != null && curPanel.GetType() == type))
					{
						// With no type given, each panel's own type gets its clear index raised.
						var curType = type ?? curPanel.GetType();
						if (curPanel.layerIndex > GetPanelClearIndex(curType))
						{
							SetPanelClearIndex(curType, curPanel.layerIndex);
						}
						// Panels are closed without animation. Update removes them from the list
						// later, because Close only marks them.
						curPanel.Close(false);
						if (isClearAllPanel)
						{
							curPanel.isDestroyWhenRemoved = true;
						}
					}
				}
			}

			{
				// Also covers panels still loading. With a null type, the max index is panelIndex,
				// the clear index -1, and Set applies the max to every type that asked for a panel.
				var maxIndex = GetPanelMaxIndex(type);
				var clearIndex = GetPanelClearIndex(type);
				if (maxIndex > clearIndex)
				{
					SetPanelClearIndex(type, maxIndex);
				}
			}
		}
		
		public void SetPanelMaxIndex(Type type, int index)
		{
			if (type == null)
			{
				// The keys are copied first so the dictionary is not changed while its keys are
				// being enumerated.
				foreach (var key in new List<Type>(maxPanelIndexMap.Keys))
				{
					maxPanelIndexMap[key] = index;
				}
			}
			else if (maxPanelIndexMap.ContainsKey(type))
			{
				maxPanelIndexMap[type] = index;
			}
			else
			{
				maxPanelIndexMap.Add(type, index);
			}
		}

		public int GetPanelMaxIndex(Type type)
		{
			if (type == null)
			{
				return panelIndex;
			}
			// An unseen type is stored with -1, below any request index, which starts at 1.
			if (!maxPanelIndexMap.TryGetValue(type, out var index))
			{
				index = -1;
				maxPanelIndexMap.Add(type, index);
			}

			return index;
		}

		public void SetPanelClearIndex(Type type, int index)
		{

			if (type == null)
			{
				// The null case covers only types that have requested a panel, found through the
				// max-index map, and gives each of them the same clear index.
				foreach (var key in new List<Type>(maxPanelIndexMap.Keys))
				{
					clearPanelIndexMap[key] = index;
				}
			}
			else if (clearPanelIndexMap.ContainsKey(type))
			{
				clearPanelIndexMap[type] = index;
			}
			else
			{
				clearPanelIndexMap.Add(type, index);
			}
		}

		public int GetPanelClearIndex(Type type)
		{
			if (type == null)
			{
				// The null case always returns -1, so after any request the null-type max
				// (panelIndex) exceeds it and the clear is applied.
				return -1;
			}
			if (!clearPanelIndexMap.TryGetValue(type, out var index))
			{
				index = -1;
				clearPanelIndexMap.Add(type, index);
			}

			return index;
		}
		
		public readonly EventCenter<UIEvent> eventCenter = new EventCenter<UIEvent>();
	}
}

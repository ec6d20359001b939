/*
 * Saves and loads the player's state as one JSON object that every ISerializeSystem in the world
 * writes into and reads from. The object is compressed into a file named after the world mode
 * under persistentDataPath. Init loads that file, or an empty object when none exists, so every
 * serializing system still goes through Deserialize. Saving happens every 120 seconds of update
 * time, on pause and on quit. The class also wraps PlayerPrefs with mode-prefixed keys. CleanUp
 * wipes both stores and blocks all later saves and SetString calls.
 */
using System.IO;
using Unity.Entities;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Fenleno;
using Fenleno.Utils;
using Application = UnityEngine.Application;

namespace Torrevan.ECS {
	public class PersistentStorageSystem : TorrevanSystem, IApplicationLifecycleListener {
		private bool isDebug = false;
		//清除数据后跳过保存 否则会无限保存
		private bool skipSaveFlag;

		string PlayerDataFilePath => $"{Application.persistentDataPath}/{torrevanWorld.mode.ToString()}.data";
		private float elapsed;

		public void Init() {
			LoadPlayerData();
		}

		protected override void OnUpdate() {
			elapsed += UnityEngine.Time.deltaTime;
			// SavePlayerData resets elapsed even when saving is skipped, so the 120-second count
			// starts again after each attempt.
			if (elapsed >= 120) {
				SavePlayerData();
			}
		}


		/// <summary>
		/// Only the pause direction saves; resuming does nothing.
		/// </summary>
		public void OnApplicationPause(bool pauseStatus) {
			if (pauseStatus) {
				SavePlayerData();
			}
		}

		public void OnApplicationQuit() {
			SavePlayerData();
		}
		
		private string SerializePlayerData() {
			var jsonObject = new JObject();
			var systems = World.Systems;
			foreach (var system in systems) {
				if (system is ISerializeSystem serializeSystem) {
					serializeSystem.Serialize(jsonObject);
				}
			}

			return jsonObject.ToString();
		}

		private void DeserializePlayerData(string jsonString) {
			var jsonObject = JObject.Parse(jsonString);
			var systems = World.Systems;
			foreach (var system in systems) {
				if (system is ISerializeSystem serializeSystem) {
					serializeSystem.Deserialize(jsonObject);
				}
			}
		}

		//2分钟存一次
		public void SavePlayerData() {
			elapsed = 0;
			if(skipSaveFlag) return;
			var jsonString = SerializePlayerData();
			if(isDebug) Debug.Log($"SavePlayerData path:{PlayerDataFilePath} content:\n{jsonString}");
			byte[] bytes = DataTool.CompressAndEncodeStringIntoBytes(jsonString);
			File.WriteAllBytes(PlayerDataFilePath, bytes);
		}

		private void LoadPlayerData() {
			if (File.Exists(PlayerDataFilePath)) {
				var str = DataTool.DecodeAndDecompressBytesIntoString(File.ReadAllBytes(PlayerDataFilePath));
				if(isDebug) Debug.Log($"LoadPlayerData:{str}");
				DeserializePlayerData(str);
			} else {
				// An empty object still reaches every system, which lets each one start from its
				// own defaults.
				DeserializePlayerData("{}");
			}
		}
		

		//自动为key加上模式 不同模式通过对应字符串进行区分
		private string HandleKey(string key, bool appendWorldEnum=true) {
			// Example: in mode M, "gold" becomes "M_gold", while "M_gold" is left as it is. The
			// key then goes through DataTool.HandleKey.
			if (appendWorldEnum && !key.StartsWith(torrevanWorld.mode.ToString())) {
				key = $"{torrevanWorld.mode.ToString()}_{key}";
			}
			return DataTool.HandleKey(key);
		}
		
		public void SetString(string key, string value, bool appendWorldEnum=true) {
			if(skipSaveFlag) return;
			key = HandleKey(key, appendWorldEnum);
			PlayerPrefs.SetString(key, value);
			PlayerPrefs.Save();
		}

		public string GetString(string key, string defaultValue = "", bool appendWorldEnum=true) {
			key = HandleKey(key, appendWorldEnum);
			return PlayerPrefs.GetString(key, defaultValue);
		}

		/// <summary>
		/// skipSaveFlag is never cleared here, so saving stays off for the rest of this instance.
		/// </summary>
		public void CleanUp() {
			var path = PlayerDataFilePath;
			if (File.Exists(path)) {
				File.Delete(path);
			}
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
			skipSaveFlag = true;
		}
		
	}
}

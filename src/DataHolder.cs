/*
 * Singleton that loads the game's scriptable data assets and debug-panel prefabs once and reports
 * completion through a promise. LoadData fetches the psdk, sound, general, default-general and
 * statistics data from resources, runs CopyFrom to fill general data from the default asset, and
 * loads the HUD prefabs. After the first call DataInitialized is set, so later calls resolve at
 * once. LoadDataFromJson overwrites an existing object's fields from a JSON string.
 */
using UnityEngine;
using RSG;

namespace ObroVik
{
	public class DataHolder : Singleton<DataHolder>
	{
		bool dataInitialized = false;
        public string buildVersion = string.Empty;
		public ScriptableSounds soundsData;
		public ScriptableGeneralData defautlGeneralData;
		public ScriptableGeneralData generalData;
		public ScriptablePsdkData psdkData;
		public ScriptableStatistics statisticsData;

		public GameObject headerPrefab;
		public GameObject paramFreePrefab;
		public GameObject paramTogglePrefab;
		public GameObject paramVector2Prefab;
		public GameObject paramVector3Prefab;
		public GameObject paramFloatRangePrefab;
		public GameObject paramIntRangePrefab;

		public bool loadFromFile;
		public bool isDebugMode;

		public bool DataInitialized
		{
			get { return dataInitialized; }
			set { dataInitialized = value; }
		}

		public bool Ready
        {
			get;
			private set;
        }

		public static bool IsTutorialActive
		{
			// With no stored value this defaults to true, so the tutorial counts as active on a
			// first run.
			get { return TTPlayerPrefs.GetBool("flipside_tutorial_active", true); }
			set { TTPlayerPrefs.SetBool("flipside_tutorial_active", value); }
		}

		const string versionFormat = "v{0}/";

		public enum DataSource
        {
			PSDK,
			Default
		}

		/// <summary>
		/// Assigns the inherited pathToResource field once, when the type is first used.
		/// </summary>
		static DataHolder()
		{
			pathToResource = GetPath ();
		}

		protected static string GetPath()
		{
			return  "DataHolder";
		}

	
		public IPromise LoadData(string version = "1.0")
		{
			Promise res = new Promise();
			// Repeat calls return an already resolved promise and load nothing again.
			if (DataInitialized)
            {
				res.Resolve();
				return res;
            }

			DataSource source = DataSource.Default;

			Debug.Log("DataHolder LoadData");

			psdkData = TTResourceLoader.GetData<ScriptablePsdkData>("PsdkData");
			psdkData.SetUrls();
			soundsData = TTResourceLoader.GetData<ScriptableSounds>("SoundsData");
			defautlGeneralData = TTResourceLoader.GetData<ScriptableGeneralData>("GeneralDataDefault");
			generalData = TTResourceLoader.GetData<ScriptableGeneralData>("GeneralData");
			// Runs only after both general-data assets are loaded, because CopyFrom reads
			// defautlGeneralData into generalData.
			generalData.CopyFrom(defautlGeneralData);
			statisticsData = TTResourceLoader.GetData<ScriptableStatistics>("StatisticsData");


			headerPrefab = TTResourceLoader.GetHudPrefab("HeaderPanel");
			paramFreePrefab = TTResourceLoader.GetHudPrefab("FreeParamPanel");
			paramTogglePrefab = TTResourceLoader.GetHudPrefab("ToggleParamPanel");
			paramVector2Prefab = TTResourceLoader.GetHudPrefab("Vector2Panel");
			paramVector3Prefab = TTResourceLoader.GetHudPrefab("Vector3Panel");
			paramFloatRangePrefab = TTResourceLoader.GetHudPrefab("FloatRangePanel");
			paramIntRangePrefab = TTResourceLoader.GetHudPrefab("IntRangePanel");

			switch (source)
            {
				case DataSource.PSDK:
                    {
						psdkData = PSDKWrapper.LoadObjFromPSDK<ScriptablePsdkData>(psdkData, "PsdkData");
						psdkData.SetUrls();
						defautlGeneralData = PSDKWrapper.LoadObjFromPSDK<ScriptableGeneralData>(defautlGeneralData, "GeneralDataDefault");
						statisticsData = PSDKWrapper.LoadObjFromPSDK<ScriptableStatistics>(statisticsData, "StatisticsData");
						Ready = true;
                    }
                    break;

				case DataSource.Default:
                    {
						Ready = true;
                    }
                    break;
            }

            // Both switch cases set Ready, so rejection happens only if the chosen source leaves
            // it false.
            if (!Ready)
            {
				res.Reject(new System.Exception("data not ready"));
            }
            else
            {
				res.Resolve();
            }

			Debug.Log("DataHolder LoadData complete");
			// This flag is set even after a rejection, so a later call resolves without retrying.
			DataInitialized = true;
			return res;
		}

		/// <summary>
		/// Returns false for null or empty JSON and for any exception from FromJsonOverwrite, which
		/// is logged; otherwise it returns true. Fields absent from the JSON keep their current
		/// values.
		/// </summary>
		public static bool LoadDataFromJson(object objectToOverwrite, string strJson)
		{
			if (string.IsNullOrEmpty (strJson))
			{
				return false;
			}
			try
			{
				JsonUtility.FromJsonOverwrite( strJson, objectToOverwrite );
			}
			catch (System.Exception ex)
			{
				Debug.LogError( ex.Message );
				return false;
			} 
			return true;
		}
	}
}

/*
 * Scene singleton, loaded from a resource prefab, that holds the script configuration asset and
 * builds its lookup tables on Awake.
 */
using BeauUtil;
using UnityEngine;

namespace dralavex {
    [ResourcePrefab("Singletons/PythonReferences")]
    public class PythonReferences : Singleton<PythonReferences> {
		[SerializeField] private PythonScriptConfigurables m_StageData = null;
		public PythonScriptConfigurables scriptData => m_StageData;

		protected override void Awake() {
            base.Awake();
		    scriptData.Init();
		}
	}
}

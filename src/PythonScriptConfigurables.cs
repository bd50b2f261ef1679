/*
 * ScriptableObject asset holding the Python script system's config, stage list and callback list,
 * and building lookup tables from them when Init is called.
 */
using System.Collections.Generic;
using System.Linq;
using BeauPools;
using UnityEngine;
using BeauUtil;
using Debug = UnityEngine.Debug;

namespace dralavex {
	[CreateAssetMenu(menuName = "Lorbetor/Python/ScriptConfig")]
	public class PythonScriptConfigurables : ScriptableObject, IScriptingConfig {
		[SerializeField] PythonScriptSystem.Config m_Config = PythonScriptSystem.Config.Default;
		[SerializeField] PythonScriptSystem.Stage[] m_Stages = new PythonScriptSystem.Stage[0];
		[SerializeField] PythonScriptSystem.Callback[] m_Callbacks = new PythonScriptSystem.Callback[0];

		[SerializeField, ReadOnly] private string m_TemplateScript;

		public PythonScriptSystem.Config config => m_Config;
		/// <summary>
		/// These three tables stay null until Init runs.
		/// </summary>
		public IReadOnlyDictionary<PythonScriptSystem.StageId, PythonScriptSystem.Stage> stageTable { get; private set; }
		public IReadOnlyDictionary<PythonScriptSystem.CallbackId, PythonScriptSystem.Callback> callbackTable { get; private set; }
		public IReadOnlyDictionary<PythonScriptSystem.StageId, PythonScriptSystem.CallbackId> callbackFromStage { get; private set; }

		public string templateContents => m_TemplateScript;

		/// <summary>
		/// ToDictionary throws on duplicate keys, so stage ids, callback ids and the stage each
		/// callback names must all be unique; a second callback on the same stage makes Init throw.
		/// </summary>
		public void Init() {
			stageTable = m_Stages.ToDictionary(s => s.id, s => s);
			callbackTable = m_Callbacks.ToDictionary(s => s.id, s => s);
			callbackFromStage = m_Callbacks.ToDictionary(s => s.stage, s => s.id);
		}
		
	}
}

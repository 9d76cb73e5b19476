using Cysharp.Threading.Tasks;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace OS
{
    public abstract class SceneBootstrappable : SerializedMonoBehaviour
    {
        /// <summary>
        /// Lists the scene types this object bootstraps; one instance may serve several scenes.
        /// </summary>
        public abstract DESceneType[] GetTargetScenes();

        /// <summary>
        /// Handles initialization of the game, loading addressables, player data, or anything around lifecycle
        /// </summary>
        public abstract UniTask Initialize();
    }
}

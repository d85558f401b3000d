/*
 * Generic base for a MonoBehaviour that should exist once per type and survive scene loads. In
 * Awake, a component keeps itself only when it is the single instance found. It then stores itself
 * in the static field and marks its GameObject DontDestroyOnLoad; other copies destroy only their
 * component. Instance falls back to a scene search when the field is empty. Dispose clears the
 * field and destroys the GameObject, and a flag makes it run only once.
 */
using System;
using UnityEngine;

namespace Fentevia.VCAppBase
{
    /// <summary>
    /// 複数になりうるクラスについてはこれを使って管理する;
    /// </summary>
    public class DontDestroySingletonMonoBehaviour<T> : MonoBehaviour, IDisposable where T : DontDestroySingletonMonoBehaviour<T>
    {
        /// <summary>
        /// A static field belongs to each closed generic type, so every T has its own slot.
        /// </summary>
        protected static T _instance;

        private bool _isDisposed = false;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The lazy lookup covers access before Awake has stored the instance or after
                    // Dispose cleared it. If no object of this type is in the scene, it stays null
                    // and a warning is logged.
                    _instance = (T)FindObjectOfType(typeof(T));

                    if (_instance == null)
                    {
                        Debug.LogWarning(typeof(T) + "is nothing");
                    }
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            // アタッチされているオブジェクトの取得
            T[] objList = FindObjectsOfType<T>();
            if (objList.Length > 1)
            {
                Debug.LogWarning("Singleton Error: Several instances exist. " + typeof(T));
                Destroy(this);
                return;
            }

            if (objList.Length == 1 && objList[0] != this)
            {
                Debug.LogWarning("Singleton Error: Already attached to " + objList[0].name);
                Destroy(this);
                return;
            }

            _instance = objList[0];
            // DontDestroyOnLoad keeps the whole GameObject, not just this component, across scene
            // loads.
            DontDestroyOnLoad(gameObject);
        }

        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _instance = null;
            // The flag is set before Destroy so that OnDestroy, which this destruction triggers,
            // does not call Dispose a second time.
            _isDisposed = true;
            Destroy(this.gameObject);
        }
      
        /// <summary>
        /// Runs Dispose when the instance is destroyed some other way, so _instance is cleared; a
        /// duplicate that destroys itself in Awake leaves the instance and its own GameObject.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (!_isDisposed && _instance == this)
            {
                Dispose();
            }
        }
    }
}

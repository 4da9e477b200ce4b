/*
 * Lets code that is not a MonoBehaviour start and stop Unity coroutines. All of them run on one
 * lazily created Coroutiner GameObject.
 */
using UnityEngine;
using System.Collections;

namespace Velverix.Utilities
{
    public class Coroutiner : MonoBehaviour
    {
        private static Coroutiner s_instance = null;

        /// <summary>
        /// The instance is created on first access, and again if the previous one has been
        /// destroyed.
        /// </summary>
        private static Coroutiner Instance
        {
            get
            {
                if(s_instance == null)
                {
                    s_instance = new GameObject("Coroutiner").AddComponent<Coroutiner>();
                }
                return s_instance;
            }
        }

        /// <summary>
        /// The string overloads use Unity's by-name coroutine lookup. StopRoutine(string) only
        /// stops coroutines that were started by name.
        /// </summary>
        public static Coroutine StartRoutine(string methodName)
        {
            return Instance.StartCoroutine(methodName);
        }

        public static Coroutine StartRoutine(string methodName, object value)
        {
            return Instance.StartCoroutine(methodName, value);
        }

        public static Coroutine StartRoutine(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        public static void StopRoutine(string methodName)
        {
            Instance.StopCoroutine(methodName);
        }

        public static void StopAllRoutines()
        {
            Instance.StopAllCoroutines();
        }
    }
}

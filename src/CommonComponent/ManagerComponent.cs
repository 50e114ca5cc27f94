using UnityEngine;

namespace CommonComponent
{
    /// <summary>
    /// A manager that the scene holds once; Instance finds it in the scene the first time it is asked for.
    /// </summary>
    public class ManagerComponent<T> : MonoBehaviour where T : ManagerComponent<T>
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                }
                return instance;
            }
        }
    }
}

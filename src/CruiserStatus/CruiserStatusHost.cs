/*
 * Keeps one persistent GameObject that carries the dashboard GUI across scene loads. Create builds
 * it, Awake enforces a single instance and adds the GUI, and EnsureExists rebuilds either piece if
 * it has been destroyed. Each scene load hides the dashboard and cancels any drag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CruiserStatus
{
    public class CruiserStatusHost : MonoBehaviour
    {
        public static CruiserStatusHost Instance;

        private DashboardGUI dashboardGUI;

        /// <summary>
        /// AddComponent runs Awake before returning, so Instance and the GUI are already set when
        /// the assignment below happens.
        /// </summary>
        public static void Create()
        {
            if (Instance != null)
            {
                return;
            }

            GameObject hostObject = new GameObject("CruiserStatus_Host");

            Object.DontDestroyOnLoad(hostObject);

            Instance = hostObject.AddComponent<
                CruiserStatusHost
            >();
        }

        private void Awake()
        {
            // A second host destroys itself; its OnDestroy leaves Instance alone because Instance
            // does not point to it.
            if (Instance != null &&
                Instance != this)
            {
                CruiserStatusPlugin.Log?.LogWarning(
                    "Duplicate CruiserStatus Host detected. Destroying duplicate."
                );

                Destroy(gameObject);
                return;
            }

            Instance = this;

            DontDestroyOnLoad(gameObject);

            SceneManager.sceneLoaded +=
                OnSceneLoaded;

            CreateDashboardGUI();
        }

        private void OnSceneLoaded(
            Scene scene,
            LoadSceneMode mode
        )
        {
            CruiserStatusState.Hide();
            DashboardDragController.CancelDrag();
        }

        private void CreateDashboardGUI()
        {
            if (dashboardGUI != null)
            {
                return;
            }

            dashboardGUI =
                gameObject.AddComponent<
                    DashboardGUI
                >();
        }

        public static void EnsureExists()
        {
            if (Instance == null)
            {
                CruiserStatusPlugin.Log?.LogWarning(
                    "CruiserStatus Host missing. Recreating."
                );

                Create();
                return;
            }

            if (Instance.dashboardGUI == null)
            {
                CruiserStatusPlugin.Log?.LogWarning(
                    "DashboardGUI missing. Recreating."
                );

                Instance.CreateDashboardGUI();
            }
        }

        /// <summary>
        /// Unsubscribes from scene loads and clears the shared drag and visibility state; only the
        /// registered host clears Instance.
        /// </summary>
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -=
                OnSceneLoaded;

            DashboardDragController.CancelDrag();

            CruiserStatusState.Hide();

            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}

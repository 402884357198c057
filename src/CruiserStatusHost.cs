/*
 * Keeps one persistent GameObject that survives scene loads and carries the DashboardGUI
 * component. Create and Awake both enforce a single Instance. On each scene load and on
 * destruction, the host hides the dashboard and cancels any drag. EnsureExists, called from the
 * HUD patches, rebuilds the host or its GUI component if either has gone missing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CruiserStatusHost : MonoBehaviour
{
    public static CruiserStatusHost Instance;

    private DashboardGUI dashboardGUI;

    /// <summary>
    /// AddComponent runs Awake immediately, which sets Instance, registers the scene hook and adds
    /// the GUI.
    /// </summary>
    public static void Create()
    {
        if (Instance != null)
            return;

        GameObject host = new GameObject("CruiserStatus_Host");

        DontDestroyOnLoad(host);

        Instance = host.AddComponent<CruiserStatusHost>();
    }

    private void Awake()
    {
        // A second host destroys itself, so only one sceneLoaded handler and one GUI exist.
        if (Instance != null && Instance != this)
        {
            CruiserStatusPlugin.Log?.LogWarning("Duplicate CruiserStatus Host detected. Destroying duplicate.");
            Destroy(gameObject);
            return;
        }

        Instance = this;

        DontDestroyOnLoad(gameObject);

        SceneManager.sceneLoaded += OnSceneLoaded;

        CreateDashboardGUI();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        CruiserStatusState.Hide();
        DashboardDragController.CancelDrag();
    }

    private void CreateDashboardGUI()
    {
        if (dashboardGUI != null)
            return;

        dashboardGUI = gameObject.AddComponent<DashboardGUI>();
    }

    public static void EnsureExists()
    {
        if (Instance == null)
        {
            CruiserStatusPlugin.Log?.LogWarning("CruiserStatus Host missing. Recreating.");
            Create();
            return;
        }

        if (Instance.dashboardGUI == null)
        {
            CruiserStatusPlugin.Log?.LogWarning("DashboardGUI missing. Recreating.");
            Instance.CreateDashboardGUI();
        }
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the static event from calling into this destroyed object.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        DashboardDragController.CancelDrag();
        CruiserStatusState.Hide();

        if (Instance == this)
            Instance = null;
    }
}

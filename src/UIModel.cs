/*
 * Loads a prefab asynchronously through SceneModel.sceneAssetMgr and puts the instance under this
 * object. It applies rotation and scale and adds UI sorting from topWidget and RQAdd. The destroy
 * and init flags keep the async load and destruction in step, so the resource is released once.
 * setCustomModel supplies a ready model instead, and play shows a model that was held back.
 */
using UnityEngine;

public class UIModel : IxleVoMonoBehaviour {
    public string PrefabPath = string.Empty;
    public bool AwakePlay = true;
    public int RQAdd = 1;
    public float Scale = 1;
    public UIWidget topWidget = null;
    public Vector3 Euler = Vector3.zero;

    private bool m_isDestroy = false;
    private bool m_isInit = false;
    private bool m_isRun = false;
    private GameObject m_go;
    public override void _Awake()
    {
        // Moves the object 200 units forward in local z on every Awake, before loading starts.
        transform.localPosition += new Vector3(0,0,200);
        if (PrefabPath != string.Empty)
        {
            SceneModel.sceneAssetMgr.getResource(PrefabPath, (UnityEngine.Object obj) =>
            { 
                // A load that finishes after destruction releases the resource at once and creates
                // no instance.
                if (m_isDestroy)
                {
                    SceneModel.sceneAssetMgr.release(PrefabPath);
                    return;
                }
                m_isInit = true;
                m_go = GameObject.Instantiate(obj as GameObject) as GameObject;
                initModel();

            }, null, false);
        }
    }

    public override void _OnDisable()
    {
        base._OnDisable();
    }

    void initModel()
    {
        m_go.transform.parent = gameObject.transform;
        m_go.transform.localPosition = Vector3.zero;
        m_go.transform.localEulerAngles = Euler;
        // Multiplies the prefab's own scale; for example, a prefab scale of 2 with Scale 0.5 gives
        // 1.
        m_go.transform.localScale *= Scale;
        if (Scale != 1)
        {
            UtilsGame.setParticelScale(m_go, Scale);
        }

        UISortBehaviour sortBehaviour = m_go.GetComponent<UISortBehaviour>();
        if (sortBehaviour == null)
        {
            sortBehaviour = m_go.AddComponent<UISortBehaviour>();
        }
        sortBehaviour.init(topWidget, RQAdd);
        // m_isRun covers play being called before the async load finished, so the model still
        // shows.
        if (!AwakePlay && !m_isRun)
        {
            m_go.SetActive(false);
        }
    }

    public override void _OnEnable()
    {
        base._OnEnable();
    }

    /// <summary>
    /// Leaves m_isInit untouched, so a custom model alone does not lead to a PrefabPath release on
    /// destroy.
    /// </summary>
    public void setCustomModel(GameObject model, bool isStart)
    {
        m_go = model;
        m_isRun = isStart;
        initModel();
    }

    public void play()
    {
        m_isRun = true;
        if (m_go != null)
        {
            m_go.SetActive(true);
        }
    }

    public override void _OnDestroy()
    {
        m_isDestroy = true;
        // Releases only if the prefab load actually completed.
        if (m_isInit && PrefabPath != string.Empty)
        {
            SceneModel.sceneAssetMgr.release(PrefabPath);
        }
    }
}

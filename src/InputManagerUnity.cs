/*
 * Scene component that owns an InputManager, creates it in Start with the configuration set on the
 * component, and calls its Update once per Unity frame. The Instance accessor finds the component
 * in the scene, or instantiates it from a Resources prefab.
 */
using UnityEngine;

public class InputManagerUnity : MonoBehaviour
{
    private InputManager m_inputManager;

    public InputManager InputManager
    {
        get { return m_inputManager;  }
    }

    /// <summary>
    /// Passed to the InputManager by reference, so changes made later to this object reach the live
    /// manager.
    /// </summary>
    public InputManager.InputConfiguration m_inputConfiguration = new InputManager.InputConfiguration();

    static InputManagerUnity m_instance = null;
    public static InputManagerUnity Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = FindObjectOfType(typeof(InputManagerUnity)) as InputManagerUnity;
                if(m_instance == null)
                {
                    GameObject newInputManager = Instantiate(Resources.Load("Prefabs/InputManagerUnity")) as GameObject;
                    m_instance = newInputManager.GetComponent<InputManagerUnity>();
                    // Called by hand so the InputManager exists at once; the null check in Start
                    // stops Unity's own later Start call from replacing it.
                    m_instance.Start();
                }
            }
            return m_instance;
        }
    }

	public void Start ()
    {
        if(m_inputManager == null)
        {
            m_inputManager = new InputManager();
            m_inputManager.Initialize(m_inputConfiguration);
        }
    }
	
	public void Update ()
    {
	    if(m_inputManager != null)
        {
            m_inputManager.Update();
        }
	}
}

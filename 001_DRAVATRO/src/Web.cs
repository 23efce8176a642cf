/*
 * Provides a web that, after Setup, follows a transform every frame and may keep orbiting its end
 * point. Setup also sets the animator's length float from the play mode. Each web subscribes in
 * Start so that it returns itself to the pool when the game starts.
 */
using UnityEngine;
using DRAVATRO;

public class Web : MonoBehaviour
{
    private Animator m_Animator = null;
    private Transform m_LookAt = null;
    private bool m_Rotate = false;

    public Transform m_EndPoint;
    public Animator WebAnimator { get { return m_Animator; } }

    void Awake()
    {
        m_Animator = GetComponentInChildren<Animator>();
    }
	// Use this for initialization
	void Start ()
    {
        GameplayManager.Instance.OnGameStart += PoolObject;
    }

    private void OnDestroy()
    {
        if (GameplayManager.Exists())
        {
            GameplayManager.Instance.OnGameStart -= PoolObject;
        }
    }

    // Update is called once per frame
    void Update ()
    {
		if (m_LookAt == null)
		{
			return;
		}

		transform.position = m_LookAt.position;
		if (m_Rotate)
		{
			// Orbits the end point about world left at 25 degrees per second.
			transform.RotateAround(m_EndPoint.position, Vector3.left, 25.0f * Time.deltaTime);
		}
    }

    public void Setup(Transform i_Transform, float i_Angle, bool i_Rotate, bool i_InAnim = false)
    {
		if (i_InAnim)
		{
			// The in-animation first sets a 25-degree roll and then turns about up instead of
			// right.
			transform.localRotation = Quaternion.Euler(0, 0, 25);
		}
		transform.RotateAround(m_EndPoint.position, i_InAnim ? Vector3.up : Vector3.right, i_Angle);
        m_LookAt = i_Transform;
        m_Rotate = i_Rotate;
        m_Animator.ResetTrigger("OUT");

        // Length float: 2 in boss mode, 1 while the first character is in a cutscene, otherwise 0.
        if (LevelManager.Instance.PlayMode == LevelManager.ePlayMode.BOSS)
        {
            m_Animator.SetFloat("Lenght", 2);
        }
        else if(LevelManager.Instance.Characters[0].IsInCutscene)
        {
            m_Animator.SetFloat("Lenght", 1);
        }
        else
        {
            m_Animator.SetFloat("Lenght", 0);
        }
		
	}

    public void WebOutAnimSetup()
    {
        // Stops Update from moving or rotating the web.
        m_LookAt = null;
        m_Rotate = false;
    }

    public void SetTrigger(string i_Trigger)
    {
        if (i_Trigger == "OUT")
        {
            // OUT stops the orbit before the trigger is set; the follow continues until
            // WebOutAnimSetup.
            m_Rotate = false;
        }

        m_Animator.SetTrigger(i_Trigger);
    }

   public void PoolObject()
    {
        PoolManager.Instance.PoolObject(gameObject);
    }

}

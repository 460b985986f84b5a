using UnityEngine;

public class RotateObject : MonoBehaviour
{
    /// <summary>
    /// true 면 오른쪽으로 돈다.
    /// false 면 왼쪽으로 돈다.
    /// </summary>
    public bool rotateRight = false;

    /// <summary>
    /// 회전 속도
    /// </summary>
    public float rotateSpeed = 0.6666667f;

    GameObject cachedGameObject;
    /// <summary>
    /// Cache gameObject
    /// </summary>
    public GameObject CachedGameObject
    {
        get
        {
            // Return cached value
            if (cachedGameObject == null)
            {
                cachedGameObject = gameObject;
            }
            return cachedGameObject;
        }
    }
    
    Transform cachedTransform;
    /// <summary>
    /// Cache transform
    /// </summary>
    public Transform CachedTransform
    {
        get
        {
            // Return cached value
            if (cachedTransform == null)
            {
                cachedTransform = transform;
            }
            return cachedTransform;
        }
    }

    /// <summary>
    /// The caches are filled in Awake, and the getters refill them if they are still null.
    /// </summary>
    void Awake()
    {
        // Cache components
        cachedGameObject = this.gameObject;
        cachedTransform = this.transform;
    }

	void OnEnable()
    {
	}

    void OnDisable()
    {
    }
	
	// Update is called once per frame
	void Update()
    {
        // rotateSpeed is in turns per second. The default 0.6666667 gives 240 degrees per second,
        // one turn in 1.5 seconds, independent of frame rate.
        float angle = Time.deltaTime * 360f * rotateSpeed;
        if (rotateRight == true)
        {
            // Turning right uses a negative angle around z.
            angle *= -1.0f;
        }
        CachedTransform.Rotate(0f, 0f, angle);
	}
}

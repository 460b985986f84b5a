using Melvezo;
using UnityEngine;

public class NanaModel : MonoBehaviour
{
    private const string NODE_NAME = "Model";
    
    public enum FaceType
    {
        Default = 0,
        Smile
    }
    
    private const string PATH_PRIFIX = ".tif";
    
	public Material bodyMaterial;
	public Material faceMaterial;
	public Material bagMaterial;
	
	public GameObject model;
	public float breastRotationRate = 0.2f;
	
    public Texture bodyTexture;
	public Texture faceTexture;
	public Texture bagTexture;
    
	private Material bodyMat;
    private Material eyeMat, faceMat, mouthMat;
    private Material bagMat;

    private Transform breastNode = null;
    private Quaternion breastLocalOrigin;
	private FaceType _currFaceType = FaceType.Default, _currMouthType = FaceType.Default;
    
	public GameObject modelInstance
	{
		get { return _modelInstance; }
		private set { _modelInstance = value; }
	}
	private GameObject _modelInstance = null;

	/// <summary>
	/// The bone root of the model copy ("_0Base", like the breast bone's prefix), or the copy itself
	/// when it has none. NanaController moves these bones onto its animated base.
	/// </summary>
	public GameObject Base
	{
		get
		{
			GameObject bones = (modelInstance != null) ? modelInstance.FindChildByName("_0Base") : null;
			return (bones != null) ? bones : modelInstance;
		}
	}
	
	void Awake ()
	{
        // A child already named like the instance would sit beside the new copy, so it is removed
        // before building.
        Transform model = transform.Find(NODE_NAME);
        if (model != null)
        {
            Debug.LogWarning(string.Format("NanaModel.Awake() : '{0}' has a child model.", name));
            GameObject.DestroyImmediate(model.gameObject);
            model = null;
        }
        UpdateResources();
	}

    void LateUpdate()
    {
        if (breastNode != null)
        {
            // Runs after animation each frame, so the animated rotation is pulled back toward the
            // rest pose: at 0.2 only a fifth of the animated sway from the origin is kept.
            breastNode.localRotation = Quaternion.Slerp(breastLocalOrigin, breastNode.localRotation, breastRotationRate);
        }
    }
    
    public void UpdateResources()
    {
        if (modelInstance != null)
        {
            // Destroyed first so repeated calls never leave more than one copy under this object.
            GameObject.DestroyImmediate(modelInstance);
            modelInstance = null;
        }
        
        // 모델을 찍어낸다.
        if (model == null)
        {
            return;
        }
        
        modelInstance = GameObject.Instantiate(model) as GameObject;
        modelInstance.name = NODE_NAME;
        modelInstance.transform.parent = transform;
        modelInstance.transform.localPosition = Vector3.zero;
        modelInstance.transform.localRotation = Quaternion.identity;
        
        // 가슴 애니메이션 정보
        breastNode = modelInstance.FindChildComponent<Transform>("_0Base#Breast", false);
        if (breastNode != null)
        {
            // Captured once per fresh instance, so the sway is always measured from the prefab's
            // rest rotation.
            breastLocalOrigin = breastNode.localRotation;
        }
		
		SetLayerRecursively(modelInstance.transform, LayerMask.NameToLayer("Nana"));
        
        // 모델 빌드시 애니메이션 컴포넌트가 박히니, 한번 제거하고 비활성화된 새로운 애니메이션 컴포넌트를 추가한다(RuntimeAnimation)
        DestroyImmediate(modelInstance.GetComponent<Animation>());
        Animation anim = modelInstance.AddComponent<Animation>();
        anim.playAutomatically = false;
        
        // 텍스쳐 연결
		// 재질을 복사해서 텍스쳐만 바꾼다.
        bodyMat = CreateMaterial(bodyMaterial, bodyTexture);
        faceMat = CreateMaterial(faceMaterial, faceTexture);
        // Eye and mouth get their own material copies so their UV offsets change independently of
        // the face.
        eyeMat = CreateMaterial(faceMaterial, faceTexture);
        mouthMat = CreateMaterial(faceMaterial, faceTexture);
        _currFaceType = _currMouthType = FaceType.Default;
        bagMat = CreateMaterial(bagMaterial, bagTexture);
		
		UpdateMaterial(modelInstance.transform);
    }
    
    public void ConnectResources()
    {
    }
    
    public void SetFace(FaceType type)
    {
        SetEye(type);
        SetMouth(type);
    }

    public void SetEye(FaceType type)
    {
        // The state only changes when the material exists, so a later call with the same type
        // retries after materials appear.
        if (type == _currFaceType)
        {
            return;
        }
        
        if (eyeMat == null)
        {
            return;
        }
        
        _currFaceType = type;
        // The smile offset shifts the eye texture by a quarter of its height; mouth shifts by an
        // eighth.
        eyeMat.SetFloat("_FaceUVOffset", _currFaceType == FaceType.Default ? 0f : -0.25f);
    }

    public void SetMouth(FaceType type)
    {
        if (type == _currMouthType)
        {
            return;
        }
        
        if (mouthMat == null)
        {
            return;
        }
        
        _currMouthType = type;
        mouthMat.SetFloat("_FaceUVOffset", _currMouthType == FaceType.Default ? 0f : -0.125f);
    }
    
    /// <summary>
    /// Returns null when there is no source material; the shared asset is never modified.
    /// </summary>
    private static Material CreateMaterial(Material original, Texture texture)
    {
        Material mat = (original != null) ? (GameObject.Instantiate(original) as Material) : null;
        if (mat == null)
        {
            return null;
        }
        mat.mainTexture = texture;
        return mat;
    }

    private void UpdateMaterial(Transform tf)
    {
        if (tf.renderer != null)
        {
            if (tf.renderer.sharedMaterials.Length > 2)
            {
                Debug.LogWarning(string.Format("NanaModel.UpdateMaterial() : {0} of {1} has too many materials.", tf.name, model.name));
            }
            
            string name = tf.name.ToLower();
            // At most two slots are filled; extra materials on the renderer are dropped when the
            // array is assigned.
            Material[] mats = new Material[Mathf.Min(tf.renderer.sharedMaterials.Length, 2)];

            for (int i = 0; i < mats.Length; i++)
            {
                // Checks run in order, so a name holding both "eye" and "face" gets the eye
                // material.
                if (name.Contains("eye"))
                {
                    mats[i] = eyeMat;
                }
                else if (name.Contains("mouth"))
                {
                    mats[i] = mouthMat;
                }
                else if (name.Contains("face") || name.Contains("hair") || name.Contains("mouth"))
                {
                    // Face and hair meshes use the face material in slot 0 and the body material
                    // in slot 1.
                    if (i == 0)
                    {
                        mats[i] = faceMat;
                    }
                    else
                    {
                        mats[i] = bodyMat;
                    }
                }
                else if (name.Contains("bag"))
                {
                    mats[i] = bagMat;
                }
                else
                {
                    mats[i] = bodyMat;
                }
            }

            tf.renderer.sharedMaterials = mats;
        }

        // Walks the whole hierarchy, including children of renderers.
        for (int i = 0; i < tf.childCount; i++)
        {
            UpdateMaterial(tf.GetChild(i));
        }
    }
    
    private static void SetLayerRecursively(Transform tf, int layer)
    {
        tf.gameObject.layer = layer;
        for (int i = 0; i < tf.childCount; i++)
        {
            SetLayerRecursively(tf.GetChild(i), layer);
        }
    }
}

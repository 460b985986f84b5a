/*
 * Shows a friend's portrait on a tk2d sprite. Assigning a friend clears any stored texture and
 * shows the loading image, then uses the friend's profile texture if one is already available;
 * UpdateLoadedImage supplies and stores a texture later.
 */
using UnityEngine;
using WaterToss;

public class UIMapFriendInfoObject : MonoBehaviour
{
	public tk2dSpriteFromTexture frindPortrait;
	public UnityEngine.Texture2D imageLoading;

	/// <summary>
	/// Target width in the sprite's units; SetTexture scales x so any texture spans it, e.g. a
	/// texture 256 pixels wide gets scale 0.5.
	/// </summary>
	private float portraitWidth = 128;
	
    private Person _friend;            public Person friend
    	{
    		get{ return _friend; }
    		set
    		{
    			_friend = value;
    			DestroyDownloadTexture();
    			SetTexture(imageLoading);
    			
    			if(IsReadyLoadImage())
    			{
    				DownloadImage();
    			}
    		}
    	}
    
    	private Texture2D	m_ProfilTexture;
    
    	public void UpdateLoadedImage(Texture2D tex)
    	{
    		m_ProfilTexture = tex;
    		SetTexture(m_ProfilTexture);
    	}
    	
    	void OnDestroy()
    	{
    		DestroyDownloadTexture();
    	}
    
    	private void DestroyDownloadTexture()
    	{
    		if(m_ProfilTexture != null)
    		{
    			//NOTE. 텍스춰를 바로 파괴하지 않고,(이유는 지워지지 않는문제가 있음)
    			//데이터만 날려서 튀지 않도록
    			frindPortrait.Clear();
			m_ProfilTexture = null; 
    		}
    	}
    
    	private void DownloadImage()
    	{
    		Texture2D tex = _friend.GetProfileTexture();
    		if (tex != null)
    			{
    				SetTexture(tex);
    				return;
    			}
    	}
    	
    	private void SetTexture(Texture tex)
    	{
			frindPortrait.Clear();
    		frindPortrait.texture = tex;
    		// tex must not be null, and only the x scale is changed here.
    		float scale = portraitWidth / tex.width;
    		frindPortrait.scale.x =  scale;
    		frindPortrait.ForceBuild();
    	}
    
    	private bool IsReadyLoadImage()
    	{
    		if(_friend == null)
    		{
    			return false;
    		}
    
    		return true;
    	}
}

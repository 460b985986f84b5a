/*
 * Shared profile-image handling for list rows. DownloadImage starts a load only when
 * IsReadyLoadImage allows it, and subclasses extend both steps; StartLoadImage marks the row as
 * loading and shows the indicator. UpdateLoadedImage stores the texture, which blocks later loads,
 * while SetTextureForce only displays it.
 */
using UnityEngine;

namespace WaterToss
{
	public class UIImageBaseCustomCell : UIBaseCustomCell
	{
		public UITexture					imageFake;
		public GameObject					imageLoadingIndicator;
		public Color						defaultColor = Color.white;
		public Texture2D					imageLoading;
		
		protected bool						m_IsLoadingImage;
		protected Texture2D					m_ImageTexture;

		protected virtual void Awake()
		{
			imageFake.color = defaultColor;
		}
		
		protected virtual void DownloadImage()
		{
			if (IsReadyLoadImage())
			{
				StartLoadImage();
			}
		}
		
		protected virtual bool IsReadyLoadImage()
		{
			// Either a load already under way or a stored texture stops a new load.
			if (m_IsLoadingImage)
			{
				return false;
			}
			if (m_ImageTexture != null)
			{
				return false;
			}
			
			return true;
		}
		
		protected virtual void StartLoadImage()
		{
			m_IsLoadingImage = true;
			imageLoadingIndicator.SetActive(true);
		}

		protected virtual void OnDestroy()
		{
			if (m_ImageTexture != null)
			{
				m_ImageTexture = null;
			}
		}

		protected void SetTextureForce(Texture2D tex)
		{
			imageLoadingIndicator.SetActive(false);
			imageFake.mainTexture = tex;
			imageFake.color = Color.white;
			imageFake.gameObject.SetActive(true);
		}
	
		public void UpdateLoadedImage(Texture2D tex)
		{
			// Besides storing the texture, this hides the loading indicator and replaces the tint
			// set in Awake with white.
			imageLoadingIndicator.SetActive(false);
	
			m_ImageTexture = tex;
			imageFake.mainTexture = m_ImageTexture;
			imageFake.color = Color.white;
			imageFake.gameObject.SetActive(true);
		}
	}
}
